namespace DalveFen.Tester.Core.Services.Dtos;

public enum OutputRouteBrivazo
{
    Invalid,
    GainAmplifierLeft = 3,
    GainAmplifierRight,
    LineOut = 7,
    PrimaryHandset,
    SecondaryHandset,
    SelectedSpeaker = 11,
    UnselectedSpeaker
}
