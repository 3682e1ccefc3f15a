/*
 * Restart request whose two flags select restarting the app, the device, or both.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class Restart : MessageBase
    {
        public Restart()
        {
            TypeId = MessageType.Restart;
        }

        public bool RestartApp { get; set; }
        public bool RestartDevice { get; set; }
    }
}
