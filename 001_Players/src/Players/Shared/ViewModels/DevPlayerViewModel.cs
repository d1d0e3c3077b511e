/*
 * Drives a development preview. A timer polls DataProvider.GetDevDataAsync and hands new
 * presentation data to IDevPlayer whenever the version number changes. When the current
 * presentation's duration has passed, the same data is handed over again, and Info shows elapsed
 * against total time. The isChecking flag skips overlapping polls, and UI work goes through
 * Helpers.RunOnUIThread because the timer fires on a thread-pool thread.
 */
using Players.Shared.Api;
using GalaSoft.MvvmLight;
using System;
using System.Threading.Tasks;
using System.Timers;
using System.ComponentModel.Design.Serialization;

namespace Players.Shared.ViewModels
{
    public class DevPlayerViewModel : ViewModelBase
    {
        public string Info
        {
            get => Get<string>();
            private set => Set(value);
        }

        public DevPlayerData Data { get; private set; }
        /// <summary>
        /// Elapsed time is divided by this value. At 2, ten real seconds count as five, so a
        /// presentation replays after twice its duration.
        /// </summary>
        public double TimeDilatation { get; set; } = 1d;

        private IDevPlayer devPlayer;


        public DevPlayerViewModel(IDevPlayer devPlayer)
        {
            this.devPlayer = devPlayer;
        }

        public void Start()
        {
            timer = new Timer(Settings.Default.DevTimerFrequency);
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            await Tick();
        }

        public void Stop()
        {
            timer.Stop();
        }

        /// <summary>
        /// Only a version different from the last one seen counts as new data.
        /// </summary>
        int lastVersion = 0;
        bool isChecking;
        private Timer timer;
        private DateTime startTime = DateTime.Now;
        private TimeSpan presentationDuration = TimeSpan.Zero;

        private async Task Tick()
        {
            // Computed before the isChecking guard, so Info keeps counting while a poll is in
            // flight.
            var elapsed = (DateTime.Now - startTime).TotalMilliseconds / TimeDilatation;
            Helpers.RunOnUIThread(() =>
            {
                // Shows minutes, seconds and milliseconds against the duration. For example,
                // 75,500 ms reads "01:15.500", and hours are dropped from both parts.
                Info = TimeSpan.FromMilliseconds(elapsed).ToString("mm\\:ss\\.fff") + " - " + this.presentationDuration.ToString("mm\\:ss");
            });

            if (isChecking) return;
            isChecking = true;

            try
            {

                var result = await DataProvider.GetDevDataAsync();

                // A failed request gives null, and the data already shown stays.
                if (result != null && result.version != lastVersion)
                {
                    this.Data = result;
                    lastVersion = this.Data.version;
                    presentationDuration = this.Data.PresentationData.duration;
                    // The clock restarts so the new presentation's duration is measured from now.
                    startTime = DateTime.Now;
                    Helpers.RunOnUIThread(() =>
                       {
                           devPlayer.SetData(this.Data.PresentationData);
                       });
                }
                else if (this.Data?.PresentationData != null  && elapsed > this.presentationDuration.TotalMilliseconds)
                {
                    Helpers.RunOnUIThread(() =>
                    {
                        devPlayer.SetData(this.Data.PresentationData);
                    });
                    startTime = DateTime.Now;
                }
            }
            catch (Exception e)
            {
                // Errors are sent to the player's own log, and polling continues on the next tick.
                devPlayer.Log(e);
            }

            finally
            {
                isChecking = false;
            }

        }
    }
}
