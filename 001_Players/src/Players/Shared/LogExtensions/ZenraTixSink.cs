/*
 * A Serilog sink that uploads each event from Debug up, meaning every level but Verbose, to the
 * server through DataProvider.LogInfo. It sends only while Settings show the device as logged in.
 * Emit is async void, so Serilog doesn't wait for the upload, and any error during it is ignored.
 */
using Players.Shared.Api;
using Serilog.Core;
using Serilog.Events;
using System;

namespace Players.Shared.LogExtensions
{
    public class ZenraTixSink : ILogEventSink
    {
        readonly IFormatProvider _formatProvider;

        public ZenraTixSink(IFormatProvider formatProvider)
        {
            _formatProvider = formatProvider;
        }

        public async void Emit(LogEvent logEvent)
        {

            switch (logEvent.Level)
            {
                case LogEventLevel.Information:
                case LogEventLevel.Warning:
                case LogEventLevel.Error:
                case LogEventLevel.Fatal:
                case LogEventLevel.Debug:
                    try
                    {
                        // Checked first, so no message is rendered or sent before login succeeds.
                        if (!Settings.Default.IsLoggedIn) return;

                        var message = logEvent.RenderMessage(_formatProvider);
                        // The level is passed on by number, so Error (4) becomes DeviceLogLevel 4.
                        // The exception is sent as its full ToString text, or null when there is
                        // none.
                        await DataProvider.LogInfo(new DeviceLogRequest() { DeviceId = Settings.Default.DeviceId, ChannelId = Settings.Default.ChannelId, Message = message, Exception = logEvent.Exception?.ToString(), Level = (DeviceLogLevel)logEvent.Level });
                    }
                    catch { }
                    break;
            }
        }
    }
}
