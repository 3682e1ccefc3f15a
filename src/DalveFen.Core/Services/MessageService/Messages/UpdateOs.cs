/*
 * Payload-free message that carries only the UpdateOs type id and the shared envelope fields.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class UpdateOs : MessageBase
    {
        public UpdateOs()
        {
            TypeId = MessageType.UpdateOs;
        }
    }
}
