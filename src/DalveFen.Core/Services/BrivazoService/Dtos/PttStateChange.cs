/*
 * Carries a PTT event: OpId and BrivazoId, the PTT type, and whether it is pressed.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.BrivazoService.Dtos;

public class PttStateChange
{
    public int OpId { get; set; }
    public int BrivazoId { get; set; }
    public PttType Type { get; set; }
    public bool IsPressed { get; set; }
}
