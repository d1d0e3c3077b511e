/*
 * Installs an app update in two steps. Update deletes any earlier copy, asks the system
 * DownloadManager to fetch the APK into the app's external downloads folder, and registers a
 * DownloadCompleteReceiver for the download-complete broadcast. When that broadcast arrives, the
 * receiver checks that the file's package name and signing certificates match the installed app.
 * It then opens the system installer, using a file URI on API level 23 and below or a FileProvider
 * content URI on newer versions.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.Core.Content;
using Android.Net;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using Java.IO;
using Application = Android.App.Application;
using Uri = Android.Net.Uri;

namespace AndroidPlayer
{
    public static class UpdateApk
    {
        /// <summary>
        /// The receiver is registered on this activity and later uses it to start the installer and
        /// to unregister itself.
        /// </summary>
        public static void Update(this Activity activity)
        {
            string destination = activity.ApplicationContext.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads)?.ToString() + "/";
            string fileName = "com.zenratix.player.apk";
            destination += fileName;
            // DownloadManager's SetDestinationUri takes a file URI. The receiver later strips the
            // scheme to recover the plain path.
            Uri uri = Uri.Parse("file://" + destination);

            //Delete update file if exists
            var file = new File(destination);
            if (file.Exists())
            {
                file.Delete();
            }

            var apkUrl = "https://zenratix.blob.core.windows.net/android/com.zenratix.player.apk";
            //Set download manager
            DownloadManager.Request request = new DownloadManager.Request(Uri.Parse(apkUrl));
            request.SetDescription("Downloading update...");
            request.SetTitle(fileName);
            request.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);
            request.SetMimeType("application/vnd.android.package-archive");

            //Set the local destination for the downloaded file to a path within the application's external files directory
            request.SetDestinationUri(uri);

            DownloadManager manager = (DownloadManager)activity.GetSystemService(Context.DownloadService);
            // downloadId is handed to the receiver, which uses it on the older-API path to ask
            // DownloadManager for the file's MIME type.
            long downloadId = manager.Enqueue(request);

            //Start installation of downloaded file
            activity.RegisterReceiver(new DownloadCompleteReceiver(activity, uri, downloadId), new IntentFilter(DownloadManager.ActionDownloadComplete));
        }
    }

    /// <summary>
    /// Handles the completion broadcast, holding the activity, destination URI and download id
    /// captured by Update.
    /// </summary>
    class DownloadCompleteReceiver : BroadcastReceiver
    {
        private readonly Activity activity;
        private readonly Uri uri;
        private readonly long downloadId;

        public DownloadCompleteReceiver(Activity activity, Uri uri, long downloadId)
        {
            this.activity = activity;
            this.uri = uri;
            this.downloadId = downloadId;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                Toast.MakeText(context, "Download completed!", ToastLength.Long).Show();

                DownloadManager manager = (DownloadManager)activity.GetSystemService(Context.DownloadService);

                // Removing the scheme turns the destination URI back into the filesystem path that
                // PackageManager and File expect.
                string path = uri.ToString().Replace("file://", "");
                // A rejected file is logged, the receiver unregisters, and no installer is
                // started.
                if (!HasSameSigner(path))
                {
                    Log.Error("Downloaded update {Path} is not signed like the installed app", path);
                    activity.UnregisterReceiver(this);
                    return;
                }

                if (Build.VERSION.SdkInt <= BuildVersionCodes.M)
                {
                    Intent install = new Intent(Intent.ActionView);
                    install.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                    install.SetDataAndType(uri, manager.GetMimeTypeForDownloadedFile(downloadId));
                    activity.StartActivity(install);
                }
                else
                {
                    File file = new File(uri.ToString().Replace("file://", ""));
                    Uri contentUri = FileProvider.GetUriForFile(Application.Context, Application.Context.PackageName + ".provider", file);
                    Intent install = new Intent(Intent.ActionView, contentUri);
                    install.SetFlags(ActivityFlags.NewTask);
                    install.PutExtra("android.intent.extra.NOT_UNKNOWN_SOURCE", true);
                    install.AddFlags(ActivityFlags.GrantReadUriPermission);
                    install.SetDataAndType(contentUri, "application/vnd.android.package-archive");
                    activity.StartActivity(install);
                }

                activity.UnregisterReceiver(this);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown.
                Log.Error(ex, "Unable to run downloaded version");
            }
        }

        /// <summary>
        /// Accepts the file only if it parses as an archive with at least one signature, carries
        /// the installed package's name, and has a signature set equal to the installed app's.
        /// Comparison uses the certificates' character strings and ignores order: installed {A}
        /// with archive {A} passes, while archive {A, B} fails.
        /// </summary>
        private bool HasSameSigner(string path)
        {
            PackageManager pm = activity.PackageManager;
            PackageInfo archive = pm.GetPackageArchiveInfo(path, PackageInfoFlags.Signatures);
            if (archive?.Signatures == null || archive.Signatures.Count == 0 || archive.PackageName != activity.PackageName)
            {
                return false;
            }

            PackageInfo installed = pm.GetPackageInfo(activity.PackageName, PackageInfoFlags.Signatures);
            if (installed?.Signatures == null || installed.Signatures.Count == 0)
            {
                return false;
            }

            var expected = new HashSet<string>(installed.Signatures.Select(s => s.ToCharsString()));
            return expected.SetEquals(archive.Signatures.Select(s => s.ToCharsString()));
        }
    }
}
