/*
 * Runs actions on the Android main thread by posting them through one cached Handler, recreated
 * when unset or bound elsewhere.
 */
using System;
using Android.OS;

namespace ZenraTix.DS.Droid.Common.Controls
{
    public static class Device
    {
        static Handler s_handler;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (s_handler == null || s_handler.Looper != Looper.MainLooper)
                s_handler = new Handler(Looper.MainLooper);

            s_handler.Post(action);
        }
    }
}
