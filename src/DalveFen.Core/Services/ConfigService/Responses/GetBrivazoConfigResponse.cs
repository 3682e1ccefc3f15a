/*
 * Response data for one configuration entry: id and name, VoipAgc settings with built-in defaults,
 * plain integer gains, sample-recording and Vocal log-level settings, many optional decibel gains,
 * a bias voltage, an aux power flag and an Op object. Every member is a public settable property,
 * so any code can fill or overwrite it. The class holds no logic and checks no ranges, so nothing
 * stops a negative or out-of-range gain or channel from being stored.
 */
using DalveFen.Core.Services.ConfigService.Dtos;
using DalveFen.Infrastructure.Vocal.Dtos;

namespace DalveFen.Core.Services.ConfigService.Responses;

public class GetBrivazoConfigResponse
{
    public int Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// If left unassigned, these five keep false, 2, 7, 40 and 25; every other non-nullable number
    /// starts at 0, each bool at false and each string at null.
    /// </summary>
    public bool IsVoipAgcEnabled { get; set; } = false;
    public int VoipAgcCenterShiftLevel { get; set; } = 2;
    public int VoipAgcExponentMaxValue { get; set; } = 7;
    public int VoipAgcSilenceThresholdValue { get; set; } = 40;
    public int VoipAgcSilenceHangoverValue { get; set; } = 25;
    public int ActiveIpbxVoiceTxGain { get; set; }
    public int ActiveIpbxVoiceRxGain { get; set; }
    public int InactiveIpbxVoiceRxGain { get; set; }
    public int RtpEncodeGain { get; set; }
    public int MinRtpDecodeGain { get; set; }
    public int MaxRtpDecodeGain { get; set; }
    /// <summary>
    /// Recording flags, channel numbers and counts are independent values; nothing here ties a
    /// channel count to its enable flag or checks a first channel against the count.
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
    /// These gains are nullable, so null (no value supplied) stays distinct from a real 0 dB; a
    /// reader must check HasValue or supply a fallback before using one in arithmetic.
    /// </summary>
    public int? LeftVolumeControlGainInDb { get; set; }
    public int? RightVolumeControlGainInDb { get; set; }
    public int? LeftPgaGainInDb { get; set; }
    public int? RightPgaGainInDb { get; set; }
    public int? HandsetMicInGainInDb { get; set; }
    public int? HeadsetMicGainInDb { get; set; }
    public int? AuxMicInGainInDb { get; set; }
    public int? LeftDacToHandsetGainInDb { get; set; }
    public int? LeftPcToHandsetGainInDb { get; set; }
    public int? LeftDacToHeadsetGainInDb { get; set; }
    public int? LeftPcToHeadsetGainInDb { get; set; }
    public int? LeftPgaToPcOutGainInDb { get; set; }
    public int? RightPgaToPcOutGainInDb { get; set; }
    public int? LeftDacToActiveSpeakerGainInDb { get; set; }
    public int? LeftPcToActiveSpeakerGainInDb { get; set; }
    public int? RightDacToInactiveSpeakerGainInDb { get; set; }
    public int? RightPcToInactiveSpeakerGainInDb { get; set; }
    public int? HandsetOutGainInDb { get; set; }
    public int? HeadsetOutGainInDb { get; set; }
    public int? MonoOutGainInDb { get; set; }
    public int? ActiveSpeakerOutGainInDb { get; set; }
    public int? InactiveSpeakerOutGainInDb { get; set; }
    public int? ActiveSpeakerGainInDb { get; set; }
    public int? InactiveSpeakerGainInDb { get; set; }
    public int? LineOutGainInDb { get; set; }
    public int? AuxGainInDb { get; set; }
    public int? HandsetGainInDb { get; set; }
    public int? HeadsetGainInDb { get; set; }
    /// <summary>
    /// Also nullable, so an absent bias voltage or aux power flag can be told apart from a set
    /// value.
    /// </summary>
    public MicBiasVoltage? MicBiasVoltage { get; set; }
    public bool? IsAuxMicPowerEnabled { get; set; }
    /// <summary>
    /// Created when the object is built, so Op is non-null after construction; it becomes null only
    /// if some code assigns null to it.
    /// </summary>
    public OpResource Op { get; set; } = new OpResource();
}
