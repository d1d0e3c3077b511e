/*
 * Contract for video controls that take a path and an owner, start playback, and report canceled
 * videos by name.
 */
using Android.Views;

namespace ZenraTix.DS.Droid.Common.Controls
{
    public interface IVideoWrapper
    {
        View Control { get; }

        void Start();

        void SetVideoPath(string path);

        void SetOwner(IVideoWrapperOwner owner);
    }

    public interface IVideoWrapperOwner
    {
        void VideoCanceled(string videoName);
    }
}
