/*
 * Reopens the player after the device boots. The receiver ignores every action except
 * boot-completed, shows a toast, and then starts MainActivity.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidPlayer.Activities;

namespace AndroidPlayer
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
    public class OnLaunchReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != "android.intent.action.BOOT_COMPLETED")
                return;

            Toast.MakeText(context, "Starting on boot", ToastLength.Long).Show();
            Intent i = new Intent(context, typeof(MainActivity));
            // A receiver's context is not an activity, so Android needs NewTask to start an
            // activity from it.
            i.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(i);
        }
    }
}
