/*
 * Response data for one Opra configuration entry: id and name, sample-recording and Vocal
 * log-level settings, optional decibel gains for line, aux and Opra paths, optional mute, power,
 * 12V and relay switches, and a list of alerts. Every member is a public settable property with no
 * validation or logic.
 */
using DalveFen.Core.Services.ConfigService.Dtos;
using System.Collections.Generic;

namespace DalveFen.Core.Services.ConfigService.Responses;

public class GetOpraConfigResponse
{
    public int Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Non-nullable members start at 0 or false and strings at null when left unassigned.
    /// </summary>
    public bool IsAtaSampleRecordingEnabled { get; set; }
    public int AtaSampleRecordingFirstChannel { get; set; }
    public int AtaSampleRecordingChannelCount { get; set; }
    public int AtaSampleRecordingMaxSampleCount { get; set; }
    public bool IsVoipAgcSampleRecordingEnabled { get; set; }
    public int VoipAgcSampleRecordingChannel { get; set; }
    public bool IsVoipLecSampleRecordingEnabled { get; set; }
    public int VoipLecSampleRecordingChannel { get; set; }
    public bool IsVocalLogEnabled { get; set; }
    public string VocalLogAtaLevel { get; set; }
    public string VocalLogSipLevel { get; set; }
    public string VocalLogRtpLevel { get; set; }
    public string VocalLogMgcLevel { get; set; }
    public string VocalLogNetLevel { get; set; }
    public string VocalLogOmcLevel { get; set; }
    public string VocalLogPmpLevel { get; set; }
    /// <summary>
    /// Each gain is nullable, so null (no value) stays distinct from 0 dB; arithmetic on one needs
    /// a HasValue check or a fallback first.
    /// </summary>
    public int? LeftVolumeControlGainInDb { get; set; }
    public int? RightVolumeControlGainInDb { get; set; }
    public int? LeftPgaGainInDb { get; set; }
    public int? RightPgaGainInDb { get; set; }
    public int? LeftLineInGainInDb { get; set; }
    public int? RightLineInGainInDb { get; set; }
    public int? LeftDacToLineOutGainInDb { get; set; }
    public int? LeftDacToAuxGainInDb { get; set; }
    public int? LeftDacToOpraGainInDb { get; set; }
    public int? RightDacToLineOutGainInDb { get; set; }
    public int? RightDacToAuxGainInDb { get; set; }
    public int? RightDacToOpraGainInDb { get; set; }
    public int? LeftPgaToLineOutGainInDb { get; set; }
    public int? RightPgaToLineOutGainInDb { get; set; }
    public int? LeftLineOutGainInDb { get; set; }
    public int? RightLineOutGainInDb { get; set; }
    public int? AuxOutGainInDb { get; set; }
    public int? OpraOutGainInDb { get; set; }
    public int? AuxSpeakerGainInDb { get; set; }
    public int? OpraSpeakerGainInDb { get; set; }
    /// <summary>
    /// Tri-state switches: true, false, or null when the setting is absent; treating null as false
    /// is a choice the reader must make deliberately.
    /// </summary>
    public bool? IsAuxOutputMuted { get; set; }
    public bool? IsAuxOutputPowerEnabled { get; set; }
    public bool? IsOpraOutputMuted { get; set; }
    public bool? IsOpraOutputPowerEnabled { get; set; }
    public bool? IsOpra12V1Enabled { get; set; }
    public bool? IsOpra12V2Enabled { get; set; }
    public bool? IsOpra12V3Enabled { get; set; }
    public bool? IsRelay1Closed { get; set; }
    public bool? IsRelay2Closed { get; set; }

    /// <summary>
    /// Starts as an empty list, so enumerating Alerts after construction yields nothing instead of
    /// throwing, unless null is later assigned.
    /// </summary>
    public IEnumerable<AlertInfo> Alerts { get; set; } = new List<AlertInfo>();
}
