/*
 * Screens of the player app, chained through Settings.Default and MvvmLight messages. MainActivity
 * restores a saved login, re-registers the device and opens the channel picker plus the screen the
 * stored ChannelId selects; without a saved login it opens the login screen. View models announce
 * results with messages, and the activity registered for each message either starts the next
 * screen or rebuilds its list. Each screen sets Alert.CurrentActivity in OnCreate, so alerts and
 * image loading use the most recently created screen. The two pickers and the login screen
 * unregister from the messenger when destroyed.
 */
using System;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Android.Views;
using System.ComponentModel;
using Android.Content;
using DesktopPlayer.Controls;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Players.Shared;
using Players.Shared.Api;
using Players.Shared.Messages;
using Players.Shared.ViewModels;
using Serilog;

using ActivityCompat = AndroidX.Core.App.ActivityCompat;

using ContextCompat = AndroidX.Core.Content.ContextCompat;
using AndroidPlayer.Helper;
using AndroidX.Core.Content;
using MediaManager.Player;
using Message = Android.OS.Message;

namespace AndroidPlayer.Activities
{
    /// <summary>
    /// Lists presentation names, keeps one highlighted row as the selection and hands the chosen
    /// presentation to the view model. The previewer opens only when a PresentationPickedMessage
    /// arrives.
    /// </summary>
    [Activity(Label = "PresentationPickActivity", Theme = "@style/MyTheme")]
    public class PresentationPickActivity : Activity
    {
        private ArrayAdapter<string> listAdapter;
        private ListView listview;
        private PresentationPickViewModel presentationPickViewModel;
        private ProgressBar progressBar;
        /// <summary>
        /// The row view last highlighted, kept so the next click can clear its colour. The selected
        /// item itself lives in the view model.
        /// </summary>
        private View selectedView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Alert.CurrentActivity = this;
            presentationPickViewModel = new PresentationPickViewModel();

            this.SetContentView(Resource.Layout.presentationpicker);

            listview = FindViewById<ListView>(Resource.Id.presentationListView);
            listview.ItemClick += OnListItemClick;
            // Built from the list as it is now; the LoadedPresentationListMessage handler below
            // rebuilds it once the view model reports a loaded list.
            listAdapter = new ArrayAdapter<string>(this,
                Resource.Layout.listitem,
                presentationPickViewModel.PresentationList);
            listview.Adapter = listAdapter;

            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            progressBar.Visibility = ViewStates.Invisible;

            var textView = FindViewById<TextView>(Resource.Id.description);
            textView.Typeface = PresentationBuilder.GetFontFamily("bellevue-stencil");

            Button btn = FindViewById<Button>(Resource.Id.selectPresentation);
            btn.Click += Btn_Click;

            Messenger.Default.Register<LoadedPresentationListMessage>(this, message =>
            {
                // Replaces the adapter with one over the current PresentationList and then
                // redraws, so the rows show the freshly loaded names.
                listAdapter = new ArrayAdapter<string>(this,
                    Resource.Layout.listitem,
                    presentationPickViewModel.PresentationList);
                listview.Adapter = listAdapter;
                listAdapter.NotifyDataSetChanged();
            });

            Messenger.Default.Register<PresentationPickedMessage>(this, message =>
            {
                StartActivity(typeof(PreviewerActivity));
            });
        }

        /// <summary>
        /// Highlights the clicked row in orange and clears the previous highlight. It then stores
        /// the item at the same position in Presentations, so Presentations must keep the same
        /// order as the PresentationList the adapter shows.
        /// </summary>
        private void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var position = e.Position;
            e.View.Selected = true;
            if (selectedView != null)
            {
                selectedView.SetBackgroundColor(Android.Graphics.Color.ParseColor("#00000000"));
            }

            selectedView = e.View;

            e.View.SetBackgroundColor(Android.Graphics.Color.Orange);
            presentationPickViewModel.SelectedPresentation = presentationPickViewModel.Presentations[position];
        }

        /// <summary>
        /// Looks up the presentation whose Name equals the view model's SelectedItem. With no match
        /// it warns and stops. Otherwise DoSelect runs, and the progress bar is hidden as soon as
        /// DoSelect returns.
        /// </summary>
        private void Btn_Click(object sender, EventArgs e)
        {
            progressBar.Visibility = ViewStates.Visible;

            var presentationData = presentationPickViewModel.Presentations
                .FirstOrDefault(x => x.Name == presentationPickViewModel.SelectedItem);

            if (presentationData == null)
            {
                Alert.ShowAlert(this, "Warning", "Please pick presentation");
                progressBar.Visibility = ViewStates.Invisible;
                return;
            }

            PresentationPickViewModel.DoSelect(presentationData);
            progressBar.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// A presentation picker that has ended no longer answers messages, so a later picker
        /// opens one previewer, not two.
        /// </summary>
        protected override void OnDestroy()
        {
            Messenger.Default.Unregister(this);
            base.OnDestroy();
        }

    }

    /// <summary>
    /// Full-screen previewer. Its view model is created with this activity and the stored
    /// PresentationId. SetData downloads a presentation's content and draws it into root as an
    /// animated storyboard. The back key is ignored, and five taps on the exit button close the
    /// screen.
    /// </summary>
    [Activity(Label = "PreviewerActivity", Theme = "@style/MyTheme")]
    public class PreviewerActivity : Activity, IDevPlayer
    {
        private RelativeLayout root;

        private PreviewPlayerViewModel vm;

        private TextView textView;
        private TextView infoTextView;
        /// <summary>
        /// The storyboard now on screen. SetData clears it and builds a new one for each
        /// presentation.
        /// </summary>
        StoryBoard sb = new StoryBoard();

        /// <summary>
        /// True while SetData runs, so a call that arrives meanwhile is dropped rather than queued.
        /// </summary>
        private bool isWorking = false;
        private bool isFinished = false;

        /// <summary>
        /// Exit taps so far. It is never reset, so only the fifth tap closes the screen.
        /// </summary>
        private int exitBtnClickedCount;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Alert.CurrentActivity = this;

            this.SetContentView(Resource.Layout.previewer);
            this.SetFullscreen();

            root = FindViewById<RelativeLayout>(Resource.Id.rootLayout);

            exitBtnClickedCount = 0;
            var exitButton = FindViewById<Button>(Resource.Id.exitBtn);
            exitButton.Click += ExitClickedBtn_Click;

            if (root != null)
            {
                root.SystemUiVisibility = StatusBarVisibility.Hidden;
                vm = new PreviewPlayerViewModel(this, Settings.Default.PresentationId);
                vm.Start();
            }

            textView = FindViewById<TextView>(Resource.Id.errorText);
            infoTextView = FindViewById<TextView>(Resource.Id.infoText);

            vm.PropertyChanged += Vm_PropertyChanged;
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
        /// Left empty so the back key does nothing; the exit button is the only way out of this
        /// screen.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        /// <summary>
        /// Stops the view model and ends the activity. Once isFinished is set, a further call
        /// returns at once.
        /// </summary>
        private void StopAndFinish()
        {
            if (isFinished)
            {
                return;
            }
            vm.Stop();

            this.Finish();
        }

        /// <summary>
        /// Only Info changes reach the screen; other view-model properties are ignored here.
        /// </summary>
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(vm.Info))
            {
                infoTextView.Text = vm.Info;
            }
        }

        /// <summary>
        /// async void, so callers can't await it. Every exception is caught below and shown in the
        /// error text instead.
        /// </summary>
        public async void SetData(PresentationData presentationData)
        {
            if (isWorking)
            {
                return;
            }

            isWorking = true;

            try
            {
                // The download happens before the old storyboard is cleared, so a failed download
                // leaves the previous presentation on screen.
                await Players.Shared.DownloadService.DownloadPresentationData(presentationData);

                sb?.Clear();
                sb = new StoryBoard();

                // GetRealMetrics gives the whole display size, including the area used by system
                // bars, which matches the full-screen layout.
                var metrics = new Android.Util.DisplayMetrics();
				WindowManager.DefaultDisplay.GetRealMetrics(metrics);

				PresentationBuilder.Add(sb, presentationData, metrics, root);
                sb.RunAnimation();
                

                infoTextView.Text = vm.Info;
                textView.Text = string.Empty;

                // Leaving here still runs finally, which clears isWorking for the next call.
                return;
            }
            catch (Exception e)
            {
                textView.Text = string.Empty;
                // Shows the full exception text, stack included, in place of any earlier error.
                textView.Text = e.ToString();
            }
            finally
            {
                isWorking = false;
            }
        }

        /// <summary>
        /// Shows the exception text on screen and also writes it to the Serilog log.
        /// </summary>
        public void Log(Exception ex)
        {
            textView.Text = string.Empty;
            textView.Text = ex.ToString();
            Serilog.Log.Error(ex, "Error in preview player");
        }

        private void ExitClickedBtn_Click(object sender, EventArgs e)
        {
            exitBtnClickedCount++;

            // Only the fifth tap stops the view model and finishes the activity. Later taps (count
            // 6, 7 and so on) match nothing.
            if (exitBtnClickedCount == 5)
            {
                StopAndFinish();
                isFinished = true;
            }
        }
    }


    /// <summary>
    /// Screen shown after login. It lists channels, edits the device name and hands the chosen
    /// channel to ChannelPickViewModel.DoSelect. It also offers cache, update, refresh and logout
    /// buttons.
    /// </summary>
    [Activity(Label = "ChannelPickActivity", Theme = "@style/MyTheme")]
    public class ChannelPickActivity : Activity
    {
        private ArrayAdapter<string> listAdapter;
        private ListView listView;
        private ChannelPickViewModel channelPickViewModel;
        private ProgressBar progressBar;
        private View selectedView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            LogHelper.Init();
            Log.Debug("Opening channel picker");

            Alert.CurrentActivity = this;
            channelPickViewModel = new ChannelPickViewModel();

            this.SetContentView(Resource.Layout.channelpicker);

            listView = FindViewById<ListView>(Resource.Id.channelListView);
            listView.ItemClick += OnListItemClick;
            // ToList makes a string copy of Channels, so later changes to Channels appear only
            // when the adapter is rebuilt, as the LoadedChannelListMessage handler does.
            listAdapter = new ArrayAdapter<string>(this,
                Resource.Layout.listitem,
                channelPickViewModel.Channels.Select(x=>x.ToString()).ToList());
            listView.Adapter = listAdapter;

            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            progressBar.Visibility = ViewStates.Invisible;

            var textView = FindViewById<TextView>(Resource.Id.description);
            textView.Typeface = PresentationBuilder.GetFontFamily("bellevue-stencil");

            Button btn = FindViewById<Button>(Resource.Id.playChannelBtn);
            btn.Click += playChannelBtn_Click;

            EditText deviceNameText = FindViewById<EditText>(Resource.Id.device_name_function);
            // The stored name is set before TextChanged is attached, so filling in the field
            // doesn't send an update.
            deviceNameText.Text = Settings.Default.DeviceName;
            // Every change, even a single keystroke, calls UpdateName with the whole current text.
            deviceNameText.TextChanged += deviceNameText_Changed;

            Messenger.Default.Register<LoadedChannelListMessage>(this, message =>
            {
                listAdapter = new ArrayAdapter<string>(this,
                    Resource.Layout.listitem,
                    channelPickViewModel.Channels.Select(x => x.ToString()).ToList());
                listView.Adapter = listAdapter;
                listAdapter.NotifyDataSetChanged();
            });

            Button cacheBtn = FindViewById<Button>(Resource.Id.cacheBtn);
            if (cacheBtn != null)
            {
                cacheBtn.Click += CacheBtn_Click;
            }

            

            var updateBtn = FindViewById<Button>(Resource.Id.updateBtn);
            updateBtn.Click += (b, c) =>
            {
                UpdateSelf.TryUpdate(this);
            };


            Button logoutBtn = FindViewById<Button>(Resource.Id.action_logout);
            // Clears login state and the stored ids, where 0 means none, and stops the event loop.
            // It then opens login with NewTask and ClearTop and finishes this screen, so back
            // can't return here.
            logoutBtn.Click += (b, c) =>
            {
                Settings.Default.IsLoggedIn = false;
                Settings.Default.ChannelId = 0;
                Settings.Default.DeviceId = 0;
                Settings.Default.PresentationId = 0;
                Settings.Default.LastCommandId = 0;
                Settings.Default.Save();

                EventLoop.Stop();

                var loginActivityIntent = new Intent(this, typeof(LoginActivity));
                loginActivityIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
                StartActivity(loginActivityIntent);
                this.Finish();
            };

            var refreshBtn = FindViewById<Button>(Resource.Id.refreshBtn);
            refreshBtn.Click += (b, c) =>
            {
                channelPickViewModel.Refresh();
            };

            var versionText = FindViewById<TextView>(Resource.Id.versionText);
            if (versionText != null)
            {
                versionText.Text = "v" + Device.Version;
            }

            // Setting the text also raises TextChanged, so UpdateName starts with the new name
            // before RegisterDevice is awaited.
            Messenger.Default.Register<DeviceRenamedMessage> (this, async m =>
            {
                FindViewById<EditText>(Resource.Id.device_name_function).Text = m.DeviceName;
                await Device.RegisterDevice(m.DeviceName);
            });

        }

        /// <summary>
        /// A channel picker that has ended, as at logout, no longer answers messages.
        /// </summary>
        protected override void OnDestroy()
        {
            Messenger.Default.Unregister(this);
            base.OnDestroy();
        }

        /// <summary>
        /// async void, so each change starts its own UpdateName without waiting for earlier ones,
        /// and their completion order is not fixed.
        /// </summary>
        private async void deviceNameText_Changed(object sender, Android.Text.TextChangedEventArgs e)
        {
            await channelPickViewModel.UpdateName(e.Text.ToString());
        }


        /// <summary>
        /// Same highlight handling as the presentation picker. The position indexes Channels
        /// directly, which matches the adapter built from Channels in the same order.
        /// </summary>
        private void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var position = e.Position;
            e.View.Selected = true;
            if (selectedView != null)
            {
                selectedView.SetBackgroundColor(Android.Graphics.Color.ParseColor("#00000000"));
            }

            selectedView = e.View;

            e.View.SetBackgroundColor(Android.Graphics.Color.Orange);
            channelPickViewModel.SelectedChannel = channelPickViewModel.Channels[position];
        }

        /// <summary>
        /// Needs a non-blank device name and a selected channel, otherwise it warns and stops. No
        /// screen is started here directly.
        /// </summary>
        private async void playChannelBtn_Click(object sender, EventArgs e)
        {
            progressBar.Visibility = ViewStates.Visible;

            var deviceNameText = FindViewById<EditText>(Resource.Id.device_name_function);
            var deviceName = deviceNameText.Text;

            var isInvalidDeviceName = String.IsNullOrWhiteSpace(deviceName);
            if (isInvalidDeviceName || channelPickViewModel.SelectedChannel == null)
            {
                Alert.ShowAlert(this, "Warning", "Please enter device name and pick channel");
                progressBar.Visibility = ViewStates.Invisible;
                return;
            }

            Log.Information("Selected channel {Channel}", channelPickViewModel.SelectedChannel);
            await ChannelPickViewModel.DoSelect(deviceName, channelPickViewModel.SelectedChannel);
            progressBar.Visibility = ViewStates.Invisible;
        }

        private void CacheBtn_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(CacheActivity));
        }

        /// <summary>
        /// Request code 1 is the one UpdateSelf.TryUpdate uses. For that code the update then goes
        /// ahead whatever grantResults holds. Other codes go to Xamarin.Essentials and then the
        /// base class.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == 1)
            {
                UpdateApk.Update(this);
                return;
            }

            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }


    /// <summary>
    /// Takes credentials, or uses the demo account, and calls LoginViewModel.DoLogin. The channel
    /// picker opens only when a LoggedInMessage arrives.
    /// </summary>
    [Activity(Label = "LoginActivity", Theme = "@style/MyTheme")]
    public class LoginActivity : Activity
    {
        private ProgressBar progressBar;
        private LoginViewModel loginViewModel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            LogHelper.Init();

            Log.Debug("Login launched");

            Alert.CurrentActivity = this;
            loginViewModel = new LoginViewModel();

            // On a first run the stored device name is empty, so Device.DefaultName is saved; the
            // channel picker later shows it in its name field.
            if(String.IsNullOrEmpty(Settings.Default.DeviceName))
            {
                Settings.Default.DeviceName = Device.DefaultName;
                Settings.Default.Save();
            }

            this.SetContentView(Resource.Layout.login);

            Button logBtn = FindViewById<Button>(Resource.Id.loginBtn);
            Button demoBtn = FindViewById<Button>(Resource.Id.demoBtn);
            var versionText = FindViewById<TextView>(Resource.Id.versionText);
            versionText.Text = $"Version: {Device.Version}";


            var textView = FindViewById<TextView>(Resource.Id.welcomeText);
            textView.Typeface = PresentationBuilder.GetFontFamily("bellevue-stencil");

            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            progressBar.Visibility = ViewStates.Invisible;
            logBtn.Click += Btn_Click;
            demoBtn.Click += DemoBtn_Click;

            var updateBtn = FindViewById<Button>(Resource.Id.updateBtn);
            updateBtn.Click += (b, c) =>
            {
                UpdateSelf.TryUpdate(this);
            };


            // On login, logging is set up again, the channel picker opens and the event loop
            // starts. This screen is not finished and stays beneath the picker.
            Messenger.Default.Register<LoggedInMessage>(this, message =>
            {
                LogHelper.Init();
                StartActivity(typeof(ChannelPickActivity));
                EventLoop.Start();
            });
        }

        /// <summary>
        /// A login screen that has ended no longer answers a later login.
        /// </summary>
        protected override void OnDestroy()
        {
            Messenger.Default.Unregister(this);
            base.OnDestroy();
        }

        private async void Btn_Click(object sender, EventArgs e)
        {
            progressBar.Visibility = ViewStates.Visible;

            var userNameText = FindViewById<EditText>(Resource.Id.username).Text;
            var passwordText = FindViewById<EditText>(Resource.Id.password).Text;

            var isInvalidUserName = String.IsNullOrWhiteSpace(userNameText);
            var isInvalidPassword = String.IsNullOrWhiteSpace(passwordText);

            // A blank or whitespace-only username or password stops with a warning. The progress
            // bar is hidden on both paths.
            if (isInvalidUserName || isInvalidPassword)
            {
                Alert.ShowAlert(this, "Warning", "Please enter username and password");
                progressBar.Visibility = ViewStates.Invisible;
                return;
            }

            await LoginViewModel.DoLogin(userNameText, passwordText);
            progressBar.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Logs in with DataProvider's demo credentials, with no field validation.
        /// </summary>
        private async void DemoBtn_Click(object sender, EventArgs e)
        {
            progressBar.Visibility = ViewStates.Visible;

            await LoginViewModel.DoLogin(DataProvider.DemoUsername, DataProvider.DemoPassword);
            progressBar.Visibility = ViewStates.Invisible;
        }
    }

    /// <summary>
    /// Launcher screen. It sets up platform services, routes to a screen from the saved settings
    /// and finishes itself on every path.
    /// </summary>
    [Activity(Label = "Zenratix DS Player", MainLauncher = true, Icon = "@drawable/icon", Theme = "@style/MyTheme")]
    public class MainActivity : Activity
    {
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Xamarin.Essentials needs this before any of its APIs are used.
            Xamarin.Essentials.Platform.Init(this, bundle);

            Microsoft.AppCenter.AppCenter.Start("<APPCENTER_APP_SECRET>", typeof(Analytics), typeof(Crashes));
            Analytics.TrackEvent("App launched ");

            Messenger.Default.Register<ChannelPickedMessage>(this, message =>
            {
                // The Presentation special id opens the presentation picker and Development opens
                // the dev player. Any other id opens the channel player.
                switch (Settings.Default.ChannelId)
                {
                    case (int)ChannelPickViewModel.SpecialChannel.Presentation:
                        StartActivity(typeof(PresentationPickActivity));
                        break;
                    case (int)ChannelPickViewModel.SpecialChannel.Development:
                        StartActivity(typeof(DevPlayerActivity));
                        break;
                    default:
                        StartActivity(typeof(PlayerActivity));
                        break;
                }
            });

            Alert.CurrentActivity = this;

            App.Activity = this;
            LogHelper.Init();
            MediaManager.MediaManagerExtensions.Init(MediaManager.CrossMediaManager.Current,this);

            // The "crash" and "exception" intent extras mark a restart after a crash. The
            // exception text is logged and a short toast is shown.
            if (Intent.GetBooleanExtra("crash", false))
            {
                Log.Warning("Application restarted after crash");

                var exceptionText = Intent.GetStringExtra("exception") ?? string.Empty;
                Log.Error("Recovering after crash: {Exception}", exceptionText);

                Toast.MakeText(this, "App restarted after crash", ToastLength.Short).Show();
            }

            try
            {
                if (Settings.Default.IsLoggedIn)
                {
                    // Restores the session from the saved token before any server call.
                    DataProvider.SetToken(Settings.Default.Token);

                    // Only a device that already has an id is registered again. A failure here
                    // lands in the catch, which logs the user out.
                    if (Settings.Default.DeviceId > 0)
                    {
                        await Device.RegisterDevice();
                    }

                    // The channel picker starts first so it sits under whatever screen is started
                    // below.
                    StartActivity(typeof(ChannelPickActivity));

                    if (Settings.Default.DeviceId <= 0)
                    {
	                    Log.Warning("Logged in, but no device id!");
                        return;
                    }

                    // For example, a ChannelId equal to SpecialChannel.Presentation opens the
                    // presentation picker when PresentationId is 0 and goes straight to the
                    // previewer when it is 12. ChannelId 0 means no channel, so only the channel
                    // picker shows.
                    switch (Settings.Default.ChannelId)
                    {
                        case 0:
                            break;
                        case (int) ChannelPickViewModel.SpecialChannel.Presentation:
	                        Log.Information("Starting previewer {Presentation}", Settings.Default.PresentationId);
	                        StartActivity(Settings.Default.PresentationId > 0 ? typeof(PreviewerActivity) : typeof(PresentationPickActivity));
                            break;
                        case (int) ChannelPickViewModel.SpecialChannel.Development:
	                        Log.Information("Starting dev player");
	                        StartActivity(typeof(DevPlayerActivity));
                            break;
                        default:
	                        Log.Information("Starting player with channel {Channel}", Settings.Default.ChannelId);
	                        StartActivity(typeof(PlayerActivity));
                            break;
                    }

                    // Returning still runs finally, so every path, the login path included,
                    // finishes this activity and starts the event loop.
                    return;
                }

                StartActivity(typeof(LoginActivity));
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to register device");
                // Any failure above clears the login flag and token and falls back to the login
                // screen.
                Settings.Default.IsLoggedIn = false;
                Settings.Default.Token = null;
                Settings.Default.Save();
                StartActivity(typeof(LoginActivity));
            }
            finally
            {
                Finish();
                EventLoop.Start();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
