/*
 * Wraps an Android VideoView so Start can be called before the video is prepared. SetVideoPath
 * stops any playback and clears the ready flag; a Start before preparation only records the
 * request, and the Prepared handler, run on the main thread, starts playback then. Errors are
 * marked handled, logged and reported to the owner by file name.
 */
using System;
using System.IO;
using Android.Content;
using Android.Media;
using Android.Views;
using Android.Widget;
using Serilog;

namespace ZenraTix.DS.Droid.Common.Controls
{
    public class VideoWrapper : IVideoWrapper
    {
        private string path;
        /// <summary>
        /// Set by Start before preparation and consumed once by the Prepared handler.
        /// </summary>
        private bool wantPlay;
        private bool canPlay;

        public VideoView VideoView { get; }

        public IVideoWrapperOwner Owner { get; private set; }

        public View Control => VideoView;

        public VideoWrapper(Context context)
        {
            VideoView = new VideoView(context);

            VideoView.Prepared += VideoView_Prepared;
            VideoView.Error += VideoView_Error;
        }

        public void SetVideoPath(string path)
        {
            this.path = path;

            if (VideoView.IsPlaying)
            {
                VideoView.StopPlayback();
            }

            // Reset so a Start after a path change waits for the new Prepared event; a pending
            // wantPlay is kept.
            canPlay = false;
            VideoView.SetVideoPath(path);
        }

        public void Start()
        {
            if (canPlay == true)
            {
                VideoView.Start();
            }
            else
            {
                wantPlay = true;
            }
        }

        private void VideoView_Prepared(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                canPlay = true;

                if (wantPlay == true)
                {
                    wantPlay = false;
                    VideoView.Start();
                }
            });
        }

        private void VideoView_Error(object sender, MediaPlayer.ErrorEventArgs e)
        {
            // Marked handled so VideoView skips its own default error handling.
            e.Handled = true;
            Log.Error("Unable to play video {Video} {Error} ({Extra})", Path.GetFileName(path), e.What, e.Extra);
            Owner?.VideoCanceled(Path.GetFileName(path));
        }

        private object _lock = new object();
        public void SetOwner(IVideoWrapperOwner owner)
        {
            Owner = owner;
        }
    }
}
