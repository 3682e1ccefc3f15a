/*
 * Brivazo input routes numbered from Invalid at 0. Value 7 is skipped, so PrimaryHandset is 8 and
 * the list ends at Hs2 = 20.
 */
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
    Max,
    Line1,
    Line2,
    Line3,
    Line4,
    Line5,
    Line6,
    Mic1,
    Hs1,
    Hs2
}
