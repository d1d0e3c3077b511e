using System;

namespace AndroidPlayer.Helper
{
    public static class FormattingHelpers
    {
        /// <summary>
        /// Minutes and seconds, e.g. 75 gives "1:15". A value that is not finite, as the first
        /// and last progress reports give, shows as a dash.
        /// </summary>
        public static string FormatRemaining(double seconds)
        {
            if (!double.IsFinite(seconds))
                return "-";

            var time = TimeSpan.FromSeconds(seconds);
            return $"{(int)time.TotalMinutes}:{time.Seconds:00}";
        }
    }
}
