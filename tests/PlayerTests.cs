/*
 * Plays channels from the test server on the player screen. It checks what is shown and in what
 * order, what the player reports to the server, and what it keeps in its cache. Quiet sets a long
 * event loop frequency, 60000, for tests that need no polling. Polling sets a short one, 500, for
 * tests where the player must notice server changes. Some tests edit channels.json while the app
 * runs, or stop the server, and check that what was already loaded keeps playing.
 */
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class PlayerTests
    {
        const string Quiet = ",\"EventLoopFrequency\":60000";
        const string Polling = ",\"EventLoopFrequency\":500";

        [Fact]
        public void PlayerPlaysTheChannelsSchedulesInOrder()
        {
            using var server = new Server();
            var home = App.Device(server, 1, Quiet);
            Directory.CreateDirectory(Path.Combine(home, "Documents", "Lantetec"));
            // Blue is denied before launch, so blue.png must never show while the channel plays.
            File.WriteAllText(Path.Combine(home, "Documents", "Lantetec", "denylist.txt"), "[\"blue\"]");
            using var app = new App(home, server.Api);

            app.Screen("ImageView image=red.png 1920x1080");
            app.Screen("VideoView #exoVideoView video=clip.mp4 playing");
            app.Screen("TextView \"Open 8:00 - 20:00\"");
            // The logo comes last and is given a longer wait of 40.
            app.Screen("ImageView image=logo.png 320x180", 40);
            Assert.DoesNotContain("image=blue.png", app.Output);
            Assert.Contains("bad.mp4", server.File("videoerrors.jsonl"));
            // The missing image is logged by its full address, which starts with the test server's
            // host.
            Assert.Contains("Missing image \"http://127.0.0.1:", app.Log);
            // Playlist 12 was reported as played, and the channel's schedule was saved to
            // channel.1.txt.
            Assert.Contains("\"playlist\":12", server.File("playlistlog.jsonl"));
            Assert.True(File.Exists(Path.Combine(app.Files, "channel.1.txt")));

            // Four taps on the info button show the channel id, and five taps on exit leave the
            // player. Leaving sets the stored ChannelId back to 0.
            for (var i = 0; i < 4; i++) app.Send("tap InfoClickedBtn");
            app.Screen("TextView #currentChannelTextView \"Current channel id : 1\"");
            for (var i = 0; i < 5; i++) app.Send("tap ExitClickedBtn");
            app.Screen("--- screen: ChannelPickActivity ---");
            Assert.Equal(0, (int)JObject.Parse(File.ReadAllText(Path.Combine(app.Files, "settings.json")))["ChannelId"]);
        }

        [Fact]
        public void PlayerPlaysFromItsCacheWhenTheServerIsGone()
        {
            // Not in a using block, because the server is stopped between the two runs.
            var server = new Server();
            var home = App.Device(server, 1, Polling);
            // A cache that can't be played is replaced from the server.
            File.WriteAllText(Path.Combine(home, "Documents", "channel.1.txt"), "{\"Items\":[{\"Id\":1}]}");
            using (var online = new App(home, server.Api))
                online.Screen("ImageView image=red.png");
            server.Dispose();

            // This second app starts after the server has stopped, so it can only show what the
            // first run saved in the same home folder.
            using var offline = new App(home, server.Api);
            offline.Screen("ImageView image=red.png");
            offline.Screen("VideoView #exoVideoView video=clip.mp4 playing");
        }

        [Fact]
        public void PlayerShowsAPresentationItemsImagesAndGoesOn()
        {
            using var server = new Server();
            // An image item without media comes first: it is skipped, and the rest is downloaded.
            var channels = JArray.Parse(server.File("channels.json"));
            ((JArray)channels[1]["schedules"][0]["playlist"]["items"]).Insert(0, JObject.Parse("{\"type\": 2, \"duration\": 3}"));
            server.Write("channels.json", channels.ToString());
            using var app = new App(App.Device(server, 2, Quiet), server.Api);

            app.Screen("ImageView image=red.png 1920x1080");
            app.Screen("ImageView image=logo.png 320x180");
            // The blue image shows with the info layout after it.
            app.Screen("ImageView image=blue.png 1280x720\n    LinearLayout #infoLinearLayout");
        }

        [Fact]
        public void PlayerFollowsANewPlaylistVersion()
        {
            using var server = new Server();
            using var app = new App(App.Device(server, 2, Polling), server.Api);
            app.Screen("ImageView image=blue.png");

            var channels = JArray.Parse(server.File("channels.json"));
            var playlist = channels[1]["schedules"][0]["playlist"];
            playlist["version"] = 2;
            // Version 2, holding a single video item, replaces the playlist whose images were
            // shown.
            playlist["items"] = JArray.Parse("[{\"type\": 3, \"media\": \"clip.mp4\", \"duration\": 5}]");
            server.Write("channels.json", channels.ToString());

            app.Screen("VideoView #exoVideoView video=clip.mp4 playing");
            // The saved cache must hold the new version. Spaces and letter case are ignored, so
            // only the name and the value count.
            Assert.Contains("\"playlistCacheVersion\":2", File.ReadAllText(Path.Combine(app.Files, "channel.2.txt")).Replace(" ", ""), System.StringComparison.OrdinalIgnoreCase);

            // The server fails to give the next version (an item without a duration): what was
            // loaded plays on.
            playlist["version"] = 3;
            playlist["items"] = JArray.Parse("[{\"type\": 3, \"media\": \"clip.mp4\"}]");
            server.Write("channels.json", channels.ToString());
            Wait.Until(() => app.Log.Contains("Schedule for channel 2 is null"), "the failed fetch");
            // Only log text written after the failed fetch counts, so the replay of playlist 21
            // must come after that failure.
            var failed = app.Log.Length;
            Wait.Until(() => app.Log.Substring(failed).Contains("Replaying playlist: 21"), "the loaded playlist played again");
        }

        [Fact]
        public void FailedVideoIsReportedByItsNameAndVideosPlayAgainAfterLeaving()
        {
            using var server = new Server();
            // Channel 5 plays a bad video for 3 and a good one for 60, so clip.mp4 is still on
            // screen while the error report is checked.
            server.Write("channels.json", @"[{""id"": 5, ""name"": ""Hall"", ""schedules"": [{""id"": 5, ""playlist"": {""id"": 51, ""name"": ""Clips"", ""version"": 1, ""items"": [
                {""type"": 3, ""media"": ""bad.mp4"", ""duration"": 3}, {""type"": 3, ""media"": ""clip.mp4"", ""duration"": 60}]}}]}]");
            using var app = new App(App.Device(server, 5, Quiet), server.Api);
            app.Screen("VideoView #exoVideoView video=clip.mp4 playing");
            Wait.Until(() => server.File("videoerrors.jsonl") != "", "the failed video reported");
            Assert.Contains("bad.mp4", server.File("videoerrors.jsonl"));
            Assert.DoesNotContain("clip.mp4", server.File("videoerrors.jsonl"));

            for (var i = 0; i < 5; i++) app.Send("tap ExitClickedBtn");
            app.Screen("--- screen: ChannelPickActivity ---");
            app.Send("pick channelListView 0");
            app.Send("tap playChannelBtn");
            app.Screen("--- screen: PlayerActivity ---");
            app.Screen("VideoView #exoVideoView video=clip.mp4 playing");
            // Reported once more, by the new screen alone.
            Wait.Until(() => server.File("videoerrors.jsonl").Split("bad.mp4").Length > 2, "the failed video reported again");
            // The pause gives any third report, from the screen that was left, time to arrive
            // before the count must be exactly two.
            Thread.Sleep(1000);
            Assert.Equal(2, server.File("videoerrors.jsonl").Split("bad.mp4").Length - 1);
        }

        [Fact]
        public void DeviceCommandsAreHandledOnce()
        {
            using var server = new Server();
            var home = App.Device(server, 0, Polling);
            // Device 3 gets a rename, two denies, an allow of red after red's deny, and a cache
            // query; every command but the query is deleted once handled.
            server.Write("commands.json", @"[
                {""id"": 1, ""deviceId"": 3, ""command"": ""rename Lobby TV"", ""isQuery"": false},
                {""id"": 2, ""deviceId"": 3, ""command"": ""deny blue"", ""isQuery"": false},
                {""id"": 3, ""deviceId"": 3, ""command"": ""deny red"", ""isQuery"": false},
                {""id"": 4, ""deviceId"": 3, ""command"": ""allow red"", ""isQuery"": false},
                {""id"": 5, ""deviceId"": 3, ""command"": ""cache"", ""isQuery"": true}]");
            Directory.CreateDirectory(Path.Combine(home, "Documents", "img"));
            File.WriteAllBytes(Path.Combine(home, "Documents", "img", "a.png"), new byte[5]);
            using var app = new App(home, server.Api);

            app.Screen("EditText #device_name_function \"Lobby TV\"");
            Wait.Until(() => server.File("commands.json").Contains("\"answer\""), "the cache query answered");
            var left = Assert.Single(JArray.Parse(server.File("commands.json")));
            // a.png holds 5 bytes, so the cache query answers "img/a.png - 5B".
            Assert.Equal("img/a.png - 5B", (string)left["answer"]);
            Wait.Until(() => server.File("devices.json").Contains("Lobby TV"), "the new name registered");
            // Red was denied and then allowed again, so only blue is left on the saved denylist.
            Assert.Equal(new[] { "blue" }, JArray.Parse(File.ReadAllText(Path.Combine(app.Files, "Lantetec", "denylist.txt"))).Values<string>());
        }
    }
}
