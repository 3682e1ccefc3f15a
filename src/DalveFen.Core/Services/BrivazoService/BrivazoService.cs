/*
 * Sets up and initializes the audio hardware service for either a Brivazo or an Opra board. The
 * constructor stores the injected services and reads the board info once. It reads three boolean
 * flags from configuration and creates default state and helper objects. It subscribes handlers to
 * events from the alarm service (non-Opra boards only), the message service, the adapter and the
 * front panel. Initialize picks a start-up path from the board type. The Brivazo path sends the
 * init info to the adapter, reads back the input states, then applies GPIO, routing, gains,
 * starting volumes and alarm setup in a fixed order, and sets the initialized flag only at its
 * end.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.Extensions.Configuration;
using NLog;
using DalveFen.Core.Services.AlarmService;
using DalveFen.Core.Services.DownloadService;
using DalveFen.Core.Services.DownloadService.Dtos;
using DalveFen.Core.Services.FrontPanelService;
using DalveFen.Core.Services.MessageService;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Core.Services.BrivazoService.Dtos;
using DalveFen.Core.Services.BrivazoService.HandsetVolume;
using DalveFen.Core.Services.BrivazoService.MasterGain;
using DalveFen.Core.Services.BrivazoService.MasterLed;
using DalveFen.Core.Services.BrivazoService.MasterVolume;
using DalveFen.Core.Services.RecordingService;
using DalveFen.Core.Services.RemoteAlarmService;
using DalveFen.Core.Services.RemoteAlarmService.Dtos;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Infrastructure.Vocal;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Logger.Core.Services;
using DalveFen.Tester.Core.Services.Dtos;
using DalveFen.Tester.Core.Services.MessageHubService;

namespace DalveFen.Core.Services.BrivazoService;

public partial class BrivazoService : IBrivazoService
{
    /// <summary>
    /// The constructor dereferences most of these right away, by subscribing to their events or
    /// calling them, so each one it touches must be non-null when the service is built.
    /// </summary>
    private readonly IBrivazoAdapter _brivazoAdapter;
    private readonly IMessageHubService _messageHubService;
    private readonly IMessageService _messageService;
    private readonly ILoggingService _loggingService;
    private readonly IConfiguration _configuration;
    private readonly IAlarmService _alarmService;
    private readonly IFrontPanelService _frontPanelService;
    private readonly IRecordingService _recordingService;
    private readonly ISystemAdapter _systemAdapter;
    private readonly IDownloadService _downloadService;
    private readonly IRemoteAlarmService _remoteAlarmService;

    /// <summary>
    /// Each master volume object raises OnDebounceTimerElapsed, which goes to its own handler;
    /// InitializeBrivazo later sets the update frequency and minimum level on the selected and
    /// unselected objects, but not on the aux one.
    /// </summary>
    private readonly SelectedMasterVolume _selectedMasterVolume;
    private readonly UnselectedMasterVolume _unselectedMasterVolume;
    private readonly AuxMasterVolume _auxMasterVolume;

    /// <summary>
    /// The LED and gain helpers are built with no arguments and are not configured by the code
    /// here.
    /// </summary>
    private readonly SelectedMasterLed _selectedMasterLed;
    private readonly UnselectedMasterLed _unselectedMasterLed;
    private readonly AuxMasterLed _auxMasterLed;

    private readonly SelectedMasterGain _selectedMasterGain;
    private readonly UnselectedMasterGain _unselectedMasterGain;
    private readonly AuxMasterGain _auxMasterGain;

    /// <summary>
    /// Three separate HandsetGain instances keep the primary, secondary and aux gain state apart.
    /// </summary>
    private readonly HandsetGain _primaryHandsetGain;
    private readonly HandsetGain _secondaryHandsetGain;
    private readonly HandsetGain _auxHandsetGain;
    /// <summary>
    /// Set once from configuration; it stays false when the key is missing or does not parse as a
    /// bool.
    /// </summary>
    private readonly bool _isTrackingHandsetOutputGainsBasedOnMasterVolumeSettingEnabled;

    // ReSharper disable once PrivateFieldCanBeConvertedToLocalVariable
    private LedStatus _ledStatus;
    /// <summary>
    /// State objects are created in the constructor so they are non-null before Initialize;
    /// InitializeBrivazo replaces _brivazoAudioGain with a fresh instance.
    /// </summary>
    private OutputStatus _outputStatus;
    private BrivazoAudioGain _brivazoAudioGain;
    private OpraAudioGain _opraAudioGain;
    private AudioLevel _audioLevel;
    private IpbxGain _ipbxGain;
    /// <summary>
    /// The route arrays have fixed sizes, 11 for Brivazo and 7 for Opra, and every element is null
    /// until something assigns it.
    /// </summary>
    private AudioRouteBrivazo[] _audioRouteBrivazo;
    private AudioRouteOpra[] _audioRouteOpra;
    private InitInfo _initInfo;
    private System.Timers.Timer _debugTimer;

    /// <summary>
    /// Default bias used unless InitializeBrivazo gets a positive value from
    /// GetMicrophoneBiasValue.
    /// </summary>
    private int _micBias = 25;

    private readonly bool _isDebugResourcesEnabled;
    /// <summary>
    /// Becomes true only on the last step of a successful InitializeBrivazo; it stays false if
    /// adapter initialization fails.
    /// </summary>
    private bool _isVocalSdkInitialized;
    private readonly bool _isRadioSipConferencingForever;
    /// <summary>
    /// Read once in the constructor; IsOpra decides both the alarm subscriptions and the
    /// initialization path.
    /// </summary>
    private readonly BoardInfo _boardInfo;

    public BrivazoService(IConfiguration configuration,
        IBrivazoAdapter brivazoAdapter,
        IMessageHubService messageHubService,
        IMessageService messageService,
        ILoggingService loggingService,
        IAlarmService alarmService,
        IFrontPanelService frontPanelService,
        IRecordingService recordingService,
        ISystemAdapter systemAdapter,
        IDownloadService downloadService,
        IRemoteAlarmService remoteAlarmService)
    {
        _brivazoAdapter = brivazoAdapter;
        _messageHubService = messageHubService;
        _loggingService = loggingService;
        _configuration = configuration;
        _frontPanelService = frontPanelService;
        _recordingService = recordingService;
        _systemAdapter = systemAdapter;
        _downloadService = downloadService;
        _remoteAlarmService = remoteAlarmService;
        // Board info has to be read here, before the IsOpra check below and before it is passed to
        // the adapter.
        _boardInfo = _systemAdapter.GetBoardInfo();

        _alarmService = alarmService;
        // Alarm start, stop and cancel handlers are attached only when the board is not an Opra.
        if (!_boardInfo.IsOpra)
        {
            _alarmService.OnAlarmStarted += HandleAlarmStarted;
            _alarmService.OnAlarmStopped += HandleAlarmStopped;
            _alarmService.OnAlarmCancelled += HandleAlarmCancelled;
        }

        // Debug flag
        if (bool.TryParse(_configuration["Debug:IsDebugResourcesEnabled"], out var areDebugResourcesEnabled))
            _isDebugResourcesEnabled = areDebugResourcesEnabled;

        // Track handset output gains based on master volume flag
        if (bool.TryParse(_configuration["System:Audio:IsTrackingHandsetOutputGainsBasedOnMasterVolumeSettingEnabled"], out var isTrackingHandsetOutputGainsBasedOnMasterVolumeSettingEnabled))
            _isTrackingHandsetOutputGainsBasedOnMasterVolumeSettingEnabled = isTrackingHandsetOutputGainsBasedOnMasterVolumeSettingEnabled;

        // Radio SIP conferencing forever
        if (bool.TryParse(_configuration["System:IsRadioSipConferencingForever"], out var isRadioSipConferencingForever))
            _isRadioSipConferencingForever = isRadioSipConferencingForever;

        // These handlers are attached in the constructor, so they can run before Initialize has
        // stored _initInfo.
        _messageService = messageService;
        _messageService.OnOpTransitionsReceived += HandleOpTransitions;
        _messageService.OnOpVolumeChangedReceived += HandleOpVolumeChange;
        _messageService.OnConnected += HandleSignalRConnected;
        _messageService.OnLinkedOpDisconnectedReceived += HandleLinkedOpDisconnected;
        _messageService.OnStartEmailAlertReceived += HandleStartEmailAlert;
        _messageService.OnStopEmailAlertReceived += HandleStopEmailAlert;
        _messageService.OnStartAlert += HandleStartAlert;
        _messageService.OnStopAlert += HandleStopAlert;

        // Defaults that keep the state fields non-null before any initialization runs.
        _ledStatus = new LedStatus();
        _outputStatus = new OutputStatus();
        _brivazoAudioGain = new BrivazoAudioGain();
        _opraAudioGain = new OpraAudioGain();
        _audioLevel = new AudioLevel();
        _ipbxGain = new IpbxGain();
        // Both arrays are sized up front; the Brivazo routes used at start-up come from
        // CreateBrivazoAudioRoutes.
        _audioRouteBrivazo = new AudioRouteBrivazo[11];
        _audioRouteOpra = new AudioRouteOpra[7];

        // Each volume object gets the logging service, and its debounce event is routed to a
        // handler for that output.
        _selectedMasterVolume = new SelectedMasterVolume(loggingService);
        _selectedMasterVolume.OnDebounceTimerElapsed += SelectedMasterVolumeDebounceTimerElapsed;

        _unselectedMasterVolume = new UnselectedMasterVolume(loggingService);
        _unselectedMasterVolume.OnDebounceTimerElapsed += UnselectedMasterVolumeDebounceTimerElapsed;

        _auxMasterVolume = new AuxMasterVolume(loggingService);
        _auxMasterVolume.OnDebounceTimerElapsed += AuxMasterVolumeDebounceTimerElapsed;

        _selectedMasterLed = new SelectedMasterLed();
        _unselectedMasterLed = new UnselectedMasterLed();
        _auxMasterLed = new AuxMasterLed();
        _selectedMasterGain = new SelectedMasterGain();
        _unselectedMasterGain = new UnselectedMasterGain();
        _auxMasterGain = new AuxMasterGain();
        _primaryHandsetGain = new HandsetGain();
        _secondaryHandsetGain = new HandsetGain();
        _auxHandsetGain = new HandsetGain();

        // The adapter gets the board info before any of its events are subscribed and before it is
        // initialized.
        _brivazoAdapter.SetBoardInfo(_boardInfo);
        _brivazoAdapter.OnSelectedVolumeChanged += BrivazoSelectedVolumeChanged;
        _brivazoAdapter.OnUnselectedVolumeChanged += BrivazoUnselectedVolumeChanged;
        _brivazoAdapter.OnAuxVolumeChanged += OpraAuxVolumeChanged;
        _brivazoAdapter.OnSelectedButtonChanged += BrivazoSelectedButtonChanged;
        _brivazoAdapter.OnUnselectedButtonChanged += BrivazoUnselectedButtonChanged;
        _brivazoAdapter.OnFootPedalDetected += BrivazoFootPedalDetected;
        _brivazoAdapter.OnFootPedalPttChanged += BrivazoFootPedalPttChanged;
        _brivazoAdapter.OnAuxPttChanged += BrivazoAuxPttChanged;
        _brivazoAdapter.OnPrimaryHandsetPttChanged += BrivazoPrimaryHandsetPttChanged;
        _brivazoAdapter.OnSecondaryHandsetPttChanged += BrivazoSecondaryHandsetPttChanged;
        _brivazoAdapter.OnPrimaryHandsetHookStateChanged += BrivazoPrimaryHandsetHookStateChanged;
        _brivazoAdapter.OnSecondaryHandsetHookStateChanged += BrivazoSecondaryHandsetHookStateChanged;
        _brivazoAdapter.OnAuxButtonChanged += OpraAuxButtonChanged;
        _brivazoAdapter.OnOpraSwitchChanged += OpraSwitchChanged;
        _brivazoAdapter.OnInput1Detected += OpraInput1Detected;
        _brivazoAdapter.OnInput2Detected += OpraInput2Detected;
        _brivazoAdapter.OnAudioPowerLevelChanged += BrivazoAudioPowerLevelChanged;
        _brivazoAdapter.OnChannelConnect += BrivazoChannelConnected;
        _brivazoAdapter.OnChannelDisconnect += BrivazoChannelDisconnected;
        _brivazoAdapter.OnChannelSipRegistration += BrivazoChannelSipRegistrationChanged;

        // Front panel LED, backlight and button changes, for both board types, are handled by this
        // service.
        _frontPanelService.OnBrivazoLedChanged += HandleFrontPanelBrivazoLedChange;
        _frontPanelService.OnBrivazoLcdBackLightChanged += HandleFrontPanelBrivazoLcdBackLightChange;
        _frontPanelService.OnBrivazoLcdButtonChanged += HandleFrontPanelBrivazoLcdButtonChange;
        _frontPanelService.OnOpraLedChanged += HandleFrontPanelOpraLedChange;
    }

    /// <summary>
    /// Returns false for null info without touching the hardware; otherwise it returns the result
    /// of the Opra or Brivazo path.
    /// </summary>
    public async Task<bool> Initialize(InitInfo info)
    {
        // A null info returns false before any state changes.
        if (info == null)
            return false;

        if (_boardInfo.IsOpra) return await InitializeOpra(info);
        else return await InitializeBrivazo(info);
    }

    /// <summary>
    /// Runs the Brivazo start-up sequence. It returns false only when adapter initialization fails,
    /// and true once all later steps have run.
    /// </summary>
    private async Task<bool> InitializeBrivazo(InitInfo info)
    {
        // The info is stored first because later steps, such as the starting volume list and the
        // minimum volume levels, read _initInfo and not the parameter.
        _initInfo = info;
        _brivazoAudioGain = new BrivazoAudioGain();

        // The full init info is logged as indented JSON at Trace level.
        AddToLog(LogLevel.Trace, $"Info: {Newtonsoft.Json.JsonConvert.SerializeObject(info, Newtonsoft.Json.Formatting.Indented)}");

        // IPBX gains
        _ipbxGain.ActiveVoiceRx = info.ActiveIpbxVoiceRxGain;
        // Only these three IPBX gains are copied from the init info.
        _ipbxGain.ActiveVoiceTx = info.ActiveIpbxVoiceTxGain;
        _ipbxGain.InactiveVoiceRx = info.InactiveIpbxVoiceRxGain;

        // Microphone bias value
        var micBias = GetMicrophoneBiasValue(info.MicBiasVoltage);
        // A bias of 0 or less is ignored. For example, a result of 0 leaves _micBias at 25, and
        // that value is what gets logged.
        if (micBias > 0)
            _micBias = micBias;
        AddToLog(LogLevel.Info, $"Microphone bias voltage: {_micBias}");

        // Should mic be unmuted when PTT is pressed
        if (bool.TryParse(_configuration["System:Handset:UnmuteMicrophoneWhenPttPressed"], out var unmuteMicrophoneWhenPttPressed))
            info.HandsetInfo.UnmuteMicrophoneWhenPttPressed = unmuteMicrophoneWhenPttPressed;

        // Initialize sdk
        var result = await _brivazoAdapter.Initialize(info);

        // BRIVAZO -> show that we are ready
        if (result == ErrorType.Success)
        {
            // Get button status to make sure if we are hooking in midway states are correct
            await GetSelectedButtonStatus();
            // The remaining status reads run one after another, each awaited, before the front
            // panel is told that start-up succeeded.
            await GetUnselectedButtonStatus();
            await GetFootPedalStatus();
            await GetFootPedalPttStatus();
            await GetAuxPttStatus();
            await GetPrimaryHandsetPttStatus();
            await GetSecondaryHandsetPttStatus();
            await GetPrimaryHandsetHookStatus();
            await GetSecondaryHandsetHookStatus();

            // Readiness is reported only after the input states have been read.
            await _frontPanelService.BrivazoServiceInitialized(true);
        }
        else
        {
            // On failure the front panel is told false, and returning here skips GPIO, routing,
            // gains, alarms and the initialized flag.
            await _frontPanelService.BrivazoServiceInitialized(false);
            return false;
        }

        // Set output gpio
        var outputStatus = new OutputStatus
        {
            AuxPower = true,
            AuxMpr = info.IsAuxMicPowerEnabled,
            HandsetPower = true,
            SelectedPower = true,
            UnselectedPower = true
        };
        // All power outputs are switched on; only the aux microphone power follows the init info.
        await SetOutputGpio(outputStatus);

        // Set BRIVAZO routing
        var audioRoutes = CreateBrivazoAudioRoutes();
        // Routing is applied before the gains set below.
        await SetAudioRouteBrivazo(audioRoutes);

        // Set BRIVAZO's gains
        var audioGain = new BrivazoAudioGain
        {
            CodecVolumeControlLeft = info.LeftVolumeControlGainInDb,
            CodecVolumeControlRight = info.RightVolumeControlGainInDb,

            CodecLdacToPrimaryHandset = info.LeftDacToHandsetGainInDb,
            CodecLpcToPrimaryHandset = info.LeftPcToHandsetGainInDb,

            CodecLdacToSecondaryHandset = info.LeftDacToHeadsetGainInDb,
            CodecLpcToSecondaryHandset = info.LeftPcToHeadsetGainInDb,

            CodecLeftPgaToPcOutput = info.LeftPgaToPcOutGainInDb,
            CodecRightPgaToPcOutput = info.RightPgaToPcOutGainInDb,

            CodecLdacToSelectedSpeaker = info.LeftDacToActiveSpeakerGainInDb,
            CodecLpcToSelectedSpeaker = info.LeftPcToActiveSpeakerGainInDb,

            CodecRdacToUnselectedSpeaker = info.RightDacToInactiveSpeakerGainInDb,
            CodecRpcToUnselectedSpeaker = info.RightPcToInactiveSpeakerGainInDb,

            CodecPgaLeft = info.LeftPgaGainInDb,

            CodecPrimaryMicrophone = info.HandsetMicInGainInDb,
            CodecSecondaryMicrophone = info.HeadsetMicGainInDb,
            CodecAuxMicrophone = info.AuxMicInGainInDb,
            CodecPgaRight = info.RightPgaGainInDb,

            CodecPrimaryHandsetOutput = info.HandsetOutGainInDb,
            CodecSecondaryHandsetOutput = info.HeadsetOutGainInDb,
            CodecLineOutput = info.MonoOutGainInDb,
            CodecSelectedSpeakerOutput = info.ActiveSpeakerOutGainInDb,
            CodecUnselectedSpeakerOutput = info.InactiveSpeakerOutGainInDb,

            Max9768SelectedSpeaker = info.ActiveSpeakerGainInDb,
            Max9768UnselectedSpeaker = info.InactiveSpeakerGainInDb,

            Tpa0712Aux = info.AuxGainInDb,
            Tpa0712LineOut = info.LineOutGainInDb,
            Tpa0712PrimaryHandset = info.HandsetGainInDb,
            Tpa0712SecondaryHandset = info.HeadsetGainInDb
        };
        // The assembled gain set is logged at Info level before it is applied.
        AddToLog(LogLevel.Info, $"Brivazo audio gains: {Newtonsoft.Json.JsonConvert.SerializeObject(audioGain, Newtonsoft.Json.Formatting.Indented)}");
        // The gains are applied after routing, from the per-path dB values in the init info.
        await SetBrivazoAudioGain(audioGain, true);

        // Starting volume leds
        var masterVolumeInfos = new List<VolumeInfo>
        {
            new()
            {
                // The starting selected (active) and unselected (inactive) levels and mute states
                // come from the stored init info.
                TypeId = VolumeType.MasterActive,
                Level = _initInfo.SelectedVolumeLevel,
                IsMuted = _initInfo.IsSelectedVolumeMuted
            },
            new()
            {
                TypeId = VolumeType.MasterInactive,
                Level = _initInfo.UnselectedVolumeLevel,
                IsMuted = _initInfo.IsUnselectedVolumeMuted
            }
        };
        // The starting volumes go through the same handler that is subscribed to
        // OnOpVolumeChangedReceived, so start-up and incoming volume messages follow one path.
        await HandleOpVolumeChange(masterVolumeInfos);

        // Unmute handset mic when ptt is pressed
        if (info.HandsetInfo.UnmuteMicrophoneWhenPttPressed)
        {
            // When unmute-on-PTT is on, both handsets and all three microphones start muted. The
            // setting may come from the configuration override applied before adapter init.
            MutePrimaryHandset(mute: true);
            MuteSecondaryHandset(mute: true);
            await MutePrimaryHandsetMicrophone(mute: true);
            await MuteSecondaryHandsetMicrophone(mute: true);
            await MuteAuxMicrophone(mute: true);
        }

        // Encoder update frequency
        if (int.TryParse(_configuration["System:Audio:EncoderAudioUpdateFrequency"], out var frequency))
        {
            // Applied only when the configuration value parses as an int; the aux master volume
            // keeps its own interval.
            _selectedMasterVolume.UpdateFrequencyInterval(frequency);
            _unselectedMasterVolume.UpdateFrequencyInterval(frequency);
        }

        // Interlocking volume controls
        _selectedMasterVolume.UpdateVolumeMin(_initInfo.MinSelectedVolumeLevel);
        // Minimum levels come from the stored init info and apply only to the selected and
        // unselected volumes.
        _unselectedMasterVolume.UpdateVolumeMin(_initInfo.MinUnselectedVolumeLevel);

        // BRIVAZO -> play module start-up "ready" sound
        await _alarmService.PlayStartupSound();

        // Reset any active alarms
        await _alarmService.Reset();

        // Download the alarm files
        await _downloadService.DownloadAlarmFiles(_initInfo, AudioFileType.Alarm);
        // Called without await, only after the awaited download of the alarm files has finished.
        _downloadService.SyncAlarmFiles(_initInfo, AudioFileType.Alarm);

        // Mark initialization as ended
        _isVocalSdkInitialized = true;

        // This is the only path on which InitializeBrivazo returns true.
        AddToLog(LogLevel.Info, "Initialization ended");
        return true;
    }
}
