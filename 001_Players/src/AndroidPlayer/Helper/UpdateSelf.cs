/*
 * Starts a self-update of the app once storage and package-install permissions are held. If any of
 * the three is missing, it requests all three with request code 1 and stops. ChannelPickActivity
 * continues the update when that request code comes back. Any exception is only logged.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidPlayer.Helper;

using ActivityCompat = AndroidX.Core.App.ActivityCompat;
using ContextCompat = AndroidX.Core.Content.ContextCompat;

using Serilog;

namespace AndroidPlayer.Helper
{
    public static class UpdateSelf
    {
        public static void TryUpdate(Activity activity)
        {
            try
            {
                var permissionsRequired = ContextCompat.CheckSelfPermission(activity, Manifest.Permission.WriteExternalStorage) != Permission.Granted
                                          ||
                                          ContextCompat.CheckSelfPermission(activity, Manifest.Permission.ReadExternalStorage) != Permission.Granted
                                          ||
                                          ContextCompat.CheckSelfPermission(activity, Manifest.Permission.InstallPackages) != Permission.Granted;
                if (permissionsRequired)
                {
                    ActivityCompat.RequestPermissions(activity,
                        new String[]
                        {
                            Manifest.Permission.WriteExternalStorage,
                            Manifest.Permission.ReadExternalStorage,
                            Manifest.Permission.InstallPackages
                        }, 1);
                    return;
                }

                UpdateApk.Update(activity);
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to initiate upload");
            }
        }
    }
}
