/*
 * Full-screen preview screen that renders one presentation at a time. OnCreate builds a
 * DevPlayerViewModel with this activity as its IDevPlayer and starts it, and SetData and Log are
 * the IDevPlayer calls the activity receives. SetData downloads the presentation's files, replaces
 * the storyboard and plays it in the root layout, while failures are shown as text instead. Back
 * is ignored, so the screen closes only after five taps on the exit button.
 */
using System;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidPlayer.Helper;
using static AndroidPlayer.Pool.Pools;
using ZenraTix.DS.Droid.Common.Controls;
using Newtonsoft.Json;
using Players.Shared;
using Players.Shared.Api;
using Players.Shared.ViewModels;
using Serilog;

namespace AndroidPlayer.Activities
{
    [Activity(Label = "DevPlayerActivity", Theme = "@style/MyTheme")]
    public class DevPlayerActivity : Activity, IDevPlayer
    {
        RelativeLayout root;
        TextView textView;
        TextView infoTextView;
        DevPlayerViewModel vm;
        StoryBoard sb = new StoryBoard();
        /// <summary>
        /// Counts exit taps; only the fifth closes the screen, and later taps do nothing more.
        /// </summary>
        int exitBtnClickedCount;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Alert.CurrentActivity = this;
            SetContentView(Resource.Layout.DevPlayer);
            this.SetFullscreen();
            exitBtnClickedCount = 0;
            Button exitBtn = FindViewById<Button>(Resource.Id.ExitClickedBtn);
            exitBtn.Click += ExitClickedBtn_Click;
            root = FindViewById<RelativeLayout>(Resource.Id.DevPlayerActivityRoot);
            // Without the root layout no view model is created and vm stays null, which OnDestroy
            // tolerates through vm?.
            if (root != null)
            {
                root.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LowProfile;
                vm = new DevPlayerViewModel(this);
                vm.Start();

            }
            textView = FindViewById<TextView>(Resource.Id.textView);
            infoTextView = FindViewById<TextView>(Resource.Id.infoTextView);
        }

        /// <summary>
        /// The view model is stopped however the screen ends, not only by the five exit taps.
        /// </summary>
        protected override void OnDestroy()
        {
            vm?.Stop();
            base.OnDestroy();
        }

        /// <summary>
        /// Empty override: not calling base.OnBackPressed keeps Back from closing the screen.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        public void Log(Exception ex)
        {
            textView.Text = string.Empty;
            textView.Text = ex.ToString();
            Serilog.Log.Error(ex, "Error in devplayer");
        }

        /// <summary>
        /// async void, so this try/catch is the only place a failure from the download or the build
        /// is handled; the exception text goes to textView.
        /// </summary>
        public async void SetData(PresentationData presentationData)
        {
            try
            {
                await Players.Shared.DownloadService.DownloadPresentationData(presentationData);

                var m = new DisplayMetrics();
                // Real metrics include the areas the system bars would cover, matching the
                // full-screen layout.
                WindowManager.DefaultDisplay.GetRealMetrics(m);

                // The old storyboard is cleared before a new one is built, so only the latest
                // presentation animates in root.
                sb?.Clear();
                sb = new StoryBoard();
                PresentationBuilder.Add(sb, presentationData, m, root);

                sb.RunAnimation();
                infoTextView.Text = vm.Info;
                textView.Text = string.Empty;
            }
            catch (Exception ex)
            {
                textView.Text = string.Empty;
                textView.Text = ex.ToString();
            }
        }

        private void ExitClickedBtn_Click(object sender, EventArgs e)
        {
            exitBtnClickedCount++;
            if (exitBtnClickedCount == 5)
            {
                vm.Stop();
                Finish();
            }
        }
    }
}
