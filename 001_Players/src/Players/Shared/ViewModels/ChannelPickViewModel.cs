/*
 * Backs the channel selection screen. It lists the server's channels plus offline ones found as
 * channel.<id>.txt files in the Personal folder. On Select it saves the channel and a lasting UID,
 * registers the device, assigns it to a positive channel id, and broadcasts ChannelPickedMessage,
 * which EventLoop handles. IsWorking keeps loading and selecting from overlapping.
 */
using Players.Shared.Api;
using Players.Shared.Messages;
using Players.Shared.LogExtensions;
using Players.Shared.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Players.Shared.ViewModels
{
   internal class ChannelPickViewModel : ViewModelBase
    {
        /// <summary>
        /// Ids the server gives the two special channels.
        /// </summary>
        public enum SpecialChannel
        {
            /// <summary>
            /// DoSelect assigns only ids above zero, so picking one of these skips the channel
            /// assignment.
            /// </summary>
            Presentation = -1,
            Development = -2,
        }

        public RelayCommand SelectCommand { get; }
        public string DeviceName
        {
            get => Get<string>();
            set
            {
                Set(value);
                // Re-evaluates SelectCommand so the button follows the name and channel fields.
                SelectCommand.RaiseCanExecuteChanged();
            }
        }

        public ChannelData SelectedChannel
        {
            get => Get<ChannelData>();
            set
            {
                Set(value);
                SelectCommand.RaiseCanExecuteChanged();
            }
        }
        
        public bool IsWorking
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public ObservableCollection<ChannelData> Channels { get; set; } = new ObservableCollection<ChannelData>();

        public ChannelPickViewModel()
        {
            // SelectCommand must exist before DeviceName is set below, because the DeviceName
            // setter calls RaiseCanExecuteChanged on it.
            SelectCommand = new RelayCommand(() => { Select(DeviceName); }, () => !string.IsNullOrWhiteSpace(DeviceName) && SelectedChannel != null);

            // Falls back to the machine name when no name was saved.
            DeviceName = !string.IsNullOrEmpty(Settings.Default.DeviceName) ? Settings.Default.DeviceName : Environment.MachineName;

            // Not awaited, and it sets IsWorking, so a Select during this first load is ignored.
            LoadChannelList();
        }

        private async void Select (string deviceName)
        {
            // Ignores repeat clicks while a select or a load is running.
            if (IsWorking || SelectedChannel == null) return;

            try
            {
                IsWorking = true;

                await DoSelect(deviceName, SelectedChannel);
            }
            finally
            {
                IsWorking = false;
            }
        }

        /// <summary>
        /// The UID, new or reused, and the channel are saved before registering, so a later retry
        /// reuses the same UID. Any exception is logged and alerted, and no ChannelPickedMessage is
        /// sent.
        /// </summary>
        public static async Task DoSelect(string deviceName, ChannelData channel)
        {
            try
            {
                var uid = string.IsNullOrWhiteSpace(Settings.Default.UID) ? Guid.NewGuid().ToString() : Settings.Default.UID;

                Settings.Default.ChannelId = channel.Id;
                Settings.Default.UID = uid;
                Settings.Default.Save();

                var register = await Device.RegisterDevice(deviceName, uid);

                // The name is saved even when RegisterDevice returned null.
                Settings.Default.DeviceName = deviceName;
                Settings.Default.Save();

                if (channel.Id > 0 && register != null)
                {
                    Settings.Default.DeviceId = register.Id;
                    Settings.Default.Save();

                    var id = await  DataProvider.AssignScreenToChannelAsync(channel.Id, uid);
                    // If register.Id is 12 and the assignment returns 12, this passes, but a
                    // return of 0 alerts and stops. If both are 0, this passes and the next check
                    // alerts instead.
                    if (register.Id != id)
                    {
                        Alert.AlertError("Error assigning device");
                        return;
                    }
                    else if (register.Id == 0)
                    {        
                        Alert.AlertError("Device is not registered, please try again");
                        return;
                    }
                }

                // Also reached for ids of zero or below, and when registration returned null, so
                // EventLoop fetches with whatever DeviceId is saved.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DesktopPlayer.Controls.ChannelPickedMessage());
               
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error registering device");
                Alert.AlertError("Error registering device");
            }
        }

        /// <summary>
        /// An empty name returns null with nothing changed. The name is saved before the server
        /// call, so it stays even if registration fails. A freshly generated UID here is not
        /// written to Settings.
        /// </summary>
        public async Task<RegisterDeviceResponse> UpdateName (string newName)
        {
            if (string.IsNullOrEmpty(newName)) return null;
            var uid = string.IsNullOrWhiteSpace(Settings.Default.UID) ? Guid.NewGuid().ToString() : Settings.Default.UID;
            Settings.Default.DeviceName = newName;
            Settings.Default.Save();

            var register = await Device.RegisterDevice(newName, uid);
            return register;            
        }

        internal void Refresh()
        {
            LoadChannelList();
        }

        /// <summary>
        /// A lazy iterator: the folder is scanned only when AddRange enumerates it. For example, a
        /// file named channel.42.txt yields Id 42 and the name "OFFLINE CHANNEL 42".
        /// </summary>
        private IEnumerable<ChannelData> GetOfflineSchedules()
        {
            var lantetecFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            var files = Directory.GetFiles(lantetecFolder);
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);

                var match = _channelParser.Match(fileName);
                if (match.Success)
                {
                    var channelId = int.Parse(match.Groups[1].Value);
                    yield return new ChannelData { Id = channelId, Name = $"OFFLINE CHANNEL {channelId}" };
                }
            }
        }

        /// <summary>
        /// The escaped dots match literal dots, and group 1 captures the digits.
        /// </summary>
        static Regex _channelParser = new Regex(@"channel\.(\d*)\.txt");

        private async void LoadChannelList()
        {
            // A call while busy is dropped, not queued, so Refresh during a load or select does
            // nothing.
            if (IsWorking) return;
            IsWorking = true;

            try
            {
                Channels.Clear();
                // A null server result becomes an empty list, so offline channels are still shown.
                var channels = await DataProvider.GetChannelsForDeviceAsync() ?? new List<ChannelData>();
                channels.AddRange(GetOfflineSchedules());
                Serilog.Log.Debug($"Got {channels.Count} channels");

                foreach (var item in channels)
                {
                    Channels.Add(item);
                }

                // Sent only after a successful load, never after an error.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DesktopPlayer.Controls.LoadedChannelListMessage());
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Error loading channels");            
                Alert.AlertError("Error loading channels");
            }

            finally
            {
                IsWorking = false;
            }
        }
    }
}
