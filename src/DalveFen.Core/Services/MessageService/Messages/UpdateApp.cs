/*
 * Payload-free message that carries only the UpdateApp type id and the shared envelope fields.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class UpdateApp : MessageBase
    {
        public UpdateApp()
        {
            TypeId = MessageType.UpdateApp;
        }
    }
}
