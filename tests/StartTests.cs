/*
 * Runs the start program as its own process through App, typing commands on its input and reading
 * the screens it prints. The tests cover a new home opening the login screen, a start with --boot,
 * an exception escaping on the UI thread, and a video wrapper in a separate example program. The
 * crash test runs the app twice on one home folder, checking the first run's alarm file and then
 * the log.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void NewDeviceOpensTheLoginScreenAndAsksForBothFields()
        {
            // A fresh folder has an empty Documents folder and no settings, so the first screen is
            // the login.
            using var app = new App(Paths.NewFolder());
            app.Screen("--- screen: LoginActivity ---");

            // With both fields empty, tapping login gives the warning; Screen keeps sending show
            // until the warning is printed.
            app.Send("tap loginBtn");
            app.Screen("dialog: Warning: Please enter username and password [OK]");
        }

        [Fact]
        public void BootStartsTheAppThroughItsReceiver()
        {
            using var app = new App(Paths.NewFolder(), args: "--boot");
            // Nothing is polled here, so the returned text is what the boot start printed by
            // itself up to its first end marker.
            var screen = app.WaitFor("--- end ---");

            Assert.Contains("--- screen: LoginActivity ---", screen);
            Assert.Contains("toast: Starting on boot", screen);
        }

        [Fact]
        public void AppRestartsAfterAnExceptionEscapesOnTheUiThread()
        {
            var home = Paths.NewFolder();
            // A playlist timer of no period can't be made: the player's start throws.
            File.WriteAllText(Path.Combine(home, "Documents", "settings.json"), "{\"IsLoggedIn\":true,\"DeviceId\":1,\"ChannelId\":1,\"Token\":\"x\",\"PlaylistFrequency\":0}");

            // The crashed run must end on its own with exit code 2.
            using (var crashed = new App(home))
                Assert.Equal(2, crashed.WaitForExit());
            Assert.Contains("MainActivity", File.ReadAllText(Path.Combine(home, "Documents", ".alarms.json")));

            using (var restarted = new App(home))
                restarted.WaitForExit();
            var log = File.ReadAllText(Path.Combine(home, "Documents", "logcat.txt"));
            Assert.Contains("I/Toast: App restarted after crash", log);
            // The logged reason is the ArgumentException from the player's start.
            Assert.Contains("Recovering after crash: \"System.ArgumentException", log);
        }

        [Theory]
        [InlineData("clip.mp4", "playing: True")]
        [InlineData("bad.mp4", "VideoCanceled(bad.mp4)")]
        public void VideoWrapperPlaysOncePreparedOrTellsItsOwner(string file, string expected)
        {
            var media = Path.Combine(Paths.Root, "stubs", "Server", "seed", "media", file);
            // The example program gets the media path, quoted, as its only argument.
            using var example = new Run(Path.Combine(Paths.Output("002_ZenraTixDSDroidCommonControls/example"), "Example.dll"), $"\"{media}\"");
            example.WaitForExit();

            Assert.Contains("started before prepared, playing: False", example.Output);
            Assert.Contains(expected, example.Output);
        }
    }
}
