/*
 * Drives playback of a channel's schedules on a device. On Start it loads the cached schedule file
 * or fetches one, downloads its media, and then a timer regularly picks the next schedule in
 * rotation. The playable items of the picked schedule fill a linked-list queue. Play hands the
 * head and the item after it to the player, and each ItemCompleted event drops the head and plays
 * again. The parsed schedules, the last JSON text and the cache file are kept in step, so a
 * refetch resets playback only when the JSON differs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Players.Shared.Api;
using Serilog;
using Environment = System.Environment;
using Timer = System.Timers.Timer;

namespace Players.Shared.ViewModels
{
    public class PlaylistPlayerViewModel : ViewModelBase, IProgress<long>, IDownloadInfo<string>
    {
        /// <summary>
        /// The active schedule set. It is null until loaded or fetched; once it is set,
        /// FetchSchedule without force skips the download.
        /// </summary>
        private SchedulesForChannel _scheduleForChannel;
        /// <summary>
        /// The JSON last read from or written to the cache file, compared with each new
        /// serialization to skip unchanged fetches.
        /// </summary>
        private string lastjsonData;
        
        private readonly IPlaylistPlayer playlistPlayer;
        private readonly int deviceId;
        private readonly int channelId;
        /// <summary>
        /// Stops timer ticks from overlapping while one check is running.
        /// </summary>
        private bool isCheckingPlaylist;
        /// <summary>
        /// True while FetchSchedule runs, so a second call returns at once.
        /// </summary>
        private bool isFetching;

        private Timer? _playlistTimer;
        public ScheduleForChannel? CurrentSchedule { get; private set; }
        /// <summary>
        /// The play queue. Its head is the current item, items are dropped as they complete, and
        /// TryPlayNextScheduledPlaylist appends the items of the next schedule.
        /// </summary>
        public LinkedList<PlaylistCacheMediaItem> Items { get; private set; }

        public bool IsDownloading
        {
            get => Get(false);
            private set => Helpers.RunOnUIThread(() =>
            {
                Set(value);
            });
        }

        public long DownloadProgress
        {
            get => Get(0);
            private set => Helpers.RunOnUIThread(() => Set(value));
        }
        
        public DownloadProgressInfo FileDownloadProgress
        {
            get => Get(new DownloadProgressInfo());
            private set => Helpers.RunOnUIThread(() => Set(value));
        }

        public string DownloadInfo
        {
            get => Get(default(string));
            private set => Helpers.RunOnUIThread(() => Set(value));
        }

        public bool IsPlaying { get; set; }

        /// <summary>
        /// Subscribes to ItemCompleted at once; Stop unsubscribes it, so a stopped view model no
        /// longer advances the queue.
        /// </summary>
        public PlaylistPlayerViewModel(IPlaylistPlayer playlistPlayer, int deviceId, int channelId)
        {
            this.deviceId = deviceId;
            this.channelId = channelId;
            this.playlistPlayer = playlistPlayer;
            this.playlistPlayer.ItemCompleted += PlaylistPlayer_ItemCompleted;
            Items = new LinkedList<PlaylistCacheMediaItem>();
        }

        /// <summary>
        /// Drops the finished head and plays what remains; with an empty queue nothing happens
        /// until the timer refills it.
        /// </summary>
        private void PlaylistPlayer_ItemCompleted(object sender, EventArgs e)
        {
            if (Items.Count > 0)
            {
                Items.RemoveFirst();
                Play();
            }
        }

        /// <summary>
        /// Schedule data is loaded before the timer exists, so the first tick already finds it; the
        /// interval comes from Settings.Default.PlaylistFrequency.
        /// </summary>
        internal async Task Start()
        {
            await LoadScheduleData();
            _playlistTimer = new Timer(Settings.Default.PlaylistFrequency);
            _playlistTimer.Elapsed += PlaylistTimerOnTick;
            _playlistTimer.Start();
            IsPlaying = true;
        }

        /// <summary>
        /// One cache file per channel in the personal folder; for example, channel 7 gives
        /// channel.7.txt.
        /// </summary>
        private string ChannelFileName(int channelId)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            
            var filename = Path.Combine(folder, $"channel.{channelId}.txt");
            return filename;
        }


        /// <summary>
        /// A cache file takes precedence, and its media is downloaded again before playback. An
        /// error is logged, so Start still runs the timer and a fetched schedule can replace a bad
        /// cache.
        /// </summary>
        private async Task LoadScheduleData()
        {
            try
            {
                IsDownloading = true;
                var downloadsFileName = ChannelFileName(channelId);
                if (File.Exists(downloadsFileName))
                {
                    lastjsonData = File.ReadAllText(downloadsFileName);
                    _scheduleForChannel = JsonConvert.DeserializeObject<SchedulesForChannel>(lastjsonData);

                    await DownloadService.DownloadScheduleData(_scheduleForChannel, this, this, new Progress<DownloadProgressInfo>(p => FileDownloadProgress = p));
                    // Applied only after the downloads finish, so CanPlay finds the media files on
                    // disk.
                    SetSchedules(_scheduleForChannel);
                }
                else
                {
                    // Cleared first, because FetchSchedule returns at once while IsDownloading is
                    // true.
                    IsDownloading = false;
                    await FetchSchedule();
                }
            }
            catch (Exception ex)
            {
                playlistPlayer.LogAndAlert(ex);
                Log.Error(ex, "Error loading downloaded schedule");
            }
            finally
            {
                IsDownloading = false;
            }
        }

        /// <summary>
        /// Downloads and stores schedules only when none are loaded or force is set. It returns at
        /// once while a load or another fetch is running, or when the channel id is below 1.
        /// </summary>
        private async Task FetchSchedule(bool force = false)
        {
            if(IsDownloading || isFetching || channelId < 1) return;

            try
            {
                isFetching = true;
                SchedulesForChannel schedule;
                if (_scheduleForChannel == null || force)
                {
                    IsDownloading = true;
                    // DownloadSchedule also downloads the media of the schedules before it
                    // returns.
                    schedule = await DownloadSchedule();
                }
                else
                {
                    return;
                }

                // A failed download returns a SchedulesForChannel with null Items, so it stops at
                // the next check, and the loaded schedule and the cache file stay as they were.
                if (schedule == null)
                {
                    Log.Warning("Schedule for channel {Channel} is null", channelId);
                    return;
                }

                if (schedule.Items is null)
                {
                    Log.Warning("Schedule for channel {Channel} is missing", channelId);
                    return;
                }

                if (!schedule.Items.Any())
                {
                    Log.Warning("Schedule for channel {Channel} is empty", channelId);
                    return;
                }

                _scheduleForChannel = schedule;
                // Serialized without indentation, so the same text is both written to the file and
                // compared on later fetches.
                var json = JsonConvert.SerializeObject(_scheduleForChannel, Formatting.None);

                var filename = ChannelFileName(channelId);
                
                // Equal JSON means nothing changed, so the file is left alone and playback is not
                // reset.
                if (lastjsonData != json)
                {
                    using (var outputFile = new StreamWriter(filename))
                    {
                        outputFile.Write(json);
                        lastjsonData = json;
                    }
                    // The file is written before SetSchedules, so the cache matches what plays.
                    SetSchedules(_scheduleForChannel);
                }
            }
            catch (Exception ex)
            {
                playlistPlayer.LogAndAlert(ex);
                Log.Error(ex, "Error fetching schedule");
            }
            finally
            {
                isFetching = false;
                IsDownloading = false;
            }
        }

        /// <summary>
        /// Forces a fetch even when schedules are loaded; it is still skipped while another load or
        /// fetch runs.
        /// </summary>
        public async Task UpdateSchedule()
        {
            await FetchSchedule(true);
        }

        /// <summary>
        /// Errors are logged and alerted here, so this method never throws to its caller.
        /// </summary>
        private async Task<SchedulesForChannel> DownloadSchedule()
        {
            try
            {
                var schedule = await DataProvider.GetSchedulesForChannelAsync(channelId);
                await DownloadService.DownloadScheduleData(schedule, this, this, new Progress<DownloadProgressInfo>(p => FileDownloadProgress = p));
                return schedule;
            }
            catch (Exception ex)
            {
                playlistPlayer.LogAndAlert(ex);
                Log.Error(ex, "Error downloading schedule");
                return new SchedulesForChannel();
            }
        }

        /// <summary>
        /// The check runs on the UI thread, where items complete and schedules are set, as the queue
        /// is only changed there.
        /// </summary>
        private void PlaylistTimerOnTick(object sender, System.Timers.ElapsedEventArgs e) => Helpers.RunOnUIThread(() =>
        {
            if (isCheckingPlaylist)
                return;

            isCheckingPlaylist = true;
            try
            {
                // There is nothing to rotate through until schedules with items are loaded.
                if (_scheduleForChannel?.Items?.Any() != true)
                    return;

                TryPlayNextScheduledPlaylist();
            }
            catch (Exception ex)
            {
                playlistPlayer.LogAndAlert(ex);
                Log.Error(ex, "Error changing playlists");
            }
            finally
            {
                isCheckingPlaylist = false;
            }
        });

        /// <summary>
        /// Detaches the item and timer handlers so neither advances playback after stopping, then
        /// cancels downloads.
        /// </summary>
        internal void Stop()
        {
            IsPlaying = false;
            playlistPlayer.ItemCompleted -= PlaylistPlayer_ItemCompleted;
            if (_playlistTimer != null)
            {
                _playlistTimer.Elapsed -= PlaylistTimerOnTick;
                _playlistTimer.Stop();
            }
            
            DownloadService.CancelDownloads();
        }

        /// <summary>
        /// Callers assign _scheduleForChannel first, because TryPlayNextScheduledPlaylist reads
        /// that field, not this argument. The argument only decides whether to go on past the
        /// reset.
        /// </summary>
        public void SetSchedules(SchedulesForChannel schedules)
        {
            Helpers.RunOnUIThread(() =>
            {
                Items.Clear();
                playlistPlayer.Reset();
                if (schedules is null) return;
                Items.Clear();
                playlistPlayer.Reset();
                TryPlayNextScheduledPlaylist();
            });
        }

        /// <summary>
        /// A schedule is taken when none is current, when the queue holds fewer items than the
        /// current playlist, or when at most one item is left. For example, with a 5-item playlist
        /// and 4 items queued after one completes, 4 &lt; 5 qualifies.
        /// </summary>
        public void TryPlayNextScheduledPlaylist()
        {
            if (CurrentSchedule == null || Items.Count < (CurrentSchedule.PlaylistCacheData?.Items.Count ?? 0) || Items.Count <= 1)
            {
                var nextSchedule =
                    GetNextSchedule(_scheduleForChannel?.Items, CurrentSchedule);
                if (nextSchedule is null)
                    return;

                // The device log is written only when the schedule changes; picking the same one
                // again, as with a single schedule, just queues its items again.
                if (CurrentSchedule == null || (CurrentSchedule != null && CurrentSchedule != nextSchedule))
                {
                    CurrentSchedule = nextSchedule;
                    Log.Debug("Playlist changed to playlist: {PlaylistId}", CurrentSchedule.PlaylistCacheData.Id);
                    DataProvider.LogPlaylistForDevice(deviceId, CurrentSchedule.PlaylistCacheData.Id);
                }
                else if ((CurrentSchedule != null && CurrentSchedule == nextSchedule))
                {
                    Log.Debug("Replaying playlist: {PlaylistId}", CurrentSchedule.PlaylistCacheData.Id);
                }
                    
                // Items are appended behind what is already queued, skipping any that CanPlay
                // rejects, so the current head stays first.
                foreach (var item in nextSchedule.PlaylistCacheData.Items)
                {
                    if (!CanPlay(item)) continue;
                    Items.AddLast(item);
                }

                Play();
            }
        }

        /// <summary>
        /// Images and videos must already be downloaded, and other types skip that check. Any type
        /// is refused if its file name without extension is in Denylist.Items; for example, a
        /// MediaUri ending in clip.mp4 is checked as clip.
        /// </summary>
        private bool CanPlay(PlaylistCacheMediaItem item)
        {
            switch (item.Type)
            {
                case MediaItemType.Image:
                {
                    if (!DownloadService.IsImageDownloaded(item.MediaUri))
                    {
                        Log.Debug("Missing image {Uri}. Skipping...", item.MediaUri);
                        return false;
                    }
                    break;
                }
                case MediaItemType.Video:
                {
                    if (!DownloadService.IsVideoDownloaded(item.MediaUri))
                    {
                        Log.Debug("Missing video {Uri}. Skipping...", item.MediaUri);
                        return false;
                    }
                    break;
                }
            }
            
            if (Denylist.Items.Contains(Path.GetFileNameWithoutExtension(item.MediaUri))) return false;

            return true;
        }

        /// <summary>
        /// Gives the player the head and the following item, with null as the second when only one
        /// is queued; an empty queue resets the player.
        /// </summary>
        private void Play()
        {
            if (Items.Count == 0)
            {
                Helpers.RunOnUIThread(() => playlistPlayer.Reset());
            } 
            else if (Items.Count == 1)
            {
                Helpers.RunOnUIThread(() => playlistPlayer.SetItems(Items.First.Value, null));
            }
            else
            {
                Helpers.RunOnUIThread(() => playlistPlayer.SetItems(Items.First.Value, Items.First.Next?.Value));
            }
        }

        /// <summary>
        /// Rotates through the list: it returns the schedule after current and wraps at the end. It
        /// returns the first schedule when current is null or not in the list, since IndexOf gives
        /// -1 and -1 + 1 is 0. With 3 schedules and current at index 2, (2 + 1) % 3 gives index 0.
        /// </summary>
        private static ScheduleForChannel? GetNextSchedule(List<ScheduleForChannel>? schedules, ScheduleForChannel? current)
        {
            if (schedules == null || schedules.Count == 0)
                return null;

            var currentIndex = 0;
            if (current is not null)
            {
                currentIndex = (schedules.IndexOf(current) + 1) % schedules.Count;
            }
                
            for (var i = 0; i < schedules.Count; i++)
            {
                return schedules[(i + currentIndex) % schedules.Count];
            }

            return null;
        }

        /// <summary>
        /// The IProgress&lt;long&gt; callback, forwarded to the bound DownloadProgress property.
        /// </summary>
        public void Report(long value)
        {
            DownloadProgress = value;
        }
        
        /// <summary>
        /// The IDownloadInfo&lt;string&gt; callback, shown through DownloadInfo.
        /// </summary>
        public void SendInfo(string value)
        {
            DownloadInfo = value;
        }
    }
}
