namespace DalveFen.WebInterface.Controllers.Dtos;

public class AudioRouteDto
{
    public HandsetInputRoute PrimaryHandsetInput { get; set; } = new();
    public HandsetInputRoute SecondaryHandsetInput { get; set; } = new();
    public AuxInputRoute AuxInput { get; set; } = new();
    public LeftInputRoute LineInLeftInput { get; set; } = new();
    public RightInputRoute LineInRightInput { get; set; } = new();
    public LeftInputRoute VolumeControlLeftInput { get; set; } = new();
    public RightInputRoute VolumeControlRightInput { get; set; } = new();
    public GainAmplifierInputRoute GainAmplifierLeftInput { get; set; } = new();
    public GainAmplifierInputRoute GainAmplifierRightInput { get; set; } = new();
}

public class HandsetInputRoute
{
    public bool GainAmplifierLeftOut { get; set; }
}

public class AuxInputRoute
{
    public bool GainAmplifierRightOut { get; set; }
}

public class LeftInputRoute
{
    public bool PrimaryHandsetOut { get; set; }
    public bool SecondaryHandsetOut { get; set; }
    public bool SelectedSpeakerOut { get; set; }
}

public class RightInputRoute
{
    public bool UnselectedSpeakerOut { get; set; }
}

public class GainAmplifierInputRoute
{
    public bool LineOut { get; set; }
}
