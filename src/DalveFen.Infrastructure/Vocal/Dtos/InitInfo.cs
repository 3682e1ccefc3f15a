/*
 * Carries the full startup configuration for the vocal layer: node and operator identity, SIP
 * ports and credentials, codec and amplifier gains in dB, volume levels, sample recording and
 * logging options, AGC tuning, output power and relay states, alarms, and the list of SIP
 * resources. Properties without an initializer start at zero, false or null; the rest carry the
 * defaults noted below. Nested objects and lists are created with each instance, so they are
 * non-null unless a caller assigns null.
 */
using System.Collections.Generic;
using DalveFen.Infrastructure.Audio.Dtos;

namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public class InitInfo
    {
        #region Ctor

        #endregion

        #region Properties

        public int BrivazoId { get; set; }
        public int OpraId { get; set; }
        public string BrivazoName { get; set; }
        public string OpraName { get; set; }
        public int OpId { get; set; }
        public string OpName { get; set; }
        /// <summary>
        /// Both SIP ports default to 5060, the standard SIP port.
        /// </summary>
        public int LocalSipPort { get; set; } = 5060;
        public int RemoteSipPort { get; set; } = 5060;
        /// <summary>
        /// Low and high thread priorities both start at 50.
        /// </summary>
        public int SystemThreadPriorityLow { get; set; } = 50;
        public int SystemThreadPriorityHigh { get; set; } = 50;

        public int ActiveIpbxVoiceTxGain { get; set; }
        public int ActiveIpbxVoiceRxGain { get; set; }
        public int InactiveIpbxVoiceRxGain { get; set; }
        public int RtpEncodeGain { get; set; }
        public int MinRtpDecodeGain { get; set; }
        public int MaxRtpDecodeGain { get; set; }
        public string SipServerUrl { get; set; }
        public string SipPassword { get; set; }
        public bool IsAudioPowerMeasurementEnabled { get; set; }
        public int HandsetMicInGainInDb { get; set; }
        public int HeadsetMicGainInDb { get; set; }
        public int AuxMicInGainInDb { get; set; }
        public int LeftPcToHandsetGainInDb { get; set; }
        public int LeftPcToHeadsetGainInDb { get; set; }
        public int LeftPgaToPcOutGainInDb { get; set; }
        public int RightPgaToPcOutGainInDb { get; set; }
        public int LeftDacToActiveSpeakerGainInDb { get; set; }
        public int LeftPcToActiveSpeakerGainInDb { get; set; }
        public int RightDacToInactiveSpeakerGainInDb { get; set; }
        public int RightPcToInactiveSpeakerGainInDb { get; set; }
        public int HandsetOutGainInDb { get; set; }
        public int HeadsetOutGainInDb { get; set; }
        public int MonoOutGainInDb { get; set; }
        public int ActiveSpeakerOutGainInDb { get; set; }
        public int InactiveSpeakerOutGainInDb { get; set; }
        public int ActiveSpeakerGainInDb { get; set; }
        public int InactiveSpeakerGainInDb { get; set; }
        public int LineOutGainInDb { get; set; }
        public int AuxGainInDb { get; set; }
        public int HandsetGainInDb { get; set; }
        public int HeadsetGainInDb { get; set; }
        public int SelectedVolumeLevel { get; set; }
        public bool IsSelectedVolumeMuted { get; set; }
        public int UnselectedVolumeLevel { get; set; }
        public bool IsUnselectedVolumeMuted { get; set; }
        public int MinSelectedVolumeLevel { get; set; }
        public int MinUnselectedVolumeLevel { get; set; }

        /// <summary>
        /// ATA recording covers a channel range with a sample cap, while the VoIP AGC and LEC
        /// recordings take one channel each; all start disabled.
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

        /// <summary>
        /// Per-module log level names, null unless set; IsVocalLogEnabled starts false.
        /// </summary>
        public string VocalLogAtaLevel { get; set; }
        public string VocalLogSipLevel { get; set; }
        public string VocalLogRtpLevel { get; set; }
        public string VocalLogMgcLevel { get; set; }
        public string VocalLogNetLevel { get; set; }
        public string VocalLogOmcLevel { get; set; }
        public string VocalLogPmpLevel { get; set; }


        /// <summary>
        /// VoIP AGC starts disabled but with tuning already set: center shift 2, exponent max 7,
        /// silence threshold 40, silence hangover 25.
        /// </summary>
        public bool IsVoipAgcEnabled { get; set; } = false;
        public int VoipAgcCenterShiftLevel { get; set; } = 2;
        public int VoipAgcExponentMaxValue { get; set; } = 7;
        public int VoipAgcSilenceThresholdValue { get; set; } = 40;
        public int VoipAgcSilenceHangoverValue { get; set; } = 25;
        /// <summary>
        /// Codec path defaults: both volume controls -6 dB, left PGA 10 dB, right PGA 20 dB, and
        /// DAC to handset and headset -12 dB.
        /// </summary>
        public int LeftVolumeControlGainInDb { get; set; } = -6;
        public int RightVolumeControlGainInDb { get; set; } = -6;
        public int LeftPgaGainInDb { get; set; } = 10;
        public int RightPgaGainInDb { get; set; } = 20;
        public int LeftDacToHandsetGainInDb { get; set; } = -12;
        public int LeftDacToHeadsetGainInDb { get; set; } = -12;

        /// <summary>
        /// The line-in, line-out, aux and Opra gains from here on have no initializer and start at
        /// 0.
        /// </summary>
        public int LeftLineInGainInDb { get; set; }
        public int RightLineInGainInDb { get; set; }

        public int LeftDacToLineOutGainInDb { get; set; }
        public int LeftDacToAuxGainInDb { get; set; }
        public int LeftDacToOpraGainInDb { get; set; }
        public int RightDacToLineOutGainInDb { get; set; }
        public int RightDacToAuxGainInDb { get; set; }
        public int RightDacToOpraGainInDb { get; set; }
        public int LeftPgaToLineOutGainInDb { get; set; }
        public int RightPgaToLineOutGainInDb { get; set; }
        public int LeftLineOutGainInDb { get; set; }
        public int RightLineOutGainInDb { get; set; }

        public int AuxOutGainInDb { get; set; }
        public int OpraOutGainInDb { get; set; }
        public int AuxSpeakerGainInDb { get; set; }
        public int OpraSpeakerGainInDb { get; set; }
        /// <summary>
        /// Output mute, power, Opra 12 V and relay flags all start false.
        /// </summary>
        public bool IsAuxOutputMuted { get; set; }
        public bool IsAuxOutputPowerEnabled { get; set; }
        public bool IsOpraOutputMuted { get; set; }
        public bool IsOpraOutputPowerEnabled { get; set; }
        public bool IsOpra12V1Enabled { get; set; }
        public bool IsOpra12V2Enabled { get; set; }
        public bool IsOpra12V3Enabled { get; set; }
        public bool IsRelay1Closed { get; set; }
        public bool IsRelay2Closed { get; set; }

        /// <summary>
        /// Mic bias defaults to V2p2 and aux mic power to on.
        /// </summary>
        public MicBiasVoltage MicBiasVoltage { get; set; } = MicBiasVoltage.V2p2;
        public bool IsAuxMicPowerEnabled { get; set; } = true;
        public List<AlarmInfo> RemoteAlarms { get; set; } = new List<AlarmInfo>();
        /// <summary>
        /// The default HandsetInfo has both off-hook mute flags set.
        /// </summary>
        public HandsetInfo HandsetInfo { get; set; } = new HandsetInfo();
        public AlarmInfo EmailAlert { get; set; } = new AlarmInfo();
        /// <summary>
        /// ALSA defaults: 128 ms buffer depth, 64 ms cushion, mixer enabled.
        /// </summary>
        public AlsaInfo AlsaInfo { get; set; } = new AlsaInfo
        {
            BufferCushionInMilliseconds = 64,
            BufferDepthInMilliseconds = 128,
            IsAlsaMixerEnabled = true
        };
        /// <summary>
        /// BrivazoAdapter.GetSipResources returns this list as is, so its entries are what the
        /// adapter reports.
        /// </summary>
        public List<SipResourceInfo> SipServerInfos { get; set; } = new List<SipResourceInfo>();

        #endregion
    }
}
