/*
 * Plays videos through the shared media-manager player inside a given video view, with playback
 * controls hidden and the player view stretched to fill it. The newest wrapper becomes the only
 * receiver of item failures, which it logs and reports to its owner by file name. Callers set a
 * path, then call Start, which retries playback once after 100 ms if the first attempt throws.
 */
using System.IO;
using System.Threading.Tasks;
using Android.Views;
using Com.Google.Android.Exoplayer2;
using MediaManager;
using MediaManager.Media;
using MediaManager.Playback;
using MediaManager.Platforms.Android.Player;
using MediaManager.Platforms.Android.Video;
using Serilog;

namespace ZenraTix.DS.Droid.Common.Controls
{
    public class ExoVideoWrapper : IVideoWrapper
    {
        /// <summary>
        /// Newest wrapper created, kept so the next constructor can unhook its failure handler.
        /// </summary>
        private static ExoVideoWrapper current;
        private IVideoWrapperOwner owner;
        private string path;
        private VideoView videoView;

        public View Control => videoView;

        public ExoVideoWrapper(VideoView videoView)
        {
            CrossMediaManager.Current.MediaPlayer.ShowPlaybackControls = false;

            this.videoView = videoView;
            var playbackManager = (IPlaybackManager)CrossMediaManager.Current;
            // The player is shared: only the newest wrapper, whose view it plays in, takes item
            // failures, and any failure reports the path that wrapper last set.
            if (current != null)
                playbackManager.MediaItemFailed -= current.Current_MediaItemFailed;
            current = this;
            playbackManager.MediaItemFailed += Current_MediaItemFailed;
            CrossMediaManager.Current.MediaPlayer.VideoView = videoView;

            // Also run from SetOwner; resets the player view to scale 1 and fill resize mode.
            FixScale();
        }

        public void SetOwner(IVideoWrapperOwner owner)
        {
            this.owner = owner;

            FixScale();
        }

        public void SetVideoPath(string path)
        {
            this.path = path;
        }

        public async void Start()
        {
            Log.Debug("Playing video {Path}", path);

            try
            {
                await CrossMediaManager.Current.Play(path);
            }
            catch
            {
                // A first failure waits 100 ms and retries the same path once.
                await Task.Delay(100);
                await CrossMediaManager.Current.Play(path);
            }
        }

        private void Current_MediaItemFailed(object sender, MediaItemFailedEventArgs e)
        {
            // ExoPlayer errors also log their error Type.
            if (e.Exeption is ExoPlaybackException epe)
            {
                Log.Error(e.Exeption, "Unable to play video {Video} {Type}", Path.GetFileName(path), epe.Type);
            }
            else
            {
                Log.Error(e.Exeption, "Unable to play video {Video}", Path.GetFileName(path));
            }

            // The owner gets only the file name, e.g. "/videos/a.mp4" gives "a.mp4"; with no owner
            // set nothing is reported.
            owner?.VideoCanceled(Path.GetFileName(path));
        }

        private void FixScale()
        {
            // Applies only when the player is the Android implementation; other players keep their
            // scaling.
            if (CrossMediaManager.Current.MediaPlayer is AndroidMediaPlayer amp)
            {
                amp.PlayerView.ScaleX = 1;
                amp.PlayerView.ScaleY = 1;
                amp.PlayerView.ResizeMode = Com.Google.Android.Exoplayer2.UI.AspectRatioFrameLayout.ResizeModeFill;
            }
        }
    }
}
