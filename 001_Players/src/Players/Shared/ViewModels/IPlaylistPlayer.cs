/*
 * Callback contracts that the player activities implement and pass to their view models'
 * constructors.
 */
using System;
using Players.Shared.Api;

namespace Players.Shared.ViewModels
{
    public interface IDevPlayer
    {
        void SetData(PresentationData presentationData);
        void Log(Exception ex);
    }

    public interface IPlaylistPlayer
    {
        event EventHandler ItemCompleted;
        void Reset();
        /// <summary>
        /// item2 may be null, in which case no transition is scheduled.
        /// </summary>
        void SetItems(PlaylistCacheMediaItem item1, PlaylistCacheMediaItem item2);
        void LogAndAlert(Exception ex);
    }
}
