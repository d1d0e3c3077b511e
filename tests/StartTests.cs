using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void NewDeviceOpensTheLoginScreenAndAsksForBothFields()
        {
            using var app = new App(Paths.NewFolder());
            app.WaitFor("--- screen: LoginActivity ---");

            app.Send("tap loginBtn");
            app.Screen("dialog: Warning: Please enter username and password [OK]");
        }
    }
}
