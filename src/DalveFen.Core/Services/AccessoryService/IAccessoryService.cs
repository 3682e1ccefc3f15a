/*
 * Contract for the accessory routing store. Setters report success as bool, and ActivateTargetPtt
 * lists the ports that a PTT source triggers.
 */
using DalveFen.Core.Services.AccessoryService.Dtos;

namespace DalveFen.Core.Services.AccessoryService
{
    public interface IAccessoryService
    {
        bool AttachAudioAccessoryToPort(Accessory accessory, PortType type);
        bool AttachPttAccessoryToPort(PortType source, PortType target);
        bool SetMuteWhenPttPressed(PortType type, bool set);
        bool MuteActiveSpeakerWhenPttPressed(PortType type);
        List<PortType> ActivateTargetPtt(PortType type);
    }
}
