/*
 * Opra codec gain stages numbered 0 to 18, with Invalid as the default. The 18 stages follow the
 * order of OpraAudioGain's Codec level properties.
 */
namespace DalveFen.Tester.Core.Services.Dtos;

public enum OpraCodecGain
{
    Invalid,
    VolumeControlLeft,
    VolumeControlRight,
    PgaLeft,
    PgaRight,
    LineLeftIn,
    LineRightIn,
    LdacToLineOutLeft,
    LdacToAux,
    LdacToOpra,
    RdacToLineOutRight,
    RdacToAux,
    RdacToOpra,
    LpgaToLineOutLeft,
    RpgaToLineOutRight,
    LineOutLeft,
    LineOutRight,
    AuxOut,
    OpraOut
}
