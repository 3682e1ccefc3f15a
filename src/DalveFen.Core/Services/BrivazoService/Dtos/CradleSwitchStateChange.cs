/*
 * Carries a cradle switch event: OpId and BrivazoId, the switch type, and whether it is off hook.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.BrivazoService.Dtos;

public class CradleSwitchStateChange
{
    public int OpId { get; set; }
    public int BrivazoId { get; set; }
    public CswType Type { get; set; }
    public bool IsOffHook { get; set; }
}
