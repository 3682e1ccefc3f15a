/*
 * Payload-free notice that carries only the Restarting type id and the shared envelope fields.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class Restarting : MessageBase
    {
        public Restarting()
        {
            TypeId = MessageType.Restarting;
        }
    }
}
