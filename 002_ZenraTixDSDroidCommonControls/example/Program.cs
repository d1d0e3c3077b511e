// Example of VideoWrapper on the stand-in device: Start is called before the file is prepared, so
// the video plays once it is; a file that cannot play tells the owner VideoCanceled(name).
// Usage: Example VIDEO_FILE
using System;
using System.Threading;
using Android.StandIn;
using ZenraTix.DS.Droid.Common.Controls;

Host.StartLooper(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "video-example"));
VideoWrapper wrapper = null;
Host.Invoke(() =>
{
    wrapper = new VideoWrapper(Android.App.Application.Context);
    wrapper.SetOwner(new Owner());
    wrapper.SetVideoPath(args[0]);
    wrapper.Start();
    Console.WriteLine("started before prepared, playing: " + wrapper.VideoView.IsPlaying);
});
Thread.Sleep(500);
Host.Invoke(() => Console.WriteLine("playing: " + wrapper.VideoView.IsPlaying));

class Owner : IVideoWrapperOwner
{
    public void VideoCanceled(string videoName) => Console.WriteLine($"VideoCanceled({videoName})");
}
