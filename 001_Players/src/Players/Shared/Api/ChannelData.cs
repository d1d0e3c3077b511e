/*
 * Holds a channel's id, name and schedule count from JSON and formats them for display.
 */
using Newtonsoft.Json;

namespace Players.Shared.Api
{
    public class ChannelData
    {
        public int Id { get; set; }
        public string Name { get; set; }

        [JsonProperty("schedulesCount")]
        public int SchedulesCount { get; set; }

        public override string ToString()
        {
            // Only ids above zero get a suffix: SchedulesCount 0 gives "Name (no schedules yet)"
            // and SchedulesCount 4 gives "Name (4)".
            if (Id > 0)
            {
                if (SchedulesCount == 0)
                    return Name + " (no schedules yet)";
                else
                    return $"{Name} ({SchedulesCount})";
            }
            return Name;
        }
    }
}
