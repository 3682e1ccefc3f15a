/*
 * Source message that Mapper turns into RemoteAlert. Its properties line up with RemoteAlert by
 * name, but OpId is nullable here and an int there.
 */
using DalveFen.Core.Services.MessageService.Dtos;
using System;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class StartRemoteAlert : MessageBase
    {
        public StartRemoteAlert()
        {
            TypeId = MessageType.StartRemoteAlert;
        }

        public int? OpId { get; set; }
        public Guid AlertInstanceId { get; set; }
        public int AlertId { get; set; }
        public int ChannelId { get; set; }
        public bool? IsRelay1Closed { get; set; }
        public bool? IsRelay2Closed { get; set; }
    }
}
