/*
 * Previews one presentation by polling on a timer. Each tick updates an elapsed-time label and,
 * once 1.5 seconds have passed, fetches the presentation. New data goes to the player when its
 * LastModifiedOn changes, and the current data is replayed once its duration has passed.
 * TimeDilatation divides elapsed time, so values above 1 slow the replay clock. Stop assumes Start
 * has created the timer.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using GalaSoft.MvvmLight;
using Players.Shared.Api;
using Players.Shared.Api.Models;

namespace Players.Shared.ViewModels
{
    public class PreviewPlayerViewModel : ViewModelBase
    {
        private IDevPlayer devPlayer;
        private DateTimeOffset lastModifiedOn;
        private bool isChecking;
        /// <summary>
        /// Reset on each load or replay; both the label and the replay check measure from it.
        /// </summary>
        private DateTime startTime = DateTime.Now;
        /// <summary>
        /// In milliseconds, from Data.Duration times 1000; for example, Duration 12 gives 12000.
        /// </summary>
        private double presentationDuration;
        public string? Info
        {
            get => Get(default(string));
            private set => Set(value);
        }

        public GetPresentationResponse? Data { get; private set; }

        /// <summary>
        /// A value of 1 means real time. A value of 2 halves elapsed time, so a 10000 ms
        /// presentation replays after 20 s of wall time.
        /// </summary>
        public double TimeDilatation { get; set; } = 1;

        private int presentationId;

        public PreviewPlayerViewModel(IDevPlayer devPlayer, int id)
        {
            this.devPlayer = devPlayer;
            this.presentationId = id;
        }

        private Timer? timer;

        public void Start()
        {
            timer = new Timer(Settings.Default.PreviewTimerFrequency);
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            await Tick();
        }

        public void Stop()
        {
            timer!.Stop();
        }
        
        private async Task Tick()
        {
            // Taken before the fetch, so the replay check uses the time at the start of the tick.
            var elapsed = (DateTime.Now - startTime).TotalMilliseconds / TimeDilatation;
            
            Helpers.RunOnUIThread(() =>
            {
                var elapsedTime = (DateTime.Now - startTime);
                elapsedTime = TimeSpan.FromMilliseconds(elapsedTime.TotalMilliseconds / TimeDilatation); 
                Info = elapsedTime.ToString("mm\\:ss\\.fff")+ " - "+presentationDuration.ToString()+"ms";
            });
            // The label updates on every tick, but only one fetch runs at a time; overlapping
            // ticks return here.
            if (isChecking)
                return;

            isChecking = true;
            try
            {
                // No fetch happens in the first 1.5 s after startTime, which includes the time
                // after each load or replay.
                if ((DateTime.Now - startTime).TotalMilliseconds > 1500)
                {
                    var data = await DataProvider.GetPresentation(presentationId);
                    
                    // lastModifiedOn starts at its default value, so the first fetch always loads;
                    // a failed fetch gives null and loads nothing.
                    if (data != null && data.LastModifiedOn != lastModifiedOn)
                    {
                        Data = data;
                        lastModifiedOn = Data.LastModifiedOn;
                        presentationDuration = Data.Duration * 1000;
                        startTime = DateTime.Now;
                        Helpers.RunOnUIThread(() =>
                        {
                            devPlayer.SetData(Data.PresentationData);
                        });
    
                    }
                    else if (Data?.PresentationData != null && elapsed > presentationDuration)
                    {
                        Helpers.RunOnUIThread(() =>
                        {
                            devPlayer.SetData(Data.PresentationData);
                        });
                        startTime = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                devPlayer.Log(ex);
            }
            finally
            {
                isChecking = false;
            }
        }
    }
}
