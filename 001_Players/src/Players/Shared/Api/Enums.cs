/*
 * Enumerations shared by the players and the API models: animation directions, device log levels,
 * platforms, media item kinds and playlist transition kinds.
 */
namespace Players.Shared.Api
{
    /// <summary>
    /// Explicit values fix each member's number, so reordering members does not change the integers
    /// they map to.
    /// </summary>
    public enum AnimationDirection
    {
        none = 0,
        left = 1,
        right = 2,
        top = 3,
        bottom = 4,
    }

    public enum DeviceLogLevel
    {
        Trace = 0,
        Debug = 1,
        Information = 2,
        Warning = 3,
        Error = 4,
        Critical = 5,
        None = 6,
    }

    public enum DevicePlatform
    {
        Unknown = 0,
        WPF = 1,
        Android = 2,
        UWP = 3,
        Html = 4,
    }

    /// <summary>
    /// PlayerActivity.SetItem builds Presentation, Image and Video items; Unknown matches no case,
    /// so the host is only cleared.
    /// </summary>
    public enum MediaItemType
    {
        Unknown = 0,
        Presentation = 1,
        Image = 2,
        Video = 3,
    }

    public enum PlaylistMediaItemTransitionType
    {
        None = 0,
        SlideLeft = 1,
    }
}
