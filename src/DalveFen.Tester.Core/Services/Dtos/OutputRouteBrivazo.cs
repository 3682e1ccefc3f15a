/*
 * Values 1, 2, 5, 6 and 10 are unused. The GainAmplifier and handset members have the same numbers
 * as in InputRouteBrivazo.
 */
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
    UnselectedSpeaker,
    Hs1_2,
    Rx1,
    Rx2,
    Line1_2,
    Line3_4,
    Line5_6,
    Tx1
}
