/*
 * Describes one alert on a channel as listed in OpraStateChanged. InstanceId defaults to
 * Guid.Empty, and Id may be null.
 */
using System;

namespace DalveFen.Core.Services.MessageService.Dtos
{
    public class RemoteChannelAlertInfo
    {
        public Guid InstanceId { get; set; } = Guid.Empty;
        public int? Id { get; set; }
        public string Name { get; set; }
        public bool IsPlaying { get; set; }
    }
}
