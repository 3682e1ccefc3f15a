/*
 * Payload-free message that carries only the StopEmailAlert type id and the shared envelope
 * fields.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class StopEmailAlert : MessageBase
    {
        public StopEmailAlert()
        {
            TypeId = MessageType.StopEmailAlert;
        }
    }
}
