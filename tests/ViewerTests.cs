using Xunit;

namespace Tests
{
    public class ViewerTests
    {
        [Fact]
        public void PickedPresentationIsPreviewedAndReloadedWhenItChanges()
        {
            using var server = new Server();
            using var app = new App(App.Device(server, -1), server.Api);
            app.Screen("[1] Opening hours");

            app.Send("tap selectPresentation");
            app.Screen("dialog: Warning: Please pick presentation [OK]");
            app.Send("ok");
            app.Send("pick presentationListView 0");
            app.Send("tap selectPresentation");
            var slide = app.Screen("TextView \"Welcome to the lobby\"");
            Assert.Contains("RelativeLayout #rootLayout bg #FF000080", slide);
            Assert.Contains("View shape Rectangle #80FF0000", slide);
            app.Screen("ImageView image=logo.png 320x180");

            server.Write("presentations.json", server.File("presentations.json").Replace("Welcome to the lobby", "Welcome, guests"));
            app.Screen("TextView \"Welcome, guests\"");
            for (var i = 0; i < 5; i++) app.Send("tap exitBtn");
            app.Screen("--- screen: PresentationPickActivity ---");
        }

        [Fact]
        public void DevPlayerShowsTheDevDataAndRedrawsANewVersion()
        {
            using var server = new Server();
            using var app = new App(App.Device(server, -2), server.Api);
            app.Screen("TextView \"Dev build 1\"");
            app.Screen("ImageView image=logo.png 320x180");

            server.Write("devdata.json", server.File("devdata.json").Replace("\"version\": 1", "\"version\": 2").Replace("Dev build 1", "Dev build 2"));
            app.Screen("TextView \"Dev build 2\"");
            for (var i = 0; i < 5; i++) app.Send("tap ExitClickedBtn");
            app.Screen("--- screen: ChannelPickActivity ---");
        }

        [Fact]
        public void EventsGoToTheDeviceLogAppCenterAndTheServer()
        {
            using var server = new Server();
            using var app = new App(App.Home("{\"IsLoggedIn\":true,\"Token\":\"old\"}"), server.Api);
            app.Screen("--- screen: ChannelPickActivity ---");

            Wait.Until(() => server.File("devicelog.jsonl").Contains("Logged in, but no device id!"), "the warning in the server's device log");
            Assert.Contains("\"Level\":3", server.File("devicelog.jsonl"));
            Assert.Contains("W/Serilog: Logged in, but no device id!", app.Log);
            Assert.Contains("I/AppCenterAnalytics: Logged in, but no device id!", app.Log);
            Assert.Contains("D/Serilog: Opening channel picker", app.Log);
        }
    }
}
