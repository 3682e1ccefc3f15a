/*
 * Snapshot of the alerts listed for each of two channels, plus the state of both relays, under the
 * OpraStateChanged type id.
 */
using DalveFen.Core.Services.MessageService.Dtos;
using System.Collections.Generic;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class OpraStateChanged : MessageBase
    {
        public OpraStateChanged()
        {
            TypeId = MessageType.OpraStateChanged;
        }

        public List<RemoteChannelAlertInfo> Channel1Alerts { get; set; } = new List<RemoteChannelAlertInfo>();
        public List<RemoteChannelAlertInfo> Channel2Alerts { get; set; } = new List<RemoteChannelAlertInfo>();
        /// <summary>
        /// These are plain bools, unlike the nullable flags in ChangeRelayState, so an absent value
        /// reads as false.
        /// </summary>
        public bool IsRelay1Closed { get; set; }
        public bool IsRelay2Closed { get; set; }
    }
}
