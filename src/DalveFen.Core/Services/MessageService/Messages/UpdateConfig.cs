/*
 * Config update notice whose two flags are public fields, not properties, and are both false
 * unless set.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class UpdateConfig : MessageBase
    {
        public bool RestartApp = false;
        public bool UpdatingOs = false;

        public UpdateConfig()
        {
            TypeId = MessageType.UpdateConfig;
        }
    }
}
