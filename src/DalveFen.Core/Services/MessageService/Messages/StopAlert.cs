/*
 * Mirror of StartAlert under the StopAlert type id, with the same alert, resource and integer
 * reason fields.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class StopAlert : MessageBase
    {
        public StopAlert()
        {
            TypeId = MessageType.StopAlert;
        }

        public int AlertId { get; set; }
        public int OpResourceId { get; set; }
        public int Reason { get; set; }
    }
}
