/*
 * Uses the same VolumeChanged type id as BrivazoVolumeChanged, so TypeId alone cannot tell the two
 * apart. Unlike there, Volumes here defaults to null.
 */
using DalveFen.Core.Services.MessageService.Dtos;
using System.Collections.Generic;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class OpVolumeChanged : MessageBase
    {
        public OpVolumeChanged()
        {
            TypeId = MessageType.VolumeChanged;
        }

        public List<VolumeInfo> Volumes { get; set; }
    }
}
