/*
 * Holds one snapshot of Opra audio gains: a level and a mute flag for each codec stage, plus two
 * levels with no mute flag. Every member is nullable, so an instance can carry only some of the
 * values, and an unset value stays null instead of reading as 0 or false.
 */
namespace DalveFen.Tester.Core.Services.Dtos;

public class OpraAudioGain : ICloneable
{
    public int? CodecVolumeControlLeft { get; set; }
    public bool? CodecVolumeControlLeftMuted { get; set; }
    public int? CodecVolumeControlRight { get; set; }
    public bool? CodecVolumeControlRightMuted { get; set; }
    public int? CodecPgaLeft { get; set; }
    public bool? CodecPgaLeftMuted { get; set; }
    public int? CodecPgaRight { get; set; }
    public bool? CodecPgaRightMuted { get; set; }
    public int? CodecLineLeftIn { get; set; }
    public bool? CodecLineLeftInMuted { get; set; }
    public int? CodecLineRightIn { get; set; }
    public bool? CodecLineRightInMuted { get; set; }
    public int? CodecLdacToLineOutLeft { get; set; }
    public bool? CodecLdacToLineOutLeftMuted { get; set; }
    public int? CodecLdacToAux { get; set; }
    public bool? CodecLdacToAuxMuted { get; set; }
    public int? CodecLdacToOpra { get; set; }
    public bool? CodecLdacToOpraMuted { get; set; }
    public int? CodecRdacToLineOutRight { get; set; }
    public bool? CodecRdacToLineOutRightMuted { get; set; }
    public int? CodecRdacToAux { get; set; }
    public bool? CodecRdacToAuxMuted { get; set; }
    public int? CodecRdacToOpra { get; set; }
    public bool? CodecRdacToOpraMuted { get; set; }
    public int? CodecLpgaToLineOutLeft { get; set; }
    public bool? CodecLpgaToLineOutLeftMuted { get; set; }
    public int? CodecRpgaToLineOutRight { get; set; }
    public bool? CodecRpgaToLineOutRightMuted { get; set; }
    public int? CodecLineOutLeft { get; set; }
    public bool? CodecLineOutLeftMuted { get; set; }
    public int? CodecLineOutRight { get; set; }
    public bool? CodecLineOutRightMuted { get; set; }
    public int? CodecAuxOutput { get; set; }
    public bool? CodecAuxOutputMuted { get; set; }
    public int? CodecOpraOutput { get; set; }
    public bool? CodecOpraOutputMuted { get; set; }
    /// <summary>
    /// Unlike every Codec level above, these two levels have no matching Muted property.
    /// </summary>
    public int? Max9768AuxSpeaker { get; set; }
    public int? Max9768OpraSpeaker { get; set; }

    /// <summary>
    /// MemberwiseClone makes a shallow copy. Every member is an int? or bool? value, so the clone
    /// shares no state with the original. Callers must cast the object result back to
    /// OpraAudioGain.
    /// </summary>
    public object Clone() => MemberwiseClone();
}
