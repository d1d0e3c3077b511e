// Stand-ins for the Android-only libraries: AndroidX.Core, Xamarin.Essentials' Platform,
// MediaManager with the ExoPlayer types it exposes, Microsoft.AppCenter (writes to the device log,
// no network) and Serilog.Sinks.Xamarin's AndroidLog sink (writes to the device log).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.StandIn;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Host.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }

    public static class FileProvider
    {
        /// <summary>
        /// Builds the URI from the authority and the bare file name and checks nothing; AndroidX's
        /// FileProvider maps the full path through the provider's configured roots and throws
        /// IllegalArgumentException for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse($"content://{authority}/{file.Name}");
    }
}

namespace AndroidX.Core.App
{
    /// <summary>The user taps Allow: the permissions are granted and the activity is told.</summary>
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Host.Log('I', "Permissions", "Requested " + string.Join(", ", permissions));
            Host.Post(() =>
            {
                Host.Granted.UnionWith(permissions);
                activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray());
            });
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Both bodies are empty here. In Xamarin.Essentials, Init records the current activity and
        /// OnRequestPermissionsResult completes the permission requests it is waiting on, so
        /// neither has any effect in this stub.
        /// </summary>
        public static void Init(Activity activity, Android.OS.Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace Com.Google.Android.Exoplayer2
{
    public class ExoPlaybackException : Exception
    {
        public ExoPlaybackException(int type, string message) : base(message) { Type = type; }
        public int Type { get; }
    }
}

namespace Com.Google.Android.Exoplayer2.UI
{
    public static class AspectRatioFrameLayout
    {
        public const int ResizeModeFill = 3;
    }

    public class PlayerView : global::Android.Views.View
    {
        public PlayerView(Context context) : base(context) { }
        public int ResizeMode { get; set; }
    }
}

namespace MediaManager.Media
{
    public class MediaItemFailedEventArgs : EventArgs
    {
        public MediaItemFailedEventArgs(Exception exception) { Exeption = exception; }
        public Exception Exeption { get; }
    }
}

namespace MediaManager.Playback
{
    public interface IPlaybackManager
    {
        event EventHandler<MediaManager.Media.MediaItemFailedEventArgs> MediaItemFailed;
    }
}

namespace MediaManager.Player
{
    public interface IMediaPlayer
    {
        bool ShowPlaybackControls { get; set; }
        MediaManager.Platforms.Android.Video.VideoView VideoView { get; set; }
    }
}

namespace MediaManager.Platforms.Android.Video
{
    public class VideoView : global::Android.Views.View
    {
        public VideoView(Context context) : base(context) { }
        internal string Playing { get; set; }
        internal override string Describe() => Playing != null ? $" video={Path.GetFileName(Playing)} playing" : "";
    }
}

namespace MediaManager.Platforms.Android.Player
{
    public class AndroidMediaPlayer : MediaManager.Player.IMediaPlayer
    {
        public Com.Google.Android.Exoplayer2.UI.PlayerView PlayerView { get; } = new Com.Google.Android.Exoplayer2.UI.PlayerView(null);
        public bool ShowPlaybackControls { get; set; }
        public MediaManager.Platforms.Android.Video.VideoView VideoView { get; set; }
    }
}

namespace MediaManager
{
    public interface IMediaManager : Playback.IPlaybackManager
    {
        Player.IMediaPlayer MediaPlayer { get; }
        Task Play(string uri);
    }

    public static class CrossMediaManager
    {
        public static IMediaManager Current { get; } = new StandInMediaManager();
    }

    public static class MediaManagerExtensions
    {
        /// <summary>
        /// Does nothing and ignores the activity; the library's Init hands the manager the activity
        /// context it needs before it can play.
        /// </summary>
        public static void Init(this IMediaManager mediaManager, Activity activity) { }
    }

    /// <summary>An MP4 file plays in the player's video view; anything else fails, later, on the main looper.</summary>
    class StandInMediaManager : IMediaManager
    {
        public event EventHandler<Media.MediaItemFailedEventArgs> MediaItemFailed;
        public Player.IMediaPlayer MediaPlayer { get; } = new Platforms.Android.Player.AndroidMediaPlayer();

        public Task Play(string uri)
        {
            var ok = Host.IsMp4(uri);
            Host.Log(ok ? 'I' : 'E', "ExoPlayer", (ok ? "Playing " : "Source error ") + uri);
            Host.Post(() =>
            {
                if (MediaPlayer.VideoView != null) MediaPlayer.VideoView.Playing = ok ? uri : null;
                if (!ok) MediaItemFailed?.Invoke(this, new Media.MediaItemFailedEventArgs(new Com.Google.Android.Exoplayer2.ExoPlaybackException(0, "Source error")));
            });
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) =>
            Host.Log('I', "AppCenter", "Started " + string.Join(", ", services.Select(s => s.Name)));
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Host.Log('I', "AppCenterAnalytics", name + Crashes.Crashes.Format(properties));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Host.Log('E', "AppCenterCrashes", exception.GetType().Name + ": " + exception.Message + Format(properties));

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace Serilog
{
    public static class LoggerConfigurationAndroidExtensions
    {
        public static LoggerConfiguration AndroidLog(this LoggerSinkConfiguration sinkConfiguration, LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose) =>
            sinkConfiguration.Sink(new AndroidLogSink(), restrictedToMinimumLevel);

        class AndroidLogSink : ILogEventSink
        {
            public void Emit(LogEvent logEvent) =>
                Host.Log("VDIWEF"[(int)logEvent.Level], "Serilog", logEvent.RenderMessage() + (logEvent.Exception != null ? " " + logEvent.Exception : ""));
        }
    }
}
