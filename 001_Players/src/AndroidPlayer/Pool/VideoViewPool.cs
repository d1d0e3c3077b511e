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
/// Keeps one wrapper, made anew when another videoView is passed in (a new player screen).
/// </summary>
public class ExoVideoPool
{
    private ExoVideoWrapper videoWrapper;

    internal IVideoWrapper Get(VideoView videoView)
    {
        var wrapper = videoWrapper?.Control == videoView ? videoWrapper : new ExoVideoWrapper(videoView);

        videoWrapper = wrapper;

        return wrapper;
    }
}
