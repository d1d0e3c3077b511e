/*
 * Body that LogVideoError posts to videoerrorlog; the device, channel and playlist IDs are
 * optional.
 */
namespace Players.Shared.Api.Models
{
    public class LogVideoErrorCommand
    {
        public string VideoId { get; set; }
        public int? DeviceId { get; set; }
        public int? ChannelId { get; set; }
        public int? PlaylistId { get; set; }
    }
}
