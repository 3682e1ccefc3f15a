namespace DalveFen.Core.Services.BrivazoService.MasterLed;

/// <summary>
/// Turns the unselected LED on or off with a colour and reports the shared status object.
/// </summary>
public class UnselectedMasterLed : MasterLed
{
    public MasterLedStatus SetLed(LedColor color, bool on) {
        return on ? TurnOn(color) : TurnOff(color);
    }

    public MasterLedStatus Status() {
        return Get();
    }
}
