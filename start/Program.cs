// The start: does the host's part for the app, which Android does on a device. It hands the app's
// assembly to the stand-in device, which starts App and the launcher activity, prints the screen
// and reads input lines (see README).
Android.StandIn.Host.Main(typeof(AndroidPlayer.App).Assembly, args);
