/*
 * Brivazo codec gain stages. Invalid is 0, so an unset value reads as Invalid. The other 22
 * members run from 1 to 22 in declaration order, ending at UnselectedSpeakerOutput.
 */
namespace DalveFen.Tester.Core.Services.Dtos;

public enum BrivazoCodecGain
{
    Invalid,
    VolumeControlLeft,
    VolumeControlRight,
    PgaLeft,
    PgaRight,
    PrimaryMicrophone,
    SecondaryMicrophone,
    AuxMicrophone,
    LdacToPrimaryHandset,
    LpcToPrimaryHandset,
    LdacToSecondaryHandset,
    LpcToSecondaryHandset,
    LeftPgaToPcOutput,
    RightPgaToPcOutput,
    LdacToSelectedSpeaker,
    LpcToSelectedSpeaker,
    RdacToUnselectedSpeaker,
    RpcToUnselectedSpeaker,
    PrimaryHandsetOutput,
    SecondaryHandsetOutput,
    CodecLineOutput,
    SelectedSpeakerOutput,
    UnselectedSpeakerOutput
}
