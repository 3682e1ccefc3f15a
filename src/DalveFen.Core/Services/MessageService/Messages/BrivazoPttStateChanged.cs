/*
 * Reports a PTT change for one Brivazo, naming the Brivazo and the PTT type and carrying the
 * IsPressed state.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class BrivazoPttStateChanged : MessageBase
    {
        public BrivazoPttStateChanged()
        {
            TypeId = MessageType.PttStateChanged;
        }

        public int BrivazoId { get; set; }
        public int PttTypeId { get; set; }
        public bool IsPressed { get; set; }
    }
}
