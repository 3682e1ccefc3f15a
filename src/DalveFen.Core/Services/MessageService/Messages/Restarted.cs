/*
 * Payload-free notice that carries only the Restarted type id and the shared MessageBase fields.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class Restarted : MessageBase
    {
        public Restarted()
        {
            TypeId = MessageType.Restarted;
        }
    }
}
