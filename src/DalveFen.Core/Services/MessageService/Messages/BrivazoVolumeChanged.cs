/*
 * Carries a list of VolumeInfo entries under the VolumeChanged type id, which it shares with
 * OpVolumeChanged.
 */
using DalveFen.Core.Services.MessageService.Dtos;
using System.Collections.Generic;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class BrivazoVolumeChanged : MessageBase
    {
        public BrivazoVolumeChanged()
        {
            TypeId = MessageType.VolumeChanged;
        }

        /// <summary>
        /// Starts empty, so it can be iterated without a null check.
        /// </summary>
        public List<VolumeInfo> Volumes { get; set; } = new List<VolumeInfo>();
    }
}
