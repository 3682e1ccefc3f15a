namespace DalveFen.Tester.Core.Services.Dtos;

public enum InputRouteBrivazo
{
    Invalid,
    VolumeControlLeft,
    VolumeControlRight,
    GainAmplifierLeft,
    GainAmplifierRight,
    LineInLeft,
    LineInRight,
    PrimaryHandset = 8,
    SecondaryHandset,
    AuxInput,
    Max
}
