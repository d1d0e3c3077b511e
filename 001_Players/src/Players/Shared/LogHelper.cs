using System;
using System.IO;
using Android.OS;
using Serilog;
using Players.Shared.LogExtensions;

namespace Players.Shared
{
    static class LogHelper
    {
        internal static string Version => Build.Serial;
            
        internal static void Init()
        {
            // Serilog's Log.Logger starts as a silent logger. The first call replaces it, and
            // later calls leave any configured logger in place.
            if (Serilog.Log.Logger != null && !Serilog.Log.Logger.GetType().FullName.Contains("Silent"))
            {
                return;
            }

            var path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                "Lantetec");

            var folder = System.IO.Path.Combine(path, "ZenraTix");

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // MinimumLevel.Debug filters before any sink, so the Android sink's Verbose setting
            // still gets only Debug and above, and Verbose calls such as CopyStream's are dropped.
            Serilog.Log.Logger = new Serilog.LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.AndroidLog(Serilog.Events.LogEventLevel.Verbose)
                .WriteTo.AppCenter()
                .WriteTo.ZenraTix()
                .Enrich.WithProperty("SourceContext", "Serilog")
                .CreateLogger();
        }
    }
}
