/*
 * Models for the GetDeviceInfo reply. It holds a list of playlist versions, each with a cache Id,
 * a version and a schedule timestamp, and a list of device commands, each with an Id, the command
 * text and an IsQuery flag.
 */
using System;
using System.Collections.Generic;

namespace Players.Shared.Api.Models
{
    public class GetChannelPlaylistVersionResponse
    {
        public int CacheId { get; set; }
        public int PlaylistVersion { get; set; }
        public DateTimeOffset ScheduleLastModifier { get; set; }
    }

    public class DeviceCommandResponse
    {
        public int Id { get; set; }
        public int DeviceId { get; set; }
        public string Command { get; set; }
        public bool IsQuery { get; set; }
    }

    public class DeviceInfoDto
    {
        public List<GetChannelPlaylistVersionResponse> PlaylistVersions { get; set; }
        public List<DeviceCommandResponse> Commands { get; set; }
    }
}
