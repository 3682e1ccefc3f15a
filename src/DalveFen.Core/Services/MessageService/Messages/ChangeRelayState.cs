/*
 * Asks for relay states to change. Every field is nullable, so a sender can set one relay and
 * leave the other null.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class ChangeRelayState : MessageBase
    {
        public ChangeRelayState()
        {
            TypeId = MessageType.ChangeRelayState;
        }

        public int? OpId { get; set; }
        public bool? IsRelay1Closed { get; set; }
        public bool? IsRelay2Closed { get; set; }
    }
}
