// Stand-in for the Android device: the main looper, the activity stack, layout inflation, the
// device log, alarms and broadcasts, and a text screen with touch input read from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    public static class Host
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread mainThread;
        static readonly object logLock = new object();
        static Type resourceId, resourceLayout;
        static string appFolder;

        public static Assembly AppAssembly { get; private set; }
        public static Application App { get; internal set; }
        public static readonly List<Activity> Activities = new List<Activity>();
        // Android keeps a finished activity's managed peer while anything refers to it; the
        // stand-in keeps every activity so message handlers registered on one stay alive.
        static readonly List<Activity> created = new List<Activity>();
        internal static readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
        internal static readonly List<(string Text, DateTime Until)> Toasts = new List<(string, DateTime)>();
        internal static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers = new();
        internal static readonly HashSet<string> Granted = new HashSet<string>();

        public static bool IsMainThread => Thread.CurrentThread == mainThread;
        public static string AppFolder => appFolder;
        static string AlarmFile => Path.Combine(appFolder, ".alarms.json");

        /// <summary>Starts the main looper; the app's folder becomes HOME's Documents (Personal).</summary>
        public static void StartLooper(string home)
        {
            home = Path.GetFullPath(home);
            appFolder = Path.Combine(home, "Documents");
            Directory.CreateDirectory(appFolder);
            System.Environment.SetEnvironmentVariable("HOME", home);
            Looper.MainLooper = new Looper();
            mainThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new LooperContext());
                foreach (var action in queue.GetConsumingEnumerable())
                    Run(action);
            }) { IsBackground = true, Name = "main" };
            mainThread.Start();
        }

        class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Log('E', "AndroidRuntime", "FATAL EXCEPTION: main " + e);
                if (!AndroidEnvironment.Raise(e))
                    Java.Lang.JavaSystem.Exit(1);
            }
        }

        public static void Post(Action action) => queue.Add(action);

        public static void PostDelayed(Action action, long ms) => Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, ms))).ContinueWith(_ => Post(action));

        public static void RunOnUiThread(Action action)
        {
            if (IsMainThread) action();
            else Post(action);
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public static void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { action(); }
                finally { done.Set(); }
            });
            done.Wait();
        }

        public static void Log(char level, string tag, string message)
        {
            var line = $"{DateTime.Now:MM-dd HH:mm:ss.fff} {level}/{tag}: {message}";
            lock (logLock)
            {
                Console.Error.WriteLine(line);
                if (appFolder != null)
                    File.AppendAllText(Path.Combine(appFolder, "logcat.txt"), line + "\n");
            }
        }

        // ---- the app ----

        static XElement Manifest;

        public static string PackageName => (string)Manifest.Attribute("package");

        public static string VersionName => Manifest.Attributes().FirstOrDefault(a => a.Name.LocalName == "versionName")?.Value;

        /// <summary>Starts the app: its [Application] class, then an alarm that is due, the boot
        /// broadcast, or the MainLauncher activity.</summary>
        public static void StartApp(Assembly app, bool boot)
        {
            AppAssembly = app;
            Manifest = XElement.Load(Path.Combine(Path.GetDirectoryName(app.Location), "Properties", "AndroidManifest.xml"));
            var resource = app.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null);
            resourceId = resource.GetNestedType("Id");
            resourceLayout = resource.GetNestedType("Layout");
            var alarm = File.Exists(AlarmFile) ? JsonSerializer.Deserialize<List<Alarm>>(File.ReadAllText(AlarmFile)).FirstOrDefault() : null;
            if (alarm != null)
            {
                File.Delete(AlarmFile);
                // Android delivers a due alarm while the process runs. Here it is only honoured at
                // the next start, which sleeps until the alarm's time and then opens its activity
                // instead of the launcher.
                Thread.Sleep((int)Math.Max(0, alarm.Time - Java.Lang.JavaSystem.CurrentTimeMillis()));
            }
            Invoke(() =>
            {
                var appType = app.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                App = (Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                App.OnCreate();
                if (alarm != null)
                {
                    var intent = new Intent(App, Type.GetType(alarm.Component));
                    foreach (var extra in alarm.Extras) intent.Extras[extra.Key] = extra.Value;
                    App.StartActivity(intent);
                }
                else if (boot)
                {
                    var receiver = app.GetTypes().First(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(Intent.ActionBootCompleted)));
                    ((BroadcastReceiver)Activator.CreateInstance(receiver)).OnReceive(App, new Intent(Intent.ActionBootCompleted));
                }
                else
                {
                    App.StartActivity(app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
                }
            });
        }

        internal record Alarm(long Time, string Component, Dictionary<string, string> Extras);

        internal static void SetAlarm(long time, Intent intent)
        {
            File.WriteAllText(AlarmFile, JsonSerializer.Serialize(new[] { new Alarm(time, intent.Component.AssemblyQualifiedName, intent.Extras) }));
        }

        internal static void StartActivity(Intent intent)
        {
            if (intent.Component == null)
            {
                Log('W', "ActivityManager", $"No activity found to handle {intent.Action}");
                return;
            }
            Post(() =>
            {
                // ClearTop finishes the activity's running instance and all above it; a new one is made.
                var at = intent.Flags.HasFlag(ActivityFlags.ClearTop) ? Activities.FindLastIndex(a => a.GetType() == intent.Component) : -1;
                if (at >= 0)
                    Activities.Skip(at).Reverse().ToList().ForEach(a => a.Finish());
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                Activities.Add(activity);
                created.Add(activity);
                Log('I', "ActivityManager", "Displayed " + intent.Component.Name);
                activity.Create();
            });
        }

        /// <summary>Video can't be decoded here: a file that is an MP4 (an ftyp box at byte 4) plays.</summary>
        public static bool IsMp4(string path)
        {
            if (!File.Exists(path)) return false;
            var head = new byte[8];
            using var file = File.OpenRead(path);
            return file.Read(head, 0, 8) == 8 && Encoding.ASCII.GetString(head, 4, 4) == "ftyp";
        }

        internal static void Broadcast(Intent intent)
        {
            // Matches on the action alone. Android's filter matching also checks categories and
            // data.
            foreach (var r in Receivers.Where(r => r.Filter.Action == intent.Action).ToList())
                Post(() => r.Receiver.OnReceive(r.Context, intent));
        }

        // ---- layouts ----

        internal static int IdOf(string name) => (int)(resourceId?.GetField(name)?.GetRawConstantValue() ?? 0);

        internal static string IdName(int id) => resourceId?.GetFields().FirstOrDefault(f => (int)f.GetRawConstantValue() == id)?.Name;

        internal static View Inflate(Context context, int layoutId)
        {
            var name = resourceLayout.GetFields().First(f => (int)f.GetRawConstantValue() == layoutId).Name;
            var file = Path.Combine(Path.GetDirectoryName(AppAssembly.Location), "Resources", "layout", name + ".xml");
            var root = Inflate(context, XElement.Load(file), null);
            root.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            return root;
        }

        static View Inflate(Context context, XElement element, ViewGroup parent)
        {
            var typeName = element.Name.LocalName;
            var type = typeName.Contains('.')
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null)
                : typeof(View).Assembly.GetType("Android.Widget." + typeName) ?? typeof(View).Assembly.GetType("Android.Views." + typeName);
            // Views are made through their (Context) constructor. Android inflates through
            // (Context, IAttributeSet), and every attribute reaches the view. Here only id, text
            // and visibility are read.
            var view = (View)Activator.CreateInstance(type, context);
            string Attr(string local) => element.Attributes().FirstOrDefault(a => a.Name.LocalName == local)?.Value;
            var id = Attr("id");
            if (id != null) view.Id = IdOf(id.Substring(id.IndexOf('/') + 1));
            if (view is TextView text && Attr("text") != null) text.Text = Attr("text");
            view.Visibility = Attr("visibility") switch { "invisible" => ViewStates.Invisible, "gone" => ViewStates.Gone, _ => ViewStates.Visible };
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                    group.AddView(Inflate(context, child, group));
            }
            // Every child gets a match-parent size whatever layout_width and layout_height say.
            // Android reads both from the layout.
            if (parent != null)
                view.LayoutParameters = parent is RelativeLayout ? new RelativeLayout.LayoutParams(-1, -1) : new ViewGroup.LayoutParams(-1, -1);
            return view;
        }

        // ---- the screen and the touch screen ----

        static Activity Top => Activities.LastOrDefault();

        public static string Screen()
        {
            var sb = new StringBuilder();
            sb.AppendLine("--- screen: " + (Top?.GetType().Name ?? "(no activity)") + " ---");
            if (Top?.ContentView != null) Describe(Top.ContentView, sb, 1);
            Toasts.RemoveAll(t => t.Until < DateTime.Now);
            foreach (var toast in Toasts) sb.AppendLine("  toast: " + toast.Text);
            foreach (var dialog in Dialogs) sb.AppendLine($"  dialog: {dialog.Title}: {dialog.Message} [{dialog.Button}]");
            sb.AppendLine("--- end ---");
            return sb.ToString();
        }

        static void Describe(View view, StringBuilder sb, int depth)
        {
            sb.Append(new string(' ', depth * 2)).Append(view.GetType().Name);
            if (view.Id != 0) sb.Append(" #").Append(IdName(view.Id) ?? view.Id.ToString());
            if (view.Visibility != ViewStates.Visible)
            {
                sb.AppendLine(" (" + view.Visibility.ToString().ToLowerInvariant() + ")");
                return;
            }
            sb.AppendLine(view.Describe());
            if (view is ViewGroup group)
                foreach (var child in group.Children) Describe(child, sb, depth + 1);
        }

        static View Find(string id)
        {
            View view = null;
            Invoke(() => view = Top?.ContentView?.Find(IdOf(id)));
            return view ?? throw new ArgumentException("no view #" + id);
        }

        /// <summary>Runs one input line: show, tap ID, type ID TEXT, pick ID N, back, ok, wait SECONDS, quit.</summary>
        public static void Command(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            switch (parts[0])
            {
                case "show": break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture))); break;
                case "quit": System.Environment.Exit(0); break;
                case "tap": var view = Find(parts[1]); Invoke(view.PerformClick); break;
                case "type": var edit = (EditText)Find(parts[1]); Invoke(() => edit.Text = parts.Length > 2 ? parts[2] : ""); break;
                case "pick": var list = (ListView)Find(parts[1]); Invoke(() => list.Pick(int.Parse(parts[2]))); break;
                case "back": Invoke(() => Top?.OnBackPressed()); break;
                case "ok": Invoke(() => Dialogs.LastOrDefault()?.Dismiss()); break;
                default: Console.WriteLine("unknown command: " + line); return;
            }
            if (parts[0] != "show" && parts[0] != "wait") Thread.Sleep(500);
            Invoke(() => Console.Write(Screen()));
        }

        /// <summary>The device's start: "--home DIR" is its home, "--boot" starts through
        /// BOOT_COMPLETED; then input lines are read until "quit" or the end of input.</summary>
        public static void Main(Assembly app, string[] args)
        {
            var home = args.SkipWhile(a => a != "--home").Skip(1).FirstOrDefault() ?? "player-home";
            StartLooper(home);
            StartApp(app, args.Contains("--boot"));
            Command("wait 0.5");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try { Command(line); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }
        }
    }
}
