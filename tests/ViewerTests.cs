using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidPlayer;
using Newtonsoft.Json;
using Players.Shared.Api;
using Xunit;

namespace Tests
{
    public class ViewerTests
    {
        /// <summary>
        /// Deserializes the slide JSON with ColorJsonConverter, adds it to a root sized -1 by -1
        /// (match parent), and returns the root's first child, which for these one-object slides is
        /// that object's view.
        /// </summary>
        static View Slide(string meta, StoryBoard sb)
        {
            var root = new RelativeLayout(Android.App.Application.Context) { LayoutParameters = new RelativeLayout.LayoutParams(-1, -1) };
            var data = JsonConvert.DeserializeObject<PresentationData>(meta, new ColorJsonConverter());
            PresentationBuilder.Add(sb, data, new DisplayMetrics { WidthPixels = 1920, HeightPixels = 1080 }, root);
            return root.GetChildAt(0);
        }

        [Fact]
        public void PortraitSlideIsLaidOutOnAPortraitCanvas()
        {
            var rect = Slide(@"{""dimensions"": {""width"": 1080, ""height"": 1920}, ""objects"": [
                {""type"": ""rect"", ""left"": 540, ""top"": 960, ""width"": 540, ""height"": 960, ""scaleX"": 1, ""scaleY"": 1, ""opacity"": 1}]}", new StoryBoard());

            // The 1080x1920 canvas is scaled to the 1080-pixel display height by 1080/1920 =
            // 0.5625: width 540 gives 303.75, kept as 303, height 960 gives 540, and top 960 gives
            // a TranslationY of 540.
            Assert.Equal(303, rect.LayoutParameters.Width);
            Assert.Equal(540, rect.LayoutParameters.Height);
            Assert.Equal(540, rect.TranslationY);
        }

        [Fact]
        public void AnimationTimesKeepTheirFractionsAndMinutes()
        {
            var sb = new StoryBoard();
            var rect = Slide(@"{""dimensions"": {""width"": 1920, ""height"": 1080}, ""objects"": [
                {""type"": ""rect"", ""width"": 100, ""height"": 100, ""scaleX"": 1, ""scaleY"": 1, ""opacity"": 1, ""animations"": {
                    ""entry"": {""name"": ""fade-in"", ""delay"": 0.5, ""duration"": 1.5}, ""exit"": {""name"": ""fade-out"", ""delay"": 60.25, ""duration"": 1}}}]}", sb);

            // The entry animation is first in the storyboard item and the exit animation is
            // second.
            var entry = sb.Items[rect].Animations[0];
            var exit = sb.Items[rect].Animations[1];
            // Seconds become milliseconds: a 0.5 s delay gives 500 and 1.5 s gives 1500. The exit
            // offset is 62250, which is 0.5 + 1.5 + 60.25 s, so it counts from the end of the
            // entry animation.
            Assert.Equal((500, 1500), (entry.StartOffset, entry.Duration));
            Assert.Equal((62250, 1000), (exit.StartOffset, exit.Duration));
        }

        [Fact]
        public void PickedPresentationIsPreviewedAndReloadedWhenItChanges()
        {
            using var server = new Server();
            // Channel -1 on a logged-in device opens the presentation list, which lists the seed
            // data's presentations.
            using var app = new App(App.Device(server, -1), server.Api);
            app.Screen("[1] Opening hours");
            // A picker that was left and opened again leaves one previewer to exit from (end of test).
            app.Send("back");
            app.Send("pick channelListView 2");
            app.Send("tap playChannelBtn");
            app.Screen("[1] Opening hours");

            // Nothing is picked yet, so the picker warns instead of previewing.
            app.Send("tap selectPresentation");
            app.Screen("dialog: Warning: Please pick presentation [OK]");
            app.Send("ok");
            app.Send("pick presentationListView 0");
            app.Send("tap selectPresentation");
            var slide = app.Screen("TextView \"Welcome to the lobby\"");
            // The colours are printed as ARGB: an opaque background and a half-transparent red
            // rectangle.
            Assert.Contains("RelativeLayout #rootLayout bg #FF000080", slide);
            Assert.Contains("View shape Rectangle #80FF0000", slide);
            app.Screen("ImageView image=logo.png 320x180");

            // The new version's background image is missing: its objects are still shown.
            server.Write("presentations.json", server.File("presentations.json").Replace("Welcome to the lobby", "Welcome, guests").Replace("\"red.png\"", "\"missing.png\""));
            // The running preview picks up the rewritten file without any input from the test.
            app.Screen("TextView \"Welcome, guests\"");
            for (var i = 0; i < 5; i++) app.Send("tap exitBtn");
            app.Screen("--- screen: PresentationPickActivity ---");
        }

        [Fact]
        public void DevPlayerShowsTheDevDataAndRedrawsANewVersion()
        {
            using var server = new Server();
            // Channel -2 makes the app show the server's dev data instead of a presentation.
            using var app = new App(App.Device(server, -2), server.Api);
            app.Screen("TextView \"Dev build 1\"");
            app.Screen("ImageView image=logo.png 320x180");

            // Raising the version from 1 to 2 makes the app draw the slide again with the new
            // text.
            server.Write("devdata.json", server.File("devdata.json").Replace("\"version\": 1", "\"version\": 2").Replace("Dev build 1", "Dev build 2"));
            app.Screen("TextView \"Dev build 2\"");

            // A failed request keeps what is shown, with no error on the screen.
            server.Write("devdata.json", "");
            // An empty devdata.json makes the server answer 500, and this is seen in the app's
            // logcat.
            Wait.Until(() => app.Log.Contains("500 (Internal Server Error)"), "the failed request");
            app.Send("wait 1.5");
            var screen = app.Show();
            Assert.Contains("TextView \"Dev build 2\"", screen);
            // The status text view stays empty, so the failed request puts no error on screen.
            Assert.Contains("TextView #textView \"\"", screen);
            for (var i = 0; i < 5; i++) app.Send("tap ExitClickedBtn");
            app.Screen("--- screen: ChannelPickActivity ---");
        }

        [Fact]
        public void EventsGoToTheDeviceLogAppCenterAndTheServer()
        {
            using var server = new Server();
            // The settings are logged in with no DeviceId, which makes the app warn and go to the
            // channel picker.
            using var app = new App(App.Home("{\"IsLoggedIn\":true,\"Token\":\"old\"}"), server.Api);
            app.Screen("--- screen: ChannelPickActivity ---");

            Wait.Until(() => server.File("devicelog.jsonl").Contains("Logged in, but no device id!"), "the warning in the server's device log");
            // Level 3 is the level the server's log records for this warning.
            Assert.Contains("\"Level\":3", server.File("devicelog.jsonl"));
            Assert.Contains("W/Serilog: Logged in, but no device id!", app.Log);
            Assert.Contains("I/AppCenterAnalytics: Logged in, but no device id!", app.Log);
            // The debug line reaches logcat but is not checked on the server.
            Assert.Contains("D/Serilog: Opening channel picker", app.Log);
        }
    }
}
