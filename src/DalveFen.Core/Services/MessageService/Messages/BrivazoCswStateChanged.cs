/*
 * Reports a CSW hook change for one Brivazo, naming the Brivazo and the CSW type and saying
 * whether it is now off hook.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class BrivazoCswStateChanged : MessageBase
    {
        public BrivazoCswStateChanged()
        {
            TypeId = MessageType.CswStateChanged;
        }

        public int BrivazoId { get; set; }
        public int CswTypeId { get; set; }
        public bool IsOffHook { get; set; }
    }
}
