global using LedColor = DalveFen.Core.Services.BrivazoService.MasterLed.MasterLed.LedColor;

namespace DalveFen.Core.Services.BrivazoService.MasterLed;

public partial class MasterLed
{
    public enum LedColor
    {
        Invalid,
        Red,
        Green,
        Orange
    }
}
