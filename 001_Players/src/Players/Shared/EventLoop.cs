/*
 * Polls the server on a timer for this device's info, runs the commands it returns, and asks the
 * playlist player to rebuild its schedule when the set of playlist versions changes. Start creates
 * the singleton, whose constructor listens for channel-picked messages, and then restarts the
 * timer. Timer ticks and channel picks both call GetDeviceInfo. That method shares static state
 * with them, and the _isFetching flag lets only one fetch run at a time.
 */
using MediaManager;
using Players.Shared.Api.Models;
using Players.Shared;
using Players.Shared.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace Players.Shared
{
    using GalaSoft.MvvmLight.Messaging;
    using System.Collections.Generic;

    public class EventLoop
    {
       /// <summary>
       /// Copy of the channel setting, compared on each fetch to detect a channel switch.
       /// </summary>
       private static int _channelId;
        /// <summary>
        /// Null means nothing is known yet, so the next non-empty version list counts as a change.
        /// </summary>
        private static List<GetChannelPlaylistVersionResponse> _lastVersions;
        private static bool _isFetching;
        private static readonly object _lock = new object();
        private static Timer _timer;
        private static DateTime _lastUpdate;

        private static EventLoop _instance;
        public static EventLoop Instance => _instance ?? (_instance = new EventLoop());

        public EventLoop()
        {
            // Registration ties this instance to ChannelPickedMessage. Start touches Instance so
            // this happens before the first tick.
            Messenger.Default.Register<DesktopPlayer.Controls.ChannelPickedMessage>(this, HandleChannelPicked);
        }

        private async void HandleChannelPicked(DesktopPlayer.Controls.ChannelPickedMessage m)
        {
            // _channelId is set here before the fetch, so GetDeviceInfo sees no channel switch and
            // keeps _lastVersions. A schedule update then depends on the versions differing.
            _channelId = Settings.Default.ChannelId;
            await GetDeviceInfo();
        }


        public static System.Uri BaseAddress = new System.Uri ("https://app.signage-hub.example/hub/digitalsignage");
        

        /// <summary>
        /// Calling Start again replaces the timer, because StartTimer calls Stop first.
        /// </summary>
        public static void Start()
        {
            _ = Instance;
            StartTimer();
       
        }

        public static void Stop()
        {
            
            if (_timer != null)
            {
                // Unhooking the handler keeps an old timer from firing GetDeviceInfo after a new
                // one is created.
                _timer.Elapsed -= _timer_Elapsed;
                _timer.Stop();
            }

        }

        private static void StartTimer()
        {
            Stop();

            // The interval is in milliseconds. System.Timers.Timer raises Elapsed on a thread-pool
            // thread and repeats by default.
            _timer = new Timer(Settings.Default.EventLoopFrequency);
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
            _channelId = Settings.Default.ChannelId;
        }

        private static async void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            await GetDeviceInfo();
        }

        private static async Task GetDeviceInfo()
        {
            // A DeviceId of 0 means the device is not registered, so nothing is fetched.
            if (Settings.Default.DeviceId == 0) return;
            // The lock makes the check-and-set atomic between the timer thread and the message
            // handler, so an overlapping call returns at once instead of fetching twice.
            lock (_lock)
            {
                if (_isFetching) return;
                _isFetching = true;
            }

            if (_channelId != Settings.Default.ChannelId)
            {
                _channelId = Settings.Default.ChannelId;
                // After a channel switch, the new channel's versions always count as a change.
                _lastVersions = null;
            }

            try
            {

                var deviceInfo = await Api.DataProvider.GetDeviceInfo(Settings.Default.DeviceId, _channelId);
                if (deviceInfo != null)
                {
                    // Commands are handled before the schedule check, and a failure in them skips
                    // the check for this round.
                    await Commands.HandleCommands(deviceInfo.Commands);

                    CheckAndUpdateSchedule(deviceInfo.PlaylistVersions);

                    _lastUpdate = DateTime.UtcNow;
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error in event loop");
            }

            finally
            {
                // Cleared even after an error so the next tick can fetch again.
                _isFetching = false;
            }
        }

        /// <summary>
        /// Compares the lists by CacheId. If last is [A v1, B v2], then [A v1, B v3] is a change,
        /// as are [A v1] (B removed) and [A v1, B v2, C v1] (C added), while the same pairs are
        /// not. A null or empty list returns early and keeps the old versions.
        /// </summary>
        private static void CheckAndUpdateSchedule(List<GetChannelPlaylistVersionResponse> playlistVersions)
        {
            if (playlistVersions == null || !playlistVersions.Any()) return;

            bool hasChanges = _lastVersions == null;

            if (!hasChanges)
            {
                foreach (var playlistVersion in playlistVersions)
                {
                    var lastVersion = _lastVersions.FirstOrDefault(x => x.CacheId == playlistVersion.CacheId);
                    if (lastVersion == null || lastVersion.PlaylistVersion != playlistVersion.PlaylistVersion)
                    {
                        hasChanges = true;
                        break;
                    }
                }

                foreach (var oldPlaylistVersion in _lastVersions)
                {
                    if (!playlistVersions.Any(x => x.CacheId == oldPlaylistVersion.CacheId))
                    {
                        hasChanges = true;
                        break;
                    }
                }
            }

            if (hasChanges)
            {
                // The list is stored by reference as the new baseline. A null PlaylistPlayer still
                // gets the baseline, but no schedule update.
                _lastVersions = playlistVersions;
                ViewModelLocator.PlaylistPlayer?.UpdateSchedule();
            }

        }

    }
}
