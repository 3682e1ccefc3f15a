/*
 * Holds one mutable MasterLedStatus per instance. TurnOn and TurnOff set both the flag and the
 * colour on it, and each method returns that same object, so callers holding it see later changes.
 */
namespace DalveFen.Core.Services.BrivazoService.MasterLed;

public partial class MasterLed
{
    protected MasterLedStatus LedStatus;

    public MasterLed() {
        LedStatus = new MasterLedStatus();
    }

    protected MasterLedStatus Get() {
        return LedStatus;
    }

    protected MasterLedStatus TurnOff(LedColor color) {
        LedStatus.On = false;
        LedStatus.Color = color;
        return LedStatus;
    }

    protected MasterLedStatus TurnOn(LedColor color) {
        LedStatus.On = true;
        LedStatus.Color = color;
        return LedStatus;
    }
}
