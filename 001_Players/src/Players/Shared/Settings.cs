/*
 * Holds the player's settings as one shared instance that is loaded lazily. The first read of
 * Default loads the JSON file. A missing or unreadable file, or one holding JSON null, gives a
 * fresh object with the default periods. Save writes every public property back to that same file,
 * including Password and Token.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Players.Shared
{
    /// <summary>
    /// The player's stored settings, read from a JSON file in the Personal folder; Save writes
    /// them back. Timer periods are in milliseconds.
    /// </summary>
    public class Settings
    {
        private static Settings _default;

        public static Settings Default => _default ??= Load();

        public static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "settings.json");

        public string Username { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public bool IsLoggedIn { get; set; }
        public int DeviceId { get; set; }
        public int ChannelId { get; set; }
        public string UID { get; set; }
        public string DeviceName { get; set; }
        public int PresentationId { get; set; }
        public int LastCommandId { get; set; }
        public bool IsDebugMode { get; set; }
        /// <summary>
        /// 10000 here is ten seconds.
        /// </summary>
        public double EventLoopFrequency { get; set; } = 10000;
        public double DevTimerFrequency { get; set; } = 1000;
        public double PreviewTimerFrequency { get; set; } = 1000;
        public double PlaylistFrequency { get; set; } = 1000;

        private static Settings Load()
        {
            try
            {
                if (File.Exists(FilePath))
                    return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(FilePath)) ?? new Settings();
            }
            catch (Exception e)
            {
                // Any read or parse error is logged, not thrown. The defaults stay in memory and
                // reach the file only on the next Save.
                e.Log("Unable to read settings");
            }
            return new Settings();
        }

        public void Save()
        {
            // Concurrent Save calls on one instance write one at a time. A failed write is logged
            // and swallowed, so callers such as HandleCommands carry on.
            lock (this)
            {
                try
                {
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(this));
                }
                catch (Exception e)
                {
                    e.Log("Unable to save settings");
                }
            }
        }
    }
}
