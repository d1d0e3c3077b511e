using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Paths
    {
        static readonly DirectoryInfo bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        public static readonly string Root = bin.Parent.Parent.Parent.Parent.FullName;
        public static readonly string Configuration = bin.Parent.Name;
        public static string Output(string project) => Path.Combine(Root, project, "bin", Configuration, "net10.0");

        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "zenratix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Documents"));
            return dir;
        }

        // In-process tests get a home of their own before the app's statics read it.
        [ModuleInitializer]
        internal static void Init() => Environment.SetEnvironmentVariable("HOME", NewFolder());
    }

    static class Wait
    {
        /// <summary>Waits until the condition holds, as a user waits for a device to get there.</summary>
        public static void Until(Func<bool> condition, string what, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until) throw new Xunit.Sdk.XunitException("not seen: " + what);
                Thread.Sleep(250);
            }
        }
    }

    /// <summary>A process of ours: its output is collected and can be waited on.</summary>
    class Run : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        int mark;

        public Run(string dll, string args, params (string Name, string Value)[] env)
        {
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {args}") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var (name, value) in env) info.Environment[name] = value;
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public void Send(string line) => process.StandardInput.WriteLine(line);

        /// <summary>Waits until the output since the last match shows the text; returns that output.</summary>
        public string WaitFor(string text, int seconds = 30, string poll = null)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until)
            {
                var all = Output;
                var at = all.IndexOf(text, mark, StringComparison.Ordinal);
                if (at >= 0)
                {
                    var seen = all.Substring(mark);
                    mark = at + text.Length;
                    return seen;
                }
                if (process.HasExited) break;
                if (poll != null) Send(poll);
                Thread.Sleep(500);
            }
            throw new Xunit.Sdk.XunitException($"'{text}' not seen in:\n{Output.Substring(mark)}");
        }

        public int WaitForExit()
        {
            Assert.True(process.WaitForExit(60000), "process did not end");
            process.WaitForExit();
            return process.ExitCode;
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill(true);
        }
    }

    /// <summary>The server stand-in on a port of its own, with a copy of the seed data.</summary>
    class Server : Run
    {
        public readonly string Data;
        public readonly int Port;

        public Server(string data = null, int port = 0) : this(data ?? Path.Combine(Paths.NewFolder(), "data"), port == 0 ? FreePort() : port, 0)
        {
        }

        Server(string data, int port, int _) : base(Path.Combine(Paths.Output("stubs/Server"), "Server.dll"), $"--urls http://127.0.0.1:{port} --data \"{data}\"")
        {
            Data = data;
            Port = port;
            WaitFor("Now listening on");
        }

        public string Api => $"http://127.0.0.1:{Port}/api/";

        public string File(string name) => System.IO.File.Exists(Path.Combine(Data, name)) ? System.IO.File.ReadAllText(Path.Combine(Data, name)) : "";

        public void Write(string name, string text) => System.IO.File.WriteAllText(Path.Combine(Data, name), text);

        static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>The app on the stand-in device, through the start.</summary>
    class App : Run
    {
        public readonly string HomeFolder;

        public App(string home, string api = null, string args = "") : base(Path.Combine(Paths.Output("start"), "Start.dll"), $"--home \"{home}\" {args}", ("ZENRATIX_API_URL", api ?? "http://127.0.0.1:9/api/"))
        {
            HomeFolder = home;
        }

        public string Files => Path.Combine(HomeFolder, "Documents");

        /// <summary>A logged-in device (id 3, uid u1, named Hall here) on the channel; the server
        /// knows it under an older name. More settings may follow, each starting with a comma.</summary>
        public static string Device(Server server, int channel, string settings = "")
        {
            server.Write("devices.json", "[{\"id\": 3, \"uid\": \"u1\", \"name\": \"old name\", \"channelId\": 0}]");
            return Home("{\"IsLoggedIn\":true,\"Token\":\"old\",\"Username\":\"player@quanerex\",\"Password\":\"<demo-password>\"," +
                $"\"UID\":\"u1\",\"DeviceName\":\"Hall\",\"DeviceId\":3,\"ChannelId\":{channel}{settings}}}");
        }

        /// <summary>A home whose settings are given, as a device that has been used.</summary>
        public static string Home(string settings)
        {
            var home = Paths.NewFolder();
            File.WriteAllText(Path.Combine(home, "Documents", "settings.json"), settings);
            return home;
        }
        public string Log => File.ReadAllText(Path.Combine(Files, "logcat.txt"));

        /// <summary>Asks for the screen and returns it, once it is printed.</summary>
        public string Show()
        {
            var from = Output.Length;
            Send("show");
            Wait.Until(() => Output.IndexOf("--- end ---", from, StringComparison.Ordinal) >= 0, "the screen");
            return Output.Substring(from);
        }

        /// <summary>Waits for a screen that shows the text, asking for the screen again meanwhile.</summary>
        public string Screen(string text, int seconds = 30) => WaitFor(text, seconds, "show");
    }
}
