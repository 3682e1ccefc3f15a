/*
 * Announces, under the LinkedOpDisconnected type id, that the op given by OpId and tied to the
 * given Brivazo has disconnected.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class LinkedOpDisconnect : MessageBase
    {
        public LinkedOpDisconnect()
        {
            TypeId = MessageType.LinkedOpDisconnected;
        }

        public int OpId { get; set; }
        public int BrivazoId { get; set; }
    }
}
