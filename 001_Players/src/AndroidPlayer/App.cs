/*
 * Android application class that keeps itself as a static singleton and installs a handler for
 * unhandled managed exceptions. The handler logs the exception and schedules MainActivity to start
 * one second later, with crash details in its extras. It then finishes the current Activity and
 * ends the process, so the app restarts after a crash.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using AndroidPlayer.Activities;
using Serilog;

namespace AndroidPlayer
{
    [Application]
    public class App : Application
    {
        public static App Instance;
        /// <summary>
        /// Must hold a live Activity before any unhandled exception occurs, because the crash
        /// handler uses it as the Intent context and finishes it.
        /// </summary>
        public static Activity Activity;

        public static App GetInstance()
        {
            return Instance;
        }

        public App(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Instance = this;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledExceptionRaiser;
        }

        private void AndroidEnvironmentOnUnhandledExceptionRaiser(object sender,
            RaiseThrowableEventArgs args)
        {
            Log.Error(args.Exception, "Unhandled android exception");

            Intent mStartActivity = new Intent(Activity, typeof(MainActivity));
            mStartActivity.PutExtra("crash", true);
            mStartActivity.PutExtra("exception", args.Exception?.ToString() ?? "Unknown exception");
            // Together these flags start MainActivity in a new task and clear the activities left
            // from before the crash.
            mStartActivity.AddFlags(ActivityFlags.ClearTop | ActivityFlags.ClearTask | ActivityFlags.NewTask);

            PendingIntent mPendingIntent = PendingIntent.GetActivity(Instance, 0,
                mStartActivity, PendingIntentFlags.OneShot);

            AlarmManager mgr = (AlarmManager) Instance.GetSystemService(AlarmService);

            // The alarm is set before the process exits, so it is what relaunches the app. Exiting
            // with status 2 ends every thread at once.
            mgr.Set(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 1000, mPendingIntent);
            Activity.Finish();
            Java.Lang.JavaSystem.Exit(2);
        }

        protected override void Dispose(bool disposing)
        {
            AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironmentOnUnhandledExceptionRaiser;
            base.Dispose(disposing);
        }
    }
}
