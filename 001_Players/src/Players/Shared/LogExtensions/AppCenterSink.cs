/*
 * A Serilog sink that forwards Warning, Error and Fatal events to App Center. Events with an
 * exception go to Crashes.TrackError, and the rest go to Analytics.TrackEvent with the rendered
 * message as the event name. Both carry the device id, channel id, UID and device name from
 * Settings, and lower levels are dropped.
 */
using System;
using Serilog.Core;
using Serilog.Events;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Players.Shared;

namespace Players.Shared.LogExtensions
{
    public class AppCenterSink : ILogEventSink
    {
        /// <summary>
        /// Can be null, in which case RenderMessage formats with default culture rules.
        /// </summary>
        readonly IFormatProvider _formatProvider;

        public AppCenterSink(IFormatProvider formatProvider)
        {
            _formatProvider = formatProvider;
        }

        public void Emit(LogEvent logEvent)
        {
            // Verbose, Debug and Information match no case and are ignored.
            switch (logEvent.Level)
            {
                case LogEventLevel.Error:
                case LogEventLevel.Fatal:
                case LogEventLevel.Warning:
                    var message = logEvent.RenderMessage(_formatProvider);
                    if (logEvent.Exception != null)
                    {
                        Crashes.TrackError(logEvent.Exception, new Dictionary<string, string>
                        {
                            { "Message", message },
                            { "DeviceId", Settings.Default.DeviceId.ToString()  },
                            { "ChannelId", Settings.Default.ChannelId.ToString()},
                            { "UID", Settings.Default.UID },
                            { "DeviceName", Settings.Default.DeviceName },

                        }
                        );
                    }
                    else
                    {
                        // The message is both the event name and a property, so each distinct text
                        // shows up as its own event.
                        Analytics.TrackEvent(message, new Dictionary<string, string> { { "Message", message },
                            { "DeviceId", Settings.Default.DeviceId.ToString()  },
                            { "ChannelId", Settings.Default.ChannelId.ToString()},
                            { "UID", Settings.Default.UID },
                            { "DeviceName", Settings.Default.DeviceName },
                        });
                    }
                    break;
            }
        }
    }
}
