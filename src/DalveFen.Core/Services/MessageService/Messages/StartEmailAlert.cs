/*
 * Payload-free message that carries only the StartEmailAlert type id and the shared envelope
 * fields.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class StartEmailAlert : MessageBase
    {
        public StartEmailAlert()
        {
            TypeId = MessageType.StartEmailAlert;
        }
    }
}
