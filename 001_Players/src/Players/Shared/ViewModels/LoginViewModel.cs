/*
 * Backs the login screen. LoginCommand uses the typed credentials and DemoLoginCommand uses
 * DataProvider's demo ones, both through DoLogin. DoLogin stores the credentials, gets a token,
 * registers the device without a name or UID, marks the device logged in, saves Settings and sends
 * LoggedInMessage. IsWorking blocks a second login while one runs, and failures are shown through
 * Alert.
 */
using Players.Shared.Api;
using Players.Shared.Messages;
using Players.Shared.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Players.Shared.ViewModels
{
    internal class LoginViewModel : ViewModelBase
    {
        public RelayCommand LoginCommand { get; }
        public RelayCommand DemoLoginCommand { get; }
        public string Username
        {
            get => Get<string>();
            set
            {
                Set(value);
                // Re-evaluates LoginCommand so it is enabled only when both fields are non-blank.
                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        public string Password
        {
            get => Get<string>();
            set
            {
                Set(value);
                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsWorking
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public LoginViewModel()
        {
            LoginCommand = new RelayCommand(() => { Login(Username, Password); }, () => !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password));
            // Has no CanExecute check, so it is always enabled.
            DemoLoginCommand = new RelayCommand(() => { Login(DataProvider.DemoUsername, DataProvider.DemoPassword);});
        }

        private async void Login(string username, string password)
        {
            // Drops repeat clicks while a login is running.
            if (IsWorking) return;
            IsWorking = true;

            try
            {
                await DoLogin(username, password);

            }
            finally
            {
                IsWorking = false;
            }
        }

        public static async Task DoLogin (string username, string password)
        {
            try
            {
                // Set before the request, so they stay in Settings even after a failed login. Only
                // the Save after a successful login writes them out here.
                Settings.Default.Username = username;
                Settings.Default.Password = password;

                var token = await DataProvider.LoginAsync(username, password);
                // A null token shows an alert and leaves IsLoggedIn and the token unchanged.
                if (token == null)
                {
                    Alert.AlertError("Unable to login!");
                    return;
                }

                // A failed registration leaves no device id; picking a channel registers again.
                var register = await Device.RegisterDevice(null, null);
                Settings.Default.DeviceId = register?.Id ?? 0;

                // Once this is true, the server log sink starts uploading events.
                Settings.Default.IsLoggedIn = true;
                Settings.Default.Token = token.access_token;
                Settings.Default.Save();

                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DesktopPlayer.Controls.LoggedInMessage()
                {
                    Token = token.access_token
                });
            }
            catch (HttpRequestException ex)
            {
                // Sorts HttpRequestException by its text. Exactly "Connection refused" means the
                // server can't be reached, and any message containing "400" means bad credentials.
                // These cases are alerted but not logged through Serilog.
                if (ex.Message == "Connection refused")
                {
                    Alert.AlertError("ZenraTix unavailable (check internet connection)");
                    return;
                }
                else if (ex.Message?.Contains("400") ?? false)
                {
                    Alert.AlertError("Invalid credentials. Please check your username and password.");
                    return;
                }
                else
                {
                    Alert.AlertError("Unknown error: " + ex.Message);
                }



            }
            catch (Exception e)
            {
                // Any other failure is logged, and the full exception text is shown to the user.
                Serilog.Log.Error(e, "Cannot login");
                Alert.AlertError($"Unknown error - contact support with the following error: {e}");
            }
        }


    }
}
