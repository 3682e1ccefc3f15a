/*
 * Values 1, 2, 5 and 6 are unused, so Tx1 is 11 and Line4 is 16.
 */
namespace DalveFen.Tester.Core.Services.Dtos;

public enum OutputRouteOpra
{
    Invalid,
    GainAmplifierLeft = 3,
    GainAmplifierRight,
    LineOutLeft = 7,
    LineOutRight,
    AuxOut,
    OpraOut,
    Tx1,
    Tx2,
    Line1,
    Line2,
    Line3,
    Line4
}
