/*
 * Carries one log entry for a device and channel: its message, exception text and level.
 */
namespace Players.Shared.Api
{
    public class DeviceLogRequest
    {
        public int DeviceId { get; set; }
        public int ChannelId { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
        public DeviceLogLevel Level { get; set; }
    }
}
