/*
 * Payload-free message that carries just the ConfigUpdated type id plus the shared MessageBase
 * fields.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class BrivazoConfigUpdated : MessageBase
    {
        public BrivazoConfigUpdated()
        {
            TypeId = MessageType.ConfigUpdated;
        }
    }
}
