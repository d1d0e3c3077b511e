// Stand-in for Mono.Android's application model: Android.App, Android.Content (and .PM, .Res),
// Android.OS, Android.Net, Android.Runtime and the Java.* types the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }

    public class OutOfMemoryError : Exception { }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public static void Gc() => GC.Collect();

        public static void Exit(int status)
        {
            Host.Log('I', "Process", "Exiting with status " + status);
            System.Environment.Exit(status);
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        readonly string path;
        public File(string path) { this.path = path; }
        public string Name => Path.GetFileName(path);
        public bool Exists() => System.IO.File.Exists(path) || Directory.Exists(path);

        /// <summary>
        /// Java's delete also removes an empty directory. Here a directory gives false and is kept.
        /// </summary>
        public bool Delete()
        {
            if (!System.IO.File.Exists(path)) return false;
            System.IO.File.Delete(path);
            return true;
        }

        public override string ToString() => path;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string InstallPackages = "android.permission.INSTALL_PACKAGES";
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string text) => new Uri(text);
        public override string ToString() => text;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public class Message : Java.Lang.Object { }

    public enum BuildVersionCodes { M = 23, Q = 29 }

    public static class Build
    {
        public static string Serial => "unknown";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; internal set; }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { Looper = looper; }
        public Looper Looper { get; }

        /// <summary>
        /// Ignores the handler's looper and queues on the main thread. On Android the action runs
        /// on the looper the handler was made with.
        /// </summary>
        public bool Post(Action action)
        {
            Host.Post(action);
            return true;
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
        internal string PathOf(string asset) => Path.Combine(Path.GetDirectoryName(Host.AppAssembly.Location), "Assets", asset);
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    [Flags]
    public enum PackageInfoFlags { Signatures = 64 }

    public class Signature : Java.Lang.Object
    {
        readonly string chars;
        public Signature(string chars) { this.chars = chars; }
        public string ToCharsString() => chars;
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public IList<Signature> Signatures { get; set; } = new List<Signature>();
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>
        /// Ignores both arguments and returns this app's name and version for any package.
        /// Signatures stays empty even when Signatures is asked for. Android throws
        /// NameNotFoundException for an unknown package and fills in signatures when asked.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo { PackageName = Host.PackageName, VersionName = Host.VersionName };

        /// <summary>The stand-in reads no package archive, so it knows no signer for any file.</summary>
        public PackageInfo GetPackageArchiveInfo(string archiveFilePath, PackageInfoFlags flags) => null;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000, ClearTask = 0x8000, GrantReadUriPermission = 1 }

    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string DownloadService = "download";

        public Context ApplicationContext => Android.App.Application.Context;
        public string PackageName => Host.PackageName;
        public PackageManager PackageManager => PackageManager.Instance;
        public AssetManager Assets => AssetManager.Instance;

        public object GetSystemService(string name) => name switch
        {
            AlarmService => Android.App.AlarmManager.Instance,
            DownloadService => Android.App.DownloadManager.Instance,
            _ => null,
        };

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Path.Combine(Host.AppFolder, "external", type ?? "");
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public void StartActivity(Intent intent) => Host.StartActivity(intent);

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Host.Receivers.Add((receiver, filter, this));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => Host.Receivers.RemoveAll(r => r.Receiver == receiver);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";

        public Intent(Context context, Type type) { Component = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Type Component { get; }
        public Android.Net.Uri Data { get; private set; }
        internal Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();

        public Intent PutExtra(string name, bool value) => PutExtra(name, value.ToString());

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        /// <summary>
        /// Extras are stored as strings. A bool put here reads back through bool.Parse, and a
        /// non-boolean string extra throws FormatException. Android returns the default for an
        /// extra of another type.
        /// </summary>
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.TryGetValue(name, out var v) ? bool.Parse(v) : defaultValue;
        public string GetStringExtra(string name) => Extras.GetValueOrDefault(name);
        internal ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        /// <summary>
        /// The type argument is dropped. Android keeps it for resolving the intent.
        /// </summary>
        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            return this;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }
        public string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public Application() { }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public static Context Context => Host.App ??= new Application();

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public IWindowManager WindowManager { get; } = new IWindowManager();
        internal View ContentView { get; private set; }

        /// <summary>
        /// Only OnCreate runs, with a null bundle. OnStart and OnResume are never called.
        /// </summary>
        internal void Create() => OnCreate(null);

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        public void SetContentView(int layoutResId) => ContentView = Host.Inflate(this, layoutResId);

        public T FindViewById<T>(int id) where T : View => (T)ContentView?.Find(id);

        public void RunOnUiThread(Action action) => Host.RunOnUiThread(action);

        /// <summary>
        /// OnDestroy runs at once, inside Finish. Android calls it later, after OnPause and OnStop.
        /// </summary>
        public void Finish()
        {
            if (Host.Activities.Remove(this))
                OnDestroy();
        }

        protected virtual void OnDestroy() { }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }

    public enum AlarmType { Rtc = 1 }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000 }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent { get; private set; }

        /// <summary>
        /// requestCode and flags are ignored, so OneShot has no effect.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { Intent = intent };
    }

    /// <summary>Keeps an alarm in the app's folder; the next start delivers it when due.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        internal static readonly AlarmManager Instance = new AlarmManager();

        /// <summary>
        /// The alarm type is ignored. Each call overwrites the stored alarm whatever its
        /// PendingIntent, whereas Android replaces only an alarm with a matching PendingIntent.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Host.SetAlarm(triggerAtMillis, operation.Intent);
    }

    public enum DownloadVisibility { VisibleNotifyCompleted = 1 }

    /// <summary>No network outside this machine: every download fails and its completion is broadcast.</summary>
    public class DownloadManager : Java.Lang.Object
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
        internal static readonly DownloadManager Instance = new DownloadManager();
        long lastId;

        public class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri) { Uri = uri; }
            internal Android.Net.Uri Uri { get; }
            public Request SetDescription(string description) => this;
            public Request SetTitle(string title) => this;
            public Request SetNotificationVisibility(DownloadVisibility visibility) => this;
            public Request SetMimeType(string mimeType) => this;
            public Request SetDestinationUri(Android.Net.Uri uri) => this;
        }

        public long Enqueue(Request request)
        {
            var id = ++lastId;
            Host.Log('W', "DownloadManager", $"Download {id} of {request.Uri} failed: network unreachable");
            var intent = new Intent(ActionDownloadComplete);
            intent.Extras["extra_download_id"] = id.ToString();
            Host.Post(() => Host.Broadcast(intent));
            return id;
        }

        public string GetMimeTypeForDownloadedFile(long id) => null;
    }

    public class AlertDialog : Java.Lang.Object
    {
        internal string Title, Message, Button;
        internal EventHandler<DialogClickEventArgs> OnButton;

        internal void Dismiss()
        {
            Host.Dialogs.Remove(this);
            OnButton?.Invoke(this, new DialogClickEventArgs());
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();
            public Builder(Context context) { }

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Button = text;
                dialog.OnButton = handler;
                return this;
            }

            public AlertDialog Show()
            {
                Host.Dialogs.Add(dialog);
                Host.Log('I', "AlertDialog", $"{dialog.Title}: {dialog.Message}");
                return dialog;
            }
        }
    }

    public class DialogClickEventArgs : EventArgs { }
}
