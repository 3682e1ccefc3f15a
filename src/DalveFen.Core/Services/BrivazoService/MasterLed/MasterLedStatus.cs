/*
 * LED state as an on/off flag plus a colour, which starts as LedColor.Invalid until set.
 */
namespace DalveFen.Core.Services.BrivazoService.MasterLed;

public class MasterLedStatus
{
    public bool On { get; set; }
    public LedColor Color { get; set; } = LedColor.Invalid;
}
