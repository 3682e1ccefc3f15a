/*
 * Payload-free message that carries only the UploadLogs type id and the shared envelope fields.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class UploadLogs : MessageBase
    {
        public UploadLogs()
        {
            TypeId = MessageType.UploadLogs;
        }
    }
}
