/*
 * Plays a channel's playlist full screen, two items at a time. OnCreate creates a
 * PlaylistPlayerViewModel with the device and channel ids from settings. SetItems receives the
 * item on screen and the one after it, and each is built into one of two equal-size hosts. After
 * the current item's duration, a slide-left animation moves the next host in, the hosts and item
 * fields swap roles, and ItemCompleted is raised. All videos share one pooled player view whose
 * visibility is toggled, view-model property changes drive the download progress panels, and tap
 * counters on hidden buttons open an info panel or exit.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidPlayer.Helper;
using AndroidPlayer.Pool;
using static AndroidPlayer.Pool.Pools;
using ZenraTix.DS.Droid.Common.Controls;
using Newtonsoft.Json;
using Players.Shared;
using Players.Shared.Api;
using Players.Shared.Api.Models;
using Players.Shared.ViewModels;
using Serilog;
using Log = Serilog.Log;
using PlaylistCacheMediaItem = Players.Shared.Api.PlaylistCacheMediaItem;

namespace AndroidPlayer.Activities
{
    [Activity(Label = "PlayerActivity", Theme = "@style/MyTheme")]
    public class PlayerActivity : Activity, IPlaylistPlayer, IVideoWrapperOwner
    {
        RelativeLayout root;
        LinearLayout progressLinearLayout;
        LinearLayout infoLinearLayout;
        PlaylistPlayerViewModel vm;

        /// <summary>
        /// Items last built into the two hosts; SetItems compares them by reference to skip
        /// rebuilding a host whose item is unchanged.
        /// </summary>
        PlaylistCacheMediaItem currentItem;
        PlaylistCacheMediaItem nextItem;

        /// <summary>
        /// The two hosts swap roles after each slide; currentHost is the one drawn on top.
        /// </summary>
        RelativeLayout currentHost;
        RelativeLayout nextHost;
        ProgressBar progressBar;
        ProgressBar simpleProgressBar;
        /// <summary>
        /// Wrapper around the single exoVideoView from the pool, set up by the latest video
        /// SetItem.
        /// </summary>
        IVideoWrapper currentVideoView;
        DisplayMetrics m;
        /// <summary>
        /// Size of the largest 16:9 box (9:16 in portrait) that fits the display, and the pixels
        /// per ratio unit it uses.
        /// </summary>
        int w, h;
        float scale;
        TextView errorText;
        MediaManager.Platforms.Android.Video.VideoView exoVideoView;
        TextView memoryText;
        TextView progressInfoTextView;
        TextView progressInfoTextView2;
        TextView appVersionTextView;
        TextView currentChannelTextView;
        TextView currentPlaylistTextView;
        /// <summary>
        /// Only the most recently built presentation storyboard; building another calls Clear on
        /// this one first.
        /// </summary>
        StoryBoard sb;
        int exitBtnClickedCount;
        /// <summary>
        /// Counts info taps; -1 marks the info panel as open.
        /// </summary>
        int infoBtnClickedCount;
        /// <summary>
        /// Last download text shown, so the progress label is only rewritten when the text changes.
        /// </summary>
        string info;
        /// <summary>
        /// Non-null while a slide is running: SetItems starts no new slide, and SetItem defers
        /// next-host videos until it is cleared.
        /// </summary>
        AnimationSet transitionOut;
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            LogHelper.Init();
            Log.Debug("Starting player");
            Alert.CurrentActivity = this;

            SetContentView(Resource.Layout.PlayerLayout);
            this.SetFullscreen();
            exitBtnClickedCount = 0;
            infoBtnClickedCount = 0;

            Button exitBtn = FindViewById<Button>(Resource.Id.ExitClickedBtn);
            exitBtn.Click += ExitClickedBtn_Click;
            Button infoBtn = FindViewById<Button>(Resource.Id.InfoClickedBtn);
            infoBtn.Click += InfoClickedBtn_Click;

            root = FindViewById<RelativeLayout>(Resource.Id.PlayerActivityRoot);
            memoryText = FindViewById<TextView>(Resource.Id.memoryTextView);

            currentHost = FindViewById<RelativeLayout>(Resource.Id.currentHost);
            nextHost = FindViewById<RelativeLayout>(Resource.Id.nextHost);

            progressLinearLayout = FindViewById<LinearLayout>(Resource.Id.progressLinearLayout);
            // The progress and info panels start hidden; property changes and info taps show them.
            progressLinearLayout.Visibility = ViewStates.Invisible;
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            progressInfoTextView = FindViewById<TextView>(Resource.Id.progressInfoTextView);
            progressInfoTextView2 = FindViewById<TextView>(Resource.Id.progressInfoTextView2);

            simpleProgressBar = FindViewById<ProgressBar>(Resource.Id.simpleProgressBar);

            m = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetRealMetrics(m);
            float wScale, hScale;
            // Portrait displays get a 9:16 box, while landscape and square ones get 16:9.
            if (m.WidthPixels < m.HeightPixels)
            {
                wScale = 9f;
                hScale = 16f;
            }
            else
            {
                wScale = 16f;
                hScale = 9f;
            }

            // Example: on a 1920x1200 landscape display, min(1920/16 = 120, 1200/9 ≈ 133) = 120,
            // giving w = 1920 and h = 1080, so content is letterboxed vertically.
            scale = Math.Min(m.WidthPixels / wScale, m.HeightPixels / hScale);
            w = (int)(wScale * scale);
            h = (int)(hScale * scale);

            // Both hosts share this one params object, so they are centred and have the same size.
            var currentParams = new RelativeLayout.LayoutParams(w, h);
            currentParams.AddRule(LayoutRules.CenterInParent);
            currentHost.LayoutParameters = currentParams;
            nextHost.LayoutParameters = currentParams;

            // currentHost is drawn above nextHost from the start.
            currentHost.BringToFront();

            errorText = FindViewById<TextView>(Resource.Id.errorTextView);
            exoVideoView = FindViewById<MediaManager.Platforms.Android.Video.VideoView>(Resource.Id.exoVideoView);

            infoLinearLayout = FindViewById<LinearLayout>(Resource.Id.infoLinearLayout);
            infoLinearLayout.Visibility = ViewStates.Invisible;
            appVersionTextView = FindViewById<TextView>(Resource.Id.appVersionTextView);
            currentChannelTextView = FindViewById<TextView>(Resource.Id.currentChannelTextView);
            currentPlaylistTextView = FindViewById<TextView>(Resource.Id.currentPlaylistTextView);

            // The view model is only created when the root layout exists; it is published through
            // ViewModelLocator, and its property changes feed the progress UI.
            if (root != null)
            {
                root.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LowProfile;
                vm = new PlaylistPlayerViewModel(this, Settings.Default.DeviceId, Settings.Default.ChannelId);
                ViewModelLocator.PlaylistPlayer = vm;
                vm.PropertyChanged += VmOnPropertyChanged;
                // info is seeded with the current text, so the first change event is compared
                // against it.
                info = vm.DownloadInfo;
                // Start runs last, once every view field above has been looked up.
                await vm.Start();
            }
        }

        /// <summary>
        /// Runs for every property change, not only progress ones, so indicator visibility is
        /// re-evaluated each time.
        /// </summary>
        void VmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The pattern variable vm shadows the field, so this.vm below refers to the field.
            if (!(sender is PlaylistPlayerViewModel vm))
                return;


            if (info != vm.DownloadInfo)
            {
                progressInfoTextView.Text = vm.DownloadInfo;
                info = vm.DownloadInfo;
            }

            // When not downloading, both indicators are hidden. While downloading, the detailed
            // panel shows before playback starts and only the small bar shows during playback.
            if (!vm.IsDownloading)
            {
                progressLinearLayout.Visibility = ViewStates.Invisible;
                simpleProgressBar.Visibility = ViewStates.Invisible;
            }
            else
            {
                if (!this.vm.IsPlaying)
                {
                    progressLinearLayout.Visibility = ViewStates.Visible;
                    progressLinearLayout.BringToFront();
                }
                else
                {
                    simpleProgressBar.Visibility = ViewStates.Visible;
                    simpleProgressBar.BringToFront();
                }
            }

            if (propertyChangedEventArgs.PropertyName == nameof(vm.FileDownloadProgress))
            {
                if (!this.vm.IsPlaying)
                {
                    progressLinearLayout.Visibility = ViewStates.Visible;
                    progressLinearLayout.BringToFront();

                    var progress = vm.FileDownloadProgress;
                    progressBar.Progress = (int)progress.Percentage;
                    var seconds = progress.DownloadTime.TotalSeconds;
                    // A zero elapsed time would divide by zero, so it is nudged to 1 ms.
                    if (seconds == 0)
                        seconds = 0.001;
                    // Example: 10,000,000 bytes after 4 s gives 2,500,000 B/s; with 30,000,000
                    // total, remaining = 20,000,000 / 2,500,000 = 8 s.
                    var bytesPerSecond = (long)(progress.DownloadedSize / seconds);
                    var remaining = (progress.TotalSize - progress.DownloadedSize) / (progress.DownloadedSize / seconds);
                    progressInfoTextView2.Text = $"({CacheService.FormatFileSize(progress.DownloadedSize)}/{CacheService.FormatFileSize(progress.TotalSize)}){System.Environment.NewLine}" +
                                                 $"speed {CacheService.FormatFileSize(bytesPerSecond)}/s{System.Environment.NewLine}" +
                                                 $"remaining {FormattingHelpers.FormatRemaining(remaining)}";
                }
                else
                {
                    simpleProgressBar.Visibility = ViewStates.Visible;
                    simpleProgressBar.BringToFront();
                }
            }
        }

        /// <summary>
        /// Leaving by Back stops playback, resets the saved channel id to 0 and unpublishes the
        /// view model before the default finish.
        /// </summary>
        public override void OnBackPressed()
        {
            vm.Stop();
            Settings.Default.ChannelId = 0;
            Settings.Default.Save();
            ViewModelLocator.PlaylistPlayer = null;

            base.OnBackPressed();
        }

        /// <summary>
        /// The view model is stopped however the screen ends, not only by Back or the exit taps.
        /// </summary>
        protected override void OnDestroy()
        {
            vm?.Stop();
            base.OnDestroy();
        }

        /// <summary>
        /// Same teardown as Back, reached by five exit taps, and ending in Finish.
        /// </summary>
        private void ExitPlayer()
        {
            vm.Stop();
            Settings.Default.ChannelId = 0;
            Settings.Default.Save();
            ViewModelLocator.PlaylistPlayer = null;
            Finish();
        }

        public event EventHandler ItemCompleted;

        /// <summary>
        /// Empties both hosts through RemoveAllViewsAndCache.
        /// </summary>
        public void Reset()
        {
            currentHost.RemoveAllViewsAndCache();
            nextHost.RemoveAllViewsAndCache();
        }

        /// <summary>
        /// async void, so the outer catch logs any failure and, in debug mode, shows it. The call
        /// returns to its caller while a slide is awaited; the swap and ItemCompleted happen only
        /// when that slide finishes.
        /// </summary>
        public async void SetItems(PlaylistCacheMediaItem item1, PlaylistCacheMediaItem item2)
        {
            try
            {
                Log.Verbose($"SetItems {(item1 != null)}, {(item2 != null)}");
                // After a finished slide, both the item fields and the hosts have swapped. A
                // following call whose item1 is the previous item2 therefore finds it already
                // current and leaves the visible host alone, and only item2 is built into the
                // hidden host.
                if (currentItem != item1 && item1 != null)
                {
                    currentItem = item1;
                    SetItem(currentHost, item1);
                    if (currentItem.Type == MediaItemType.Presentation)
                    {
                        // A presentation just built into currentHost starts at once, since sb is
                        // the storyboard SetItem has just created.
                        sb?.RunAnimation();
                    }
                    else if (currentItem.Type == MediaItemType.Video)
                    {
                        try
                        {
                            // Showing the shared player and starting the video are posted to the
                            // UI thread.
                            RunOnUiThread(() =>
                            {
                                exoVideoView.Visibility = ViewStates.Visible;
                                currentVideoView.Start();
                            });
                        }
                        catch (Exception ex)
                        {
                            LogAndAlert(ex);
                            Log.Error(ex, "First video start error");
                        }
                    }
                }
                if (nextItem != item2 && item2 != null)
                {
                    nextItem = item2;
                    SetItem(nextHost, item2);
                }
                // A slide is only scheduled when there is a next item and no slide is already
                // running.
                if (item2 != null)
                {
                    if (transitionOut == null)
                    {
                        // The wait is the current item's Duration in seconds, or 5 when there is
                        // no current item or its duration is not positive.
                        await AnimateSlideLeftTransition(currentItem != null && currentItem.Duration > 0 ? currentItem.Duration : 5, item1, item2);
                        // The item fields swap to match the host swap done at the end of the
                        // animation.
                        var temp = currentItem;
                        currentItem = nextItem;
                        nextItem = temp;
                        ItemCompleted?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unable to set items!");
                LogAndAlert(ex);
            }
        }

        /// <summary>
        /// Rebuilds one host for one item; a null item leaves the host untouched, while any other
        /// item clears the host first.
        /// </summary>
        void SetItem(RelativeLayout host, PlaylistCacheMediaItem mediaItem)
        {
            if (mediaItem == null)
                return;

            Log.Verbose("Setting item "+ mediaItem.Type);
            host.RemoveAllViewsAndCache();
            switch (mediaItem.Type)
            {
                case MediaItemType.Presentation:
                    // A null Meta is treated as an empty JSON object.
                    var presentationData = JsonConvert.DeserializeObject<PresentationData>(mediaItem.Meta ?? "{}", new ColorJsonConverter());

                    // The presentation is laid out into the given host using the full display
                    // metrics.
                    sb?.Clear();
                    sb = new StoryBoard();
                    PresentationBuilder.Add(sb, presentationData, m, host);
                    break;
                case MediaItemType.Image:
                    {
                        // The image is decoded at the w x h box size; if loading returns null, the
                        // host stays empty after the clear above.
                        var imageView = mediaItem.MediaUri.LoadImageFromFile(w, h);
                        if (imageView == null)
                            return;

                        var parameters = new RelativeLayout.LayoutParams(w, h);
                        parameters.AddRule(LayoutRules.CenterInParent);
                        host.AddView(imageView, parameters);
                        imageView.BringToFront();
                        break;
                    }
                case MediaItemType.Video:
                    {
                        // All videos render through the single exoVideoView taken from the pool.
                        // Because of that, visibility is switched on and off rather than views
                        // being created, and a video in the next host is only set up when its
                        // slide ends, so a video still playing keeps its file and size.
                        if (host == nextHost && transitionOut == null)
                            break;

                        // Get receives the single exoVideoView, so every video item reuses that
                        // one view.
                        currentVideoView = Pools.VideoViewPool.Get(exoVideoView);

                        currentVideoView.SetVideoPath(Players.Shared.DownloadService.GetVideoPath(mediaItem.MediaUri));
                        currentVideoView.SetOwner(this);
                        var videoView = currentVideoView.Control;
                        if (videoView.LayoutParameters is RelativeLayout.LayoutParams p)
                        {
                            p.AddRule(LayoutRules.CenterInParent);
                            videoView.LayoutParameters = p;
                        }

                        // Example: on a 1920x1080 display, a 640x480 video gets min(3, 2.25) =
                        // 2.25, which gives 1440x1080. Without a width and height, the view keeps
                        // its current size.
                        if (mediaItem.Width > 0 && mediaItem.Height > 0)
                        {
                            var scale = Math.Min(m.WidthPixels / (float)mediaItem.Width, m.HeightPixels / (float)mediaItem.Height);
                            videoView.LayoutParameters.Width = (int)(mediaItem.Width * scale);
                            videoView.LayoutParameters.Height = (int)(mediaItem.Height * scale);
                            Log.Debug($"Video scaling {scale}. Final resolution: {videoView.LayoutParameters.Width}x{videoView.LayoutParameters.Height}");
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs the outgoing and incoming animations together, and once they end, starts or hides
        /// the video and swaps the host roles. The item parameters shadow the fields and hold the
        /// items passed into SetItems.
        /// </summary>
        async Task AnimateSlideLeftTransition(double after, PlaylistCacheMediaItem currentItem, PlaylistCacheMediaItem nextItem)
        {
            Log.Verbose($"Slide left animation after {after} s");
            // Slide length in ms, applied after a wait of after seconds.
            int duration = 2000;

            // The current host slides one host-width left while fading out, and FillAfter keeps it
            // off-screen and transparent afterwards. (long)after converts before the multiply, so
            // a 5.7 s wait becomes 5000 ms.
            var currentOut = new TranslateAnimation(0, -w, 0, 0)
            {
                Interpolator = new AccelerateDecelerateInterpolator(),
                StartOffset = (long)after * 1000,
                Duration = duration,
                FillEnabled = true,
                FillAfter = true,
                FillBefore = true
            };

            // Stored in the field so the rest of the class can tell that a slide is in progress.
            transitionOut = new AnimationSet(false);
            transitionOut.AddAnimation(currentOut);

            var alphaCurrentOut = new AlphaAnimation(1, 0)
            {
                Interpolator = new AccelerateDecelerateInterpolator(),
                StartOffset = (long)after * 1000,
                Duration = duration,
                FillEnabled = true,
                FillAfter = true,
                FillBefore = true,
            };
            transitionOut.AddAnimation(alphaCurrentOut);

            // The next host enters from one width to the right while fading in, with the same
            // offset and length.
            var nextIn = new TranslateAnimation(w, 0, 0, 0)
            {
                Interpolator = new AccelerateDecelerateInterpolator(),
                StartOffset = (long)after * 1000,
                Duration = duration,
                FillEnabled = true,
                FillAfter = true,
                FillBefore = true
            };
            var transitionIn = new AnimationSet(false);
            transitionIn.AddAnimation(nextIn);

            var alphaNextIn = new AlphaAnimation(0, 1)
            {
                Interpolator = new AccelerateDecelerateInterpolator(),
                StartOffset = (long)after * 1000,
                Duration = duration,
                FillEnabled = true,
                FillAfter = true,
                FillBefore = true,
            };
            transitionIn.AddAnimation(alphaNextIn);

            // Both sets start together; only the outgoing one is awaited, since both share the
            // same offset and length.
            currentHost.StartAnimation(transitionOut);
            nextHost.StartAnimation(transitionIn);
            await transitionOut.StartAsync();

            if (transitionOut == null) // means the animation had been already interrupted
                return;
            // While transitionOut is still set, SetItem sets up a video that has slid in.
            if (nextItem.Type == MediaItemType.Video)
                SetItem(nextHost, nextItem);
            transitionOut = null;

            currentHost.Animation = null;
            nextHost.Animation = null;

            // The shared player is shown and started when a video slid in, or hidden when a video
            // slid out and something else came in.
            if (nextItem.Type == MediaItemType.Video)
            {
                try
                {
                    RunOnUiThread(() =>
                    {
                        exoVideoView.Visibility = ViewStates.Visible;
                        currentVideoView.Start();
                    });
                }
                catch (Exception ex)
                {
                    LogAndAlert(ex);
                    Log.Error(ex, "Next video start error");
                }
            }
            else if (currentItem.Type == MediaItemType.Video)
            {
                try
                {
                    RunOnUiThread(() =>
                    {
                        exoVideoView.Visibility = ViewStates.Invisible;
                    });
                }
                catch (Exception ex)
                {
                    LogAndAlert(ex);
                    Log.Error(ex, "Next video start error");
                }
            }

            // For an incoming non-video item, sb is run once for each child of the incoming host
            // that is not an ImageView.
            for (int i = 0; i < nextHost.ChildCount; i++)
            {
                var view = nextHost.GetChildAt(i);
                if (nextItem.Type != MediaItemType.Video && !(view is ImageView))
                {
                    sb?.RunAnimation();
                }
            }
            // The hosts swap roles; the new current host goes on top, then the info panel is
            // raised above it so it stays visible.
            var temphost = currentHost;
            currentHost = nextHost;
            nextHost = temphost;
            currentHost.BringToFront();
            infoLinearLayout.BringToFront();
        }

        /// <summary>
        /// Cancels any running slide, then reports the failed video together with this device's id
        /// and channel id through DataProvider.LogVideoError.
        /// </summary>
        public async void VideoCanceled(string videoName)
        {
            transitionOut?.Cancel();
            await DataProvider.LogVideoError(new LogVideoErrorCommand{VideoId = videoName, DeviceId = Settings.Default.DeviceId, ChannelId = Settings.Default.ChannelId });
        }

        /// <summary>
        /// Switches hosts with no animation: it starts the video or the storyboard for the incoming
        /// host's children, then swaps roles and puts the new current host on top. The after value
        /// is only logged.
        /// </summary>
        async Task AnimateNoneTransition(double after)
        {
            Log.Verbose($"Transition None animation after {after} s");

            for (int i = 0; i < nextHost.ChildCount; i++)
            {
                var view = nextHost.GetChildAt(i);
                if (view is VideoView)
                {
                    try
                    {
                        RunOnUiThread(() =>
                        {
                            currentVideoView.Start();
                        });
                    }
                    catch (Exception ex)
                    {
                        LogAndAlert(ex);
                        Log.Error(ex, "Next video start error");
                    }
                }
                else if (!(view is ImageView))
                {
                    sb?.RunAnimation();
                }
            }
            var temphost = currentHost;
            currentHost = nextHost;
            nextHost = temphost;
            currentHost.BringToFront();
        }

        /// <summary>
        /// Always logs the exception; its text is shown on screen, on top of other views, only in
        /// debug mode.
        /// </summary>
        public void LogAndAlert(Exception ex)
        {
            Log.Error(ex,"Exception has occured, Log activated");
            if (Settings.Default.IsDebugMode)
            {
                errorText.Text = string.Empty;
                errorText.Text = ex.ToString();
                errorText.BringToFront();
            }
        }

        /// <summary>
        /// Exactly the fifth tap exits; later taps have no effect.
        /// </summary>
        private void ExitClickedBtn_Click(object sender, EventArgs e)
        {
            exitBtnClickedCount++;
            if (exitBtnClickedCount == 5)
            {
                ExitPlayer();
            }
        }

        /// <summary>
        /// The fourth tap opens the info panel and sets the counter to -1. The next tap closes it
        /// and counts as tap 1 of the next four.
        /// </summary>
        private void InfoClickedBtn_Click(object sender, EventArgs e)
        {
            if (infoBtnClickedCount == -1)
            {
                infoLinearLayout.Visibility = ViewStates.Invisible;
                infoBtnClickedCount = 0;
            }
            infoBtnClickedCount++;
            if (infoBtnClickedCount == 4)
            {
                infoLinearLayout.Visibility = ViewStates.Visible;

                Context context = Android.App.Application.Context;
                // The version name is read from this app's own package info.
                appVersionTextView.Text = $"App version : " + context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
                currentChannelTextView.Text = $"Current channel id : {Settings.Default.ChannelId}";
                string changed = string.Empty;

                if (vm?.CurrentSchedule != null)
                {
                    // The change time appears only when the view model has a current schedule;
                    // otherwise the null-conditionals leave the playlist id and version blank.
                    changed = "changed on " + vm.CurrentSchedule.PlaylistCacheModifiedOn.ToString("dd.MM.yyy HH:mm:ss");
                }
                currentPlaylistTextView.Text = $"Current playlist id : {vm?.CurrentSchedule?.PlaylistCacheData?.Id}, version {vm?.CurrentSchedule?.PlaylistCacheVersion} {changed}";

                infoBtnClickedCount = -1;
                infoLinearLayout.BringToFront();

            }
        }


    }

    public static class ActivityExtensions
    {
        /// <summary>
        /// Adds the full-screen and keep-screen-on window flags and hides the system bars; both
        /// player activities call it right after SetContentView.
        /// </summary>
        internal static void SetFullscreen(this Android.App.Activity activity)
        {
            activity.Window.AddFlags(WindowManagerFlags.Fullscreen);
            activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            View decorView = activity.Window.DecorView;
            int newUiOptions = (int)decorView.SystemUiVisibility;
            // Adds the low-profile, fullscreen, hide-navigation and immersive system UI flags on
            // top of the existing ones.
            newUiOptions |= (int)SystemUiFlags.LowProfile;
            newUiOptions |= (int)SystemUiFlags.Fullscreen;
            newUiOptions |= (int)SystemUiFlags.HideNavigation;
            newUiOptions |= (int)SystemUiFlags.Immersive;
            decorView.SystemUiVisibility = (StatusBarVisibility)newUiOptions;
        }
    }
}
