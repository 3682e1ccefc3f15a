/*
 * Describes one SIP resource: account and server settings, channel and operator ids, per-resource
 * gains and volume state, selection and conference flags, and live channel, registration and alarm
 * state. Strings default to empty rather than null, and UDP transport with a 120-second
 * re-registration interval is preset.
 */
using NLog;
using DalveFen.Infrastructure.Audio.Dtos;
using DalveFen.Logger;

namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public class SipResourceInfo
    {

         #region Ctor

        #endregion

        #region Properties



        public string DisplayName { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "SIP_PASSWORD_PLACEHOLDER";
        public string AuthenticationName { get; set; } = "";
        public string SipServer { get; set; } = "";
        public SipProviderTransportType TransportType { get; set; } = SipProviderTransportType.Udp;
        public int SipServerReRegistrationIntervalInSeconds { get; set; } = 120;
        public string Domain { get; set; } = "";
        public string ProxyDomain { get; set; } = "";
        public string RegisterDomain { get; set; } = "";
        public string ConferenceAddress { get; set; } = "";
        /// <summary>
        /// Ids, gains and volume values have no initializer and start at 0.
        /// </summary>
        public int ChannelId { get; set; }
        public int StateId { get; set; }
        public int OpId { get; set; }
        public int OpResourceId { get; set; }
        public int CimResourceId { get; set; }
        public int CimResourceTypeId { get; set; }
        public bool AutoMuteSelectedAudio { get; set; }
        public int VoiceTxGain { get; set; }
        public int VoiceRxGain { get; set; }
        public int SelectedRtpDecodeGain { get; set; }
        public int UnselectedRtpDecodeGain { get; set; }
        public int SelectedVolumeLevel { get; set; }
        public bool IsSelectedVolumeMuted { get; set; }
        public int UnselectedVolumeLevel { get; set; }
        public bool IsUnselectedVolumeMuted { get; set; }
        public int MinSelectedVolumeLevel { get; set; }
        public int MinUnselectedVolumeLevel { get; set; }
        public bool IsSelected { get; set; }
        public bool IsUnselected { get; set; }
        public bool IsInConference { get; set; }

        public int CurrentState { get; set; }
        /// <summary>
        /// Both status fields start at Invalid until a channel or registration event sets them.
        /// </summary>
        public ChannelState ChannelStatus { get; set; } = ChannelState.Invalid;
        public SipRegistrationEventType SipRegistrationStatus { get; set; } = SipRegistrationEventType.Invalid;
        /// <summary>
        /// Each instance gets its own AlarmInfo objects, so alarms are not shared between
        /// resources; the ids beside them start at 0.
        /// </summary>
        public AlarmInfo Alarm { get; set; } = new AlarmInfo();

        public int AlarmId {get;set;}


        public AlarmInfo DtmfAlarm { get; set; } = new AlarmInfo();

        public int DtmfAlarmId { get; set; }

        #endregion
    }
}
