/*
 * Identifies a remote alert instance by AlertInstanceId. Mapper copies its OpId into RemoteAlert
 * only when From is set.
 */
using DalveFen.Core.Services.MessageService.Dtos;
using System;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class StopRemoteAlert : MessageBase
    {
        public StopRemoteAlert()
        {
            TypeId = MessageType.StopRemoteAlert;
        }

        public int? OpId { get; set; }
        public Guid AlertInstanceId { get; set; }
    }
}
