/*
 * Carries a master volume event: OpId and BrivazoId, the volume level, the mute flag and the
 * reason for the change.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.BrivazoService.Dtos;

public class MasterVolumeChange
{
    public int OpId { get; set; }
    public int BrivazoId { get; set; }
    public int Volume { get; set; }
    public bool IsMuted { get; set; }
    public VolumeReason Reason { get; set; }
}
