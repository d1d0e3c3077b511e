/*
 * Checks which screen the app opens at launch and what the channel picker does: assigning and
 * playing a picked channel, refreshing the list, logging out, listing and clearing the cache, and
 * the update button. Each test drives the app with App.Send and waits for screen text with
 * App.Screen. It then checks the files that the app and the test server wrote.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class PickerTests
    {
        /// <summary>
        /// The stored ChannelId and PresentationId choose the first screen: 0 stays on the picker
        /// and a positive channel plays that channel. -1 opens the presentation picker, or the
        /// previewer when a presentation id is set, and -2 opens the dev player.
        /// </summary>
        [Theory]
        [InlineData(0, 0, "ChannelPickActivity")]
        [InlineData(1, 0, "PlayerActivity")]
        [InlineData(-1, 0, "PresentationPickActivity")]
        [InlineData(-1, 1, "PreviewerActivity")]
        [InlineData(-2, 0, "DevPlayerActivity")]
        public void LaunchGoesWhereTheStoredSettingsSay(int channel, int presentation, string screen)
        {
            using var server = new Server();
            server.Write("commands.json", "[{\"id\": 1, \"deviceId\": 3, \"command\": \"deny red\", \"isQuery\": false}]");
            using var app = new App(App.Device(server, channel, $",\"PresentationId\":{presentation},\"EventLoopFrequency\":500"), server.Api);

            app.Screen("--- screen: " + screen + " ---");
            // On every route the log shows the channel picker first.
            Assert.Contains("Displayed ChannelPickActivity", app.Log);
            Assert.Equal("Hall", (string)JArray.Parse(server.File("devices.json"))[0]["name"]);
            // The event loop runs at a frequency of 500. The only command, a plain "deny red" for
            // device 3, is deleted once handled, which leaves an empty array.
            Wait.Until(() => server.File("commands.json").Trim() == "[]", "the event loop handles the device's command");
        }

        [Fact]
        public void PickedChannelIsAssignedAndPlayed()
        {
            using var server = new Server();
            var home = App.Home("{}");
            // A cache file alone adds channel 7 to the list, as an offline entry at index 4.
            File.WriteAllText(Path.Combine(home, "Documents", "channel.7.txt"), "{}");
            using var app = new App(home, server.Api);
            app.Send("tap demoBtn");
            app.Screen("[4] OFFLINE CHANNEL 7 (no schedules yet)");

            app.Send("tap playChannelBtn");
            // Playing with no device name and no picked channel gives only a warning.
            app.Screen("dialog: Warning: Please enter device name and pick channel [OK]");
            app.Send("ok");
            app.Send("type device_name_function Hall");
            app.Send("pick channelListView 1");
            app.Screen("[1] Cafe (1) (selected)");
            app.Send("tap playChannelBtn");
            app.Screen("--- screen: PlayerActivity ---");

            var device = JArray.Parse(server.File("devices.json")).Single();
            Assert.Equal("Hall", (string)device["name"]);
            // Cafe, at index 1 in the list, is channel 2; the assign call stored it on the single
            // registered device.
            Assert.Equal(2, (int)device["channelId"]);
        }

        [Fact]
        public void ListIsRefreshedAndLogoutClearsTheDevice()
        {
            using var server = new Server();
            using var app = new App(App.Device(server, 0), server.Api);
            app.Screen("[0] Lobby (2)");

            // A single channel with one schedule replaces the list, so the first entry reads "Hall
            // (1)".
            server.Write("channels.json", "[{\"id\": 9, \"name\": \"Hall\", \"schedules\": [{\"id\": 1}]}]");
            app.Send("tap refreshBtn");
            app.Screen("[0] Hall (1)");
            app.Send("tap action_logout");
            app.Screen("--- screen: LoginActivity ---");

            var settings = JObject.Parse(File.ReadAllText(Path.Combine(app.Files, "settings.json")));
            Assert.False((bool)settings["IsLoggedIn"]);
            Assert.Equal(0, (int)settings["DeviceId"]);
            Assert.Equal(0, (int)settings["ChannelId"]);
        }

        [Fact]
        public void CacheScreenListsAndClearsCachedMedia()
        {
            using var server = new Server();
            var home = App.Device(server, 0);
            Directory.CreateDirectory(Path.Combine(home, "Documents", "img"));
            Directory.CreateDirectory(Path.Combine(home, "Documents", "video"));
            File.WriteAllBytes(Path.Combine(home, "Documents", "img", "a.png"), new byte[2048]);
            File.WriteAllBytes(Path.Combine(home, "Documents", "video", "b.mp4"), new byte[10]);
            using var app = new App(home, server.Api);
            app.Screen("--- screen: ChannelPickActivity ---");

            app.Send("tap cacheBtn");
            // The 10 bytes of b.mp4 show as "10B" and the 2048 bytes of a.png as "2KB"; img is
            // listed before video.
            app.Screen("[1] video/b.mp4 - 10B");
            Assert.Contains("[0] img/a.png - 2KB", app.Output);
            app.Send("tap ClearCache");
            // After clearing, the list has no rows left, and the image folder is empty on disk.
            app.Screen("ListView #FileList\n--- end ---");
            Assert.Empty(Directory.GetFiles(Path.Combine(home, "Documents", "img")));
        }

        [Fact]
        public void UpdateAsksPermissionsDownloadsAndIsRefusedBySignerCheck()
        {
            using var server = new Server();
            using var app = new App(App.Device(server, 0), server.Api);
            app.Screen("--- screen: ChannelPickActivity ---");

            app.Send("tap updateBtn");
            // The test first waits for the toast. The log must then show the permission request,
            // the failed first download attempt, and the refusal of the downloaded package because
            // its signer differs from the installed app.
            app.Screen("toast: Download completed!");

            var log = app.Log;
            Assert.Contains("I/Permissions: Requested android.permission.WRITE_EXTERNAL_STORAGE", log);
            Assert.Contains("W/DownloadManager: Download 1 of https://zenratix.blob.core.windows.net/android/com.zenratix.player.apk failed", log);
            Assert.Contains("com.zenratix.player.apk\" is not signed like the installed app", log);
        }
    }
}
