/*
 * Names alert AlertId on resource OpResourceId under the StartAlert type id. Reason is a plain
 * int, not an enum.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class StartAlert : MessageBase
    {
        public StartAlert()
        {
            TypeId = MessageType.StartAlert;
        }

        public int AlertId { get; set; }
        public int OpResourceId { get; set; }
        public int Reason { get; set; }
    }
}
