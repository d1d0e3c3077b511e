/*
 * Adds a WriteTo.AppCenter() extension that attaches an AppCenterSink to a Serilog configuration,
 * with an optional format provider for rendering messages.
 */
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using System;

namespace Players.Shared.LogExtensions
{
    public static class AppCenterSinkExtensions
    {
        public static LoggerConfiguration AppCenter(this LoggerSinkConfiguration loggerConfiguration, IFormatProvider formatProvider = null)
        {
            return loggerConfiguration.Sink(new AppCenterSink(formatProvider));
        }        
    }
}
