/*
 * Adds a WriteTo.ZenraTix() extension that attaches a ZenraTixSink to a Serilog configuration,
 * with an optional message format provider.
 */
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using System;

namespace Players.Shared.LogExtensions
{
    public static class ZenraTixSinkExtensions
    {
        public static LoggerConfiguration ZenraTix(this LoggerSinkConfiguration loggerConfiguration, IFormatProvider formatProvider = null)
        {
            return loggerConfiguration.Sink(new ZenraTixSink(formatProvider));
        }        
    }
}
