/*
 * Port kinds and the per-port routing state kept by the accessory service. TargetPttPort stays
 * None until a PTT target is attached.
 */
namespace DalveFen.Core.Services.AccessoryService.Dtos;

public enum PortType
{
    Invalid,
    Handset,
    Headset,
    Aux,
    External,
    OnScreen,
    None
}
public class Port
{
    public PortType PortType { get; set; }
    
    public Accessory AudioAccessory { get; set; }

    public bool IsMuteActiveSpeaker { get; set; }

    public PortType TargetPttPort { get; set; } = PortType.None;
} 
