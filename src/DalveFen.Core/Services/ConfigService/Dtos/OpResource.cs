/*
 * Describes an op resource's configuration: SIP ports, server address and password, active and
 * inactive volume levels with their minimums, mute rules tied to handset and headset hook state,
 * an email alert, and the BrivazoResource entries that belong to it.
 */
using System.Collections.Generic;

namespace DalveFen.Core.Services.ConfigService.Dtos
{
    public class OpResource
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int BrivazoId { get; set; }
        public string OpName { get; set; }
        public int LocalSipPort { get; set; }
        public int RemoteSipPort { get; set; }
        public string SipServerUrl { get; set; }
        public string SipPassword { get; set; }
        public int ActiveVolumeLevel { get; set; }
        public bool IsActiveVolumeMuted { get; set; }
        public int InactiveVolumeLevel { get; set; }
        public bool IsInactiveVolumeMuted { get; set; }
        public int MinActiveVolumeLevel { get; set; }
        public int MinInactiveVolumeLevel { get; set; }
        public bool MuteActiveVolumeOnHandsetOffHook { get; set; }
        public bool MuteActiveVolumeOnHeadsetOffHook { get; set; }
        public bool CanMuteActiveVolumeWhenHandsetOnHook { get; set; }
        public bool CanMuteActiveVolumeWhenHeadsetOnHook { get; set; }
        public bool CanMuteActiveVolumeWhenOnHook { get; set; }

        /// <summary>
        /// EmailAlert starts as an empty AlertInfo and Resources as an empty list, so a newly built
        /// instance gives neither as null until something assigns null.
        /// </summary>
        public AlertInfo EmailAlert { get; set; } = new();
        public IEnumerable<BrivazoResource> Resources { get; set; } = new List<BrivazoResource>();
    }
}
