using Android.Content;
using AndroidPlayer.Activities;
using ZenraTix.DS.Droid.Common.Controls;
using MediaManager.Platforms.Android.Video;
using System;

namespace AndroidPlayer.Pool;

public class VideoViewPool : Pool<Context, IVideoWrapper>
{
    public VideoViewPool(Func<Context, IVideoWrapper> factory) : base(factory)
    {
    }
}

/// <summary>
/// Keeps one wrapper for the whole process. Later calls return it and ignore the videoView passed
/// in.
/// </summary>
public class ExoVideoPool
{
    private ExoVideoWrapper videoWrapper;

    internal IVideoWrapper Get(VideoView videoView)
    {
        var wrapper = videoWrapper;
        var oldwrapper = wrapper ?? new ExoVideoWrapper(videoView);

        videoWrapper = oldwrapper;

        return oldwrapper;
    }
}
