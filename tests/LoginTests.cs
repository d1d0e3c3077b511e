/*
 * Drives the app's login screen against the test server and checks what a login leaves behind: the
 * settings.json the app writes in its files folder and the devices the server registered. One test
 * restarts the server on the same data and port so that its tokens are dropped. Another starts
 * with a stored token that the server never issued.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Re-reads settings.json from disk on each call, so a later read shows what the app has
        /// saved since the last one.
        /// </summary>
        static JObject Settings(App app) => JObject.Parse(File.ReadAllText(Path.Combine(app.Files, "settings.json")));

        [Fact]
        public void UserLogsInAfterAWrongPassword()
        {
            using var server = new Server();
            using var app = new App(Paths.NewFolder(), server.Api);
            app.Screen("LoginActivity");

            app.Send("type username editor@example.com");
            app.Send("type password wrong");
            app.Send("tap loginBtn");
            app.Screen("dialog: Error: Invalid credentials. Please check your username and password. [OK]");
            app.Send("ok");
            app.Send("type password secret");
            app.Send("tap loginBtn");
            app.Screen("--- screen: ChannelPickActivity ---");

            var settings = Settings(app);
            Assert.False(string.IsNullOrEmpty((string)settings["Token"]));
            Assert.True((int)settings["DeviceId"] > 0);
            // Single also shows that the refused attempt registered no device.
            var device = Assert.Single(JArray.Parse(server.File("devices.json")));
            Assert.Equal((int)settings["DeviceId"], (int)device["id"]);
            Assert.Equal((string)settings["UID"], (string)device["uid"]);
        }

        [Fact]
        public void DemoButtonLogsInWithTheDemoPair()
        {
            using var server = new Server();
            using var app = new App(Paths.NewFolder(), server.Api);
            app.Screen("LoginActivity");

            app.Send("tap demoBtn");
            // "(2)" is the schedule count of the first channel, Lobby.
            app.Screen("[0] Lobby (2)");

            Assert.Equal("player@quanerex", (string)Settings(app)["Username"]);
            Assert.Single(JArray.Parse(server.File("devices.json")));
        }

        [Fact]
        public void AppLogsInAgainWhenTheServerForgetsItsTokens()
        {
            // Not in a using block, because it is disposed midway to stop the server while the app
            // keeps running.
            var server = new Server();
            using var app = new App(Paths.NewFolder(), server.Api);
            app.Send("tap demoBtn");
            app.Screen("[0] Lobby (2)");
            var token = (string)Settings(app)["Token"];

            server.Dispose();
            using var restarted = new Server(server.Data, server.Port);
            server.Write("channels.json", "[{\"id\": 5, \"name\": \"Hall\"}]");
            app.Send("tap refreshBtn");
            // The new channel has no schedules, so its entry reads "no schedules yet"; seeing it
            // proves that the refresh succeeded after the new login.
            app.Screen("[0] Hall (no schedules yet)");

            Assert.NotEqual(token, (string)Settings(app)["Token"]);
        }

        [Fact]
        public void OnlyAnUnauthorizedAnswerLogsInAgain()
        {
            using var server = new Server();
            using var app = new App(App.Device(server, -1, ",\"PresentationId\":99"), server.Api);
            const string notFound = "E/Serilog: GET '\"presentations/99\"' System.Net.Http.HttpRequestException";
            app.Screen("--- screen: PreviewerActivity ---");

            // The stored token is unknown to the server: the first ask logs in again, then gets 404.
            Wait.Until(() => app.Log.Contains(notFound), "the previewer asking for the missing presentation");
            var token = (string)Settings(app)["Token"];
            // Split gives one more part than there are matches, so a length above 3 means at least
            // three failed asks. The token must stay the same across them, because a 404 is no
            // reason to log in again.
            Wait.Until(() => app.Log.Split(notFound).Length > 3, "the previewer asking again");
            Assert.NotEqual("old", token);
            Assert.Equal(token, (string)Settings(app)["Token"]);
        }
    }
}
