namespace DalveFen.Tester.Core.Services.Dtos;

public enum OutputRouteOpra
{
    Invalid,
    GainAmplifierLeft = 3,
    GainAmplifierRight,
    LineOutLeft = 7,
    LineOutRight,
    AuxOut,
    OpraOut
}
