using NLog;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Infrastructure.Vocal.Debounce;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Logger.Core.Services;
using vocal_tellaro_gateway;

namespace DalveFen.Infrastructure.Vocal
{
    public partial class BrivazoAdapter : VocalWrapper, IBrivazoAdapter, VocalWrapper.ICallback, IDisposable
    {
        #region Hardware ids

        private enum ClientChannel
        {
            RadioChannel,
            PhoneChannel
        }

        private enum Control
        {
            // inputs
            VOLUME_LEVEL_A = 1025,
            VOLUME_LEVEL_B,
            PUSH_BUTTON_A,
            PUSH_BUTTON_B,
            EXTERNAL_SENSE,
            FOOT_PEDAL_SELECTED_PTT_SENSE,
            FLYING_PEDALS_PTT,
            PRIMARY_HANDSET_PTT,
            SECONDARY_HANDSET_PTT,
            PHONE_OFFHOOK_STATUS,
            EXTERNAL_PHONE_OFFHOOK_STATUS,
            LCD_BUTTON_OK_PRESS,
            LCD_BUTTON_UP_PRESS,
            LCD_BUTTON_DOWN_PRESS,
            // Opra inputs
            BNC_INPUT_VOLUME,
            BNC_INPUT_IRQ,
            SWITCH_COUNT,
            INPUT_1_PRESENT,
            INPUT_2_PRESENT,
            // settings
            VOLUME_CONTROL_MIX = 2057,
            XFORMER_GAIN,
            XFORMER_4WIRE_GAIN,
            RING_DETECT_BALANCE,
            VOLUME_CONTROL
        }

        private enum TellaroCtrlLines
        {
            FIRST_HANDPIECE_ON_SELECTED_HOOK = 2062,
            SELECTED_ON_SELECTED_HOOK,
            SELECTED_ON_UNSELECTED_HOOK,
            OPRA_AUX_OUTPUT_MUTE,
            OPRA_PER_OUTPUT_MUTE,
            OPRA_PWR_EN,
            OPRA_PER_EN_1,
            OPRA_PER_EN_2,
            OPRA_PER_EN_3,
            OPRA_REL_EN_1,
            OPRA_REL_EN_2
        }

        private enum TellaroLedLines
        {
            SELECTED_RED_LED = 4097,
            SELECTED_GREEN_LED,
            UNSELECTED_RED_LED,
            UNSELECTED_GREEN_LED
        }

        private enum SpecControl
        {
            BRIVAZO_LED_E1_HANDSET_0 = 4106,
            BRIVAZO_LED_E1_HANDSET_1
        }

        private const int BRIVAZO_OUTPUT__AUX_MPR_EN = 2054;

        private const int BRIVAZO_LED__BRIVAZO_G = 4102;
        private const int BRIVAZO_LED__SPARE_R = 4103;
        private const int BRIVAZO_LED__SPARE_G = 4104;
        private const int BRIVAZO_LED__LCD_BACKLIGHT = 4105;

        private const int BRIVAZO_GAIN__AIC3106_UNSELECTED_OUT = 534; // codec gains are 512 + n, n up to the unselected speaker output
        private const int BRIVAZO_GAIN__TPA0712_PRIMARY_HANDSET = 535;
        private const int BRIVAZO_GAIN__TPA0712_SECONDARY_HANDSET = 536;
        private const int BRIVAZO_GAIN__TPA0712_LINE_OUT = 537;
        private const int BRIVAZO_GAIN__TPA0712_AUX = 538;
        private const int BRIVAZO_GAIN__MAX9768_SEL_SPK = 539;
        private const int BRIVAZO_GAIN__MAX9768_UNS_SPK = 540;

        private const int EVENT__SPEECH_GAIN_CHANGE = 1;
        private const int EVENT__DEV_CMD_RECONFIGURE = 2;
        private const int EVENT__DEV_CMD_OFF_HOOK = 3;
        private const int EVENT__DEV_CMD_ON_HOOK = 4;
        private const int EVENT__IPBX_RSP_VOIP_CALL_START = 5;

        private const int VOCAL_STATUS_CONTROL_CHANGED = 1;
        private const int VOCAL_STATUS_CHANNEL_STARTUP_COMPLETE = 2;
        private const int VOCAL_STATUS_CHANNEL_CONNECTED = 3;
        private const int VOCAL_STATUS_CHANNEL_DISCONNECTED = 4;
        private const int VOCAL_STATUS_SIP_REGISTRATION = 5;

        private const int VocalSdkMuteValue = -100;
        private const string VOCAL_AGC_SAMPLE_RECORDING_FILE = "agc_rx.pcm";

        #endregion

        #region Fields

        private readonly ILoggingService _loggingService;
        private readonly object _lockObj = new object();
        private readonly int _timeout = 1000;

        private bool _isSdkInitialized;
        private bool _isVocalDebuggingEnabled;
        private bool _disposedValue;
        private BoardInfo _boardInfo = new BoardInfo();
        private InitInfo _initInfo;
        private int _channelCount;
        private int _conferenceSelectedChannel = -1;
        private int _minRtpDecodeGainValue;
        private int _maxRtpDecodeGainValue;
        private int _rtpEncodeGainValue;

        private bool _blinkOn;
        private global::System.Timers.Timer _errorTimer;
        private global::System.Timers.Timer _audioPowerTimer;

        private bool _primaryHandsetPttStatus;
        private bool _secondaryHandsetPttStatus;
        private bool _auxPttStatus;
        private bool _footPedalPttStatus;
        private bool _primaryHandsetPttDebouncedStatus;
        private bool _secondaryHandsetPttDebouncedStatus;
        private bool _auxPttDebouncedStatus;
        private bool _footPedalPttDebouncedStatus;
        private readonly Debouncer _primaryHandsetPttDebounceFilter = new Debouncer();
        private readonly Debouncer _secondaryHandsetPttDebounceFilter = new Debouncer();
        private readonly Debouncer _auxPttDebounceFilter = new Debouncer();
        private readonly Debouncer _footPedalPttDebounceFilter = new Debouncer();

        #endregion

        #region Events

        public event Action<int> OnSelectedVolumeChanged = delegate { };
        public event Action<int> OnUnselectedVolumeChanged = delegate { };
        public event Action<int> OnAuxVolumeChanged = delegate { };
        public event Action<bool> OnSelectedButtonChanged = delegate { };
        public event Action<bool> OnUnselectedButtonChanged = delegate { };
        public event Action<bool> OnFootPedalDetected = delegate { };
        public event Action<bool> OnFootPedalPttChanged = delegate { };
        public event Action<bool> OnAuxPttChanged = delegate { };
        public event Action<bool> OnPrimaryHandsetPttChanged = delegate { };
        public event Action<bool> OnSecondaryHandsetPttChanged = delegate { };
        public event Action<bool> OnPrimaryHandsetHookStateChanged = delegate { };
        public event Action<bool> OnSecondaryHandsetHookStateChanged = delegate { };
        public event Action<bool> OnAuxButtonChanged = delegate { };
        public event Action<bool> OnOpraSwitchChanged = delegate { };
        public event Action<bool> OnInput1Detected = delegate { };
        public event Action<bool> OnInput2Detected = delegate { };
        public event Action<bool> OnLcdCenterButtonChanged = delegate { };
        public event Action<bool> OnLcdUpButtonChanged = delegate { };
        public event Action<bool> OnLcdDownButtonChanged = delegate { };
        public event Action<AudioPowerLevel> OnAudioPowerLevelChanged = delegate { };
        public event Action<int> OnChannelConnect = delegate { };
        public event Action<int> OnChannelDisconnect = delegate { };
        public event Action<int, SipRegistrationEventType> OnChannelSipRegistration = delegate { };

        #endregion

        public BrivazoAdapter(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        #region Public methods

        public Task<ErrorType> Initialize(InitInfo info)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (!lockTaken)
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
                if (info == null) return Task.FromResult(Exit(ErrorType.WrongParameter));

                StopErrorTimer();
                StopAudioPowerTimer();
                _initInfo = info;
                _minRtpDecodeGainValue = info.MinRtpDecodeGain;
                _maxRtpDecodeGainValue = info.MaxRtpDecodeGain;
                _rtpEncodeGainValue = info.RtpEncodeGain;
                _isVocalDebuggingEnabled = info.IsVocalLogEnabled;

                SetCallback(this);
                if (!VocalSystemStartup())
                {
                    AddToLog(LogLevel.Error, "Vocal SDK failed to start");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }
                _isSdkInitialized = true;
                _channelCount = GetChannelCount();
                _conferenceSelectedChannel = -1;
                AddToLog(LogLevel.Info, $"Vocal SDK {GetVocalSdkVersion()} started, channels:{_channelCount}");

                var result = ConfigureAudioSettings(info);
                result &= ConfigureVoipAgcSampleAudioRecording(info);
                if (info.IsAtaSampleRecordingEnabled)
                    result &= UpdateRecordChannelCount(info.AtaSampleRecordingFirstChannel, info.AtaSampleRecordingChannelCount);
                result &= ConfigureRuntimeParameters();
                ConferenceInit();
                if (info.IsAudioPowerMeasurementEnabled)
                    StartAudioPowerTimer(1000);

                if (!result)
                {
                    AddToLog(LogLevel.Error, "Failed to configure Vocal SDK");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }
                AddToLog(LogLevel.Info, "Vocal SDK initialized");
                return Task.FromResult(Exit(ErrorType.Success));
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lockObj);
                }
            }
        }

        public Task<ErrorType> UnInitialize()
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (!lockTaken)
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
                StopAudioPowerTimer();
                StopErrorTimer();
                var result = VocalSystemShutdown();
                _isSdkInitialized = false;
                AddToLog(result ? LogLevel.Info : LogLevel.Error, $"Vocal SDK un-initialized:{result}");
                return Task.FromResult(Exit(result ? ErrorType.Success : ErrorType.VocalSdkError));
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lockObj);
                }
            }
        }

        public void SetBoardInfo(BoardInfo boardInfo)
        {
            _boardInfo = boardInfo;
            AddToLog(LogLevel.Info, $"Board {boardInfo?.Id} {boardInfo?.Name}, Opra:{boardInfo?.IsOpra}");
        }

        public string GetVocalSdkVersion()
        {
            return $"{GetIntParameter(Symlist.major_version, 0)}.{GetIntParameter(Symlist.minor_version, 0)}";
        }

        /// <summary>
        /// The server cannot be reached: the board's LEDs blink the error (the SDK is started for it if it is not yet)
        /// </summary>
        public Task<ErrorType> ServerConnectionFailure()
        {
            if (!_isSdkInitialized)
            {
                SetCallback(this);
                _isSdkInitialized = VocalSystemStartup();
                if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.VocalSdkError));
            }
            AddToLog(LogLevel.Error, "Server connection failure");
            StopErrorTimer();
            StartErrorTimer(500);
            return Task.FromResult(Exit(ErrorType.Success));
        }

        #endregion

        #region Private methods

        private void AddToLog(LogLevel level, string message)
        {
            _loggingService.AddToLog(this, level, message);
        }

        private void LogFileShutdown()
        {
            AddToLog(LogLevel.Info, "Vocal log file shut down");
            LogManager.Flush();
        }

        #endregion

        #region VocalWrapper.ICallback

        public void FormattedPrintRoutine(string str)
        {
            if (_isVocalDebuggingEnabled)
                AddToLog(LogLevel.Debug, $"Vocal: {str?.TrimEnd()}");
        }

        public void TimerTick(int tick_cnt)
        {
            PrimaryHandsetPttDebounce();
            SecondaryHandsetPttDebounce();
            AuxPttDebounce();
            FootPedalPttDebounce();
        }

        void VocalWrapper.ICallback.ReportStatus(int channel, int status, int svalue)
        {
            try
            {
                switch (status)
                {
                    case VOCAL_STATUS_CONTROL_CHANGED:
                        if (_boardInfo.IsOpra) HandleOpraControlChanged(svalue);
                        else HandleBrivazoControlChanged(svalue);
                        break;
                    case VOCAL_STATUS_CHANNEL_STARTUP_COMPLETE:
                        if (_initInfo != null) HandleChannelStartupCompleteEvent(channel, svalue);
                        break;
                    case VOCAL_STATUS_CHANNEL_CONNECTED:
                        HandleChannelConnectEvent(channel, status, svalue);
                        break;
                    case VOCAL_STATUS_CHANNEL_DISCONNECTED:
                        HandleChannelDisconnectEvent(channel, svalue);
                        break;
                    case VOCAL_STATUS_SIP_REGISTRATION:
                        HandleChannelSipRegistrationEvent(channel, svalue);
                        break;
                    default:
                        AddToLog(LogLevel.Trace, $"Vocal status {status} channel {channel} value {svalue}");
                        break;
                }
            }
            catch (Exception ex) // must not reach the native caller
            {
                AddToLog(LogLevel.Error, $"Failed to handle Vocal status {status} channel {channel}: {ex.Message}");
            }
        }

        public SipResponse MessageReceive(int channel, MessageInfo info)
        {
            AddToLog(LogLevel.Trace, $"Message received on channel {channel} from {info?.RemoteAddress}");
            return new SipResponse { Status = 200, ReasonPhrase = "OK" };
        }

        public void MessageResponse(int channel, string call_id, uint cseq, SipResponse response)
        {
            AddToLog(LogLevel.Trace, $"Message response on channel {channel} call id {call_id} cseq {cseq}: {response?.Status} {response?.ReasonPhrase}");
        }

        public void NewSipMessage(int channel, string message, int direction)
        {
            AddToLog(LogLevel.Trace, $"Sip message on channel {channel} direction {direction}: {message}");
        }

        public string NewSipCallId(int channel, string call_id, int request_method)
        {
            return call_id ?? "";
        }

        public void NewSipCall(int channel, string dial_string)
        {
            AddToLog(LogLevel.Trace, $"New sip call on channel {channel}: {dial_string}");
        }

        public void TcpDisconnect(int channel, int request_method, string call_id, int provider_index, bool local_disconnect)
        {
            AddToLog(LogLevel.Trace, $"Sip TCP disconnect on channel {channel} call id {call_id} provider {provider_index} local {local_disconnect}");
        }

        public void ConfigOverride()
        {
        }

        public int RandomBits(byte[] bytes)
        {
            global::System.Security.Cryptography.RandomNumberGenerator.Fill(bytes);
            return bytes.Length;
        }

        #endregion
    }
}
