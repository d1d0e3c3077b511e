/*
 * Describes the schedules of one channel, as fetched and cached to a file by
 * PlaylistPlayerViewModel. Each schedule pairs when it applies (dates, weekdays, times and
 * variables) with a cached playlist of media items and their metadata. The view model writes
 * SchedulesForChannel back as JSON and compares that text, so these types are round-tripped
 * through Newtonsoft.
 */
using System;
using System.Collections.Generic;

namespace Players.Shared.Api
{
    public class SchedulesForChannel
    {
        /// <summary>
        /// Null when DownloadSchedule fails, because it then returns a new instance. FetchSchedule
        /// and the timer treat null and empty Items alike, as nothing to play.
        /// </summary>
        public List<ScheduleForChannel> Items { get; set; }
    }

    public class ScheduleForChannel
    {
        public int Id { get; set; }
        public DateTimeOffset LastModifiedOn { get; set; }
        public ScheduleData ScheduleData { get; set; }
        public PlaylistCacheData PlaylistCacheData { get; set; }
        public DateTimeOffset PlaylistCacheModifiedOn { get; set; }
        public int PlaylistCacheVersion { get; set; }
    }
    /// <summary>
    /// A string-to-string map; ScheduleDataVariables nests these maps under a second string key.
    /// </summary>
    public class ScheduleDataPresentationVariables : Dictionary<string, string>
    {
    }

    public class ScheduleDataVariables : Dictionary<string, ScheduleDataPresentationVariables>
    {
    }

    public class ScheduleData
    {
        /// <summary>
        /// Starts as an empty map, but an explicit null in the JSON still replaces it.
        /// </summary>
        public ScheduleDataVariables Variables { get; set; } = new ScheduleDataVariables();
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public List<DayOfWeek> Days { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class PlaylistCacheData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public double Duration { get; set; }
        public PlaylistMeta Meta { get; set; }
        public List<PlaylistCacheMediaItem> Items { get; set; }
    }

    public class PlaylistMeta
    {
        public string effect { get; set; }
        public double duration { get; set; }
        public PlaylistMediaItemTransitionType transition { get; set; }
    }

    public class PlaylistCacheMediaItem
    {
        public int Order { get; set; }
        public MediaItemType Type { get; set; }
        public double Duration { get; set; }
        public string Meta { get; set; }
        public long Size { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string MediaUri { get; set; }
        public string ThumbUri { get; set; }
        public string Name { get; set; }
    }
}
