/*
 * Drives the operator console's audio and input state. It records conference and selection flags
 * on cached channel entries and toggles debug sample-recording settings. It also forwards polled
 * button, pedal, PTT and hook states to the message hub, and turns volume-knob moves into gain
 * updates. Knob handlers feed each raw value into a volume model and apply gain only when its
 * frequency interval has expired. The debounce-elapsed handlers clamp the settled volume, apply
 * gain and broadcast it. Mute methods keep `_outputStatus`, the adapter, the LEDs and the volume
 * models in step, and send changes through `_messageService` and `_messageHubService` on
 * background tasks.
 */
using Newtonsoft.Json;
using NLog;
using DalveFen.Core.Services.MessageService;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Core.Services.BrivazoService.Dtos;
using DalveFen.Core.Services.BrivazoService.MasterGain;
using DalveFen.Core.Services.BrivazoService.MasterLed;
using DalveFen.Core.Services.BrivazoService.MasterVolume;
using DalveFen.Infrastructure.Vocal;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Tester.Core.Services.Dtos;
using DalveFen.Tester.Core.Services.MessageHubService;

namespace DalveFen.Core.Services.BrivazoService;

public partial class BrivazoService : IBrivazoService
{
    /// <summary>
    /// Marks the first cached channel with this id as unselected, then delegates to the adapter. If
    /// `_initInfo` is null or no channel matches, no flag changes but the adapter is still called.
    /// The flag is set before the call and whatever the call returns.
    /// </summary>
    public Task<ErrorType> DialConference(int channelId)
    {
        var channel = _initInfo?.SipServerInfos.FirstOrDefault(ch => ch.ChannelId == channelId);
        if (channel != null)
            channel.IsUnselected = true;
        return _brivazoAdapter.DialConference(channelId);
    }

    /// <summary>
    /// Hanging up clears both flags on the cached channel, so it is neither selected nor unselected
    /// locally. This happens before the adapter reports any result.
    /// </summary>
    public Task<ErrorType> HangupConference(int channelId)
    {
        var channel = _initInfo?.SipServerInfos.FirstOrDefault(ch => ch.ChannelId == channelId);
        if (channel != null)
        {
            channel.IsUnselected = false;
            channel.IsSelected = false;
        }
        return _brivazoAdapter.HangupConference(channelId);
    }

    /// <summary>
    /// Only `IsSelected` is touched. `IsUnselected` keeps whatever `DialConference` or
    /// `HangupConference` last set.
    /// </summary>
    public Task<ErrorType> SetChannelSelected(int channelId)
    {
        var channel = _initInfo?.SipServerInfos.FirstOrDefault(ch => ch.ChannelId == channelId);
        if (channel != null)
            channel.IsSelected = true;
        return _brivazoAdapter.SetChannelSelected(channelId);
    }

    /// <summary>
    /// Mirrors `SetChannelSelected` by clearing only `IsSelected` and leaving `IsUnselected` as it
    /// was.
    /// </summary>
    public Task<ErrorType> SetChannelUnselected(int channelId)
    {
        var channel = _initInfo?.SipServerInfos.FirstOrDefault(ch => ch.ChannelId == channelId);
        if (channel != null)
            channel.IsSelected = false;
        return _brivazoAdapter.SetChannelUnselected(channelId);
    }

    /// <summary>
    /// Reads `_initInfo` without a null check, so it needs init info to be loaded first. It returns
    /// a completed task because no adapter call is involved.
    /// </summary>
    public Task<DebugInfo> GetDebugInfo()
    {
        var debug = new DebugInfo
        {
            IsAgcSampleRecordingEnabled = _initInfo.IsVoipAgcSampleRecordingEnabled,
            IsAtaSampleRecordingEnabled = _initInfo.IsAtaSampleRecordingEnabled,
            IsLecSampleRecordingEnabled = _initInfo.IsVoipLecSampleRecordingEnabled,
        };
        return Task.FromResult(debug);
    }

    /// <summary>
    /// Enabling a recording type first resets its channel parameters. Disabling only clears the
    /// flag and leaves the earlier parameters in place. Only `_initInfo` is changed here, and
    /// `true` is returned whatever the input.
    /// </summary>
    public Task<bool> UpdateDebugInfo(DebugInfo info)
    {
        if (info.IsAgcSampleRecordingEnabled)
        {
            _initInfo.VoipAgcSampleRecordingChannel = 0;
        }
        _initInfo.IsVoipAgcSampleRecordingEnabled = info.IsAgcSampleRecordingEnabled;
        if (info.IsAtaSampleRecordingEnabled)
        {
            // For ATA recording, enabling sets two channels starting at channel 0, with a max
            // sample count of 0.
            _initInfo.AtaSampleRecordingChannelCount = 2;
            _initInfo.AtaSampleRecordingFirstChannel = 0;
            _initInfo.AtaSampleRecordingMaxSampleCount = 0;
        }
        _initInfo.IsAtaSampleRecordingEnabled = info.IsAtaSampleRecordingEnabled;
        if (info.IsLecSampleRecordingEnabled)
        {
            _initInfo.VoipLecSampleRecordingChannel = 0;
        }
        _initInfo.IsVoipLecSampleRecordingEnabled = info.IsLecSampleRecordingEnabled;
        return Task.FromResult(true);
    }

    /// <summary>
    /// Walks the cached channels in order, skips null entries, and queries and logs each one's
    /// adapter status. It returns true at the first Connected channel, so later channels are
    /// neither queried nor logged. An empty list gives false.
    /// </summary>
    private bool IsAnyVoipChannelInConference()
    {
        foreach (var ch in _initInfo.SipServerInfos)
        {
            if(ch == null) continue;
            var channelState = _brivazoAdapter.GetChannelStatus(ch.ChannelId);
            AddToLog(LogLevel.Info,
                $"Channel:{ch.ChannelId} Sip Address:{ch.Username} Conference:{ch.ConferenceAddress} status: {channelState}");
            if (channelState == ChannelState.Connected)
                return true;
        }
        return false;
    }


    /// <summary>
    /// Each status getter follows one pattern: ask the adapter for a task plus an out status, and
    /// forward the status to the hub only when that task has already succeeded. The hub send runs
    /// on a background task and is not awaited.
    /// </summary>
    private Task<ErrorType> GetSelectedButtonStatus()
    {
        var result = _brivazoAdapter.GetSelectedButtonStatus(out var status);
        // Only the task's current state is checked. A task that is still running, faulted or
        // cancelled is returned as is without forwarding, so `Result` is read only on a completed
        // task and never blocks.
        if (!result.IsCompletedSuccessfully || result.Result != ErrorType.Success) return result;
        Task.Run(() => _messageHubService.SendBrivazoSelectedButtonStatus(status));
        return result;
    }

    /// <summary>
    /// Same pattern as `GetSelectedButtonStatus`, for the unselected button.
    /// </summary>
    private Task<ErrorType> GetUnselectedButtonStatus()
    {
        var result = _brivazoAdapter.GetUnselectedButtonStatus(out var status);
        if (!result.IsCompletedSuccessfully || result.Result != ErrorType.Success) return result;
        Task.Run(() => _messageHubService.SendBrivazoUnselectedButtonStatus(status));
        return result;
    }

    /// <summary>
    /// Same pattern, forwarding whether the foot pedal is detected.
    /// </summary>
    private Task<ErrorType> GetFootPedalStatus()
    {
        var result = _brivazoAdapter.GetFootPedalStatus(out var status);
        if (!result.IsCompletedSuccessfully || result.Result != ErrorType.Success) return result;
        Task.Run(() => _messageHubService.SendBrivazoFootPedalStatus(status));
        return result;
    }

    /// <summary>
    /// Same pattern, for the foot pedal's PTT state.
    /// </summary>
    private Task<ErrorType> GetFootPedalPttStatus()
    {
        var result = _brivazoAdapter.GetFootPedalPttStatus(out var status);
        if (!result.IsCompletedSuccessfully || result.Result != ErrorType.Success) return result;
        Task.Run(() => _messageHubService.SendBrivazoFootPedalPttStatus(status));
        return result;
    }

    /// <summary>
    /// Same pattern, for the aux PTT state.
    /// </summary>
    private Task<ErrorType> GetAuxPttStatus()
    {
        var result = _brivazoAdapter.GetAuxPttStatus(out var status);
        if (!result.IsCompletedSuccessfully || result.Result != ErrorType.Success) return result;
        Task.Run(() => _messageHubService.SendBrivazoAuxPttStatus(status));
        return result;
    }

    /// <summary>
    /// Same pattern, for the primary handset PTT.
    /// </summary>
    private Task<ErrorType> GetPrimaryHandsetPttStatus()
    {
        var result = _brivazoAdapter.GetPrimaryHandsetPttStatus(out var status);
        if (!result.IsCompletedSuccessfully || result.Result != ErrorType.Success) return result;
        Task.Run(() => _messageHubService.SendBrivazoPrimaryHandsetPttStatus(status));
        return result;
    }

    /// <summary>
    /// Same pattern, for the secondary handset PTT.
    /// </summary>
    private Task<ErrorType> GetSecondaryHandsetPttStatus()
    {
        var result = _brivazoAdapter.GetSecondaryHandsetPttStatus(out var status);
        if (!result.IsCompletedSuccessfully || result.Result != ErrorType.Success) return result;
        Task.Run(() => _messageHubService.SendBrivazoSecondaryHandsetPttStatus(status));
        return result;
    }

    /// <summary>
    /// Same pattern, for the primary handset hook state.
    /// </summary>
    private Task<ErrorType> GetPrimaryHandsetHookStatus()
    {
        var result = _brivazoAdapter.GetPrimaryHandsetHookStatus(out var status);
        if (!result.IsCompletedSuccessfully || result.Result != ErrorType.Success) return result;
        Task.Run(() => _messageHubService.SendBrivazoPrimaryHandsetHookStatus(status));
        return result;
    }

    /// <summary>
    /// Same pattern, for the secondary handset hook state.
    /// </summary>
    private Task<ErrorType> GetSecondaryHandsetHookStatus()
    {
        var result = _brivazoAdapter.GetSecondaryHandsetHookStatus(out var status);
        if (!result.IsCompletedSuccessfully || result.Result != ErrorType.Success) return result;
        Task.Run(() => _messageHubService.SendBrivazoSecondaryHandsetHookStatus(status));
        return result;
    }

    /// <summary>
    /// Runs once knob movement has settled. It clamps the model's volume to the configured minimum,
    /// derives gain from it and applies that gain. It then reports the settled value to both
    /// `_messageService` and the hub as an unmuted knob change.
    /// </summary>
    private void SelectedMasterVolumeDebounceTimerElapsed()
    {
        AddToLog(LogLevel.Info, "Selected master volume debounce elapsed");
        var selectedMasterVolume = _selectedMasterVolume.CurrentVolume();
        // For example, with a minimum of 10 and a current volume of 4, the volume becomes 10. It
        // is written back into the model, logged at Error level, and 10 is used for gain and all
        // messages.
        if (selectedMasterVolume < _initInfo.MinSelectedVolumeLevel)
        {
            selectedMasterVolume = _initInfo.MinSelectedVolumeLevel;
            _selectedMasterVolume.VolumeUpdate(selectedMasterVolume);
            AddToLog(LogLevel.Error,$"Selected volume minimum allowed. master volume:{selectedMasterVolume}");
        }
        var updatedMasterGain = _selectedMasterGain.GainOnBrivazoChange(selectedMasterVolume);
        UpdateSelectedGain(updatedMasterGain);
        // Handset output gains follow the selected volume only when this setting is on, and are
        // updated on a background task.
        if(_isTrackingHandsetOutputGainsBasedOnMasterVolumeSettingEnabled)
            Task.Run(() => UpdateHandsetGains(selectedMasterVolume));
        
        AddToLog(LogLevel.Info,$"Selected volume changed. master volume:{selectedMasterVolume}, master gain:{updatedMasterGain}");
        var masterVolumeChange = new MasterVolumeChange
        {
            BrivazoId = _initInfo.BrivazoId,
            OpId = _initInfo.OpId,
            Volume = selectedMasterVolume,
            IsMuted = false,
            Reason = VolumeReason.Knob,
        };
        Task.Run(() => _messageService.SendMasterSelectedVolumeChangedMessage(masterVolumeChange));
        Task.Run(() => _messageHubService.SendBrivazoSelectedVolume(selectedMasterVolume));
    }

    /// <summary>
    /// Same flow as the selected handler but against the unselected minimum. Handset gains are not
    /// touched here.
    /// </summary>
    private void UnselectedMasterVolumeDebounceTimerElapsed()
    {
        AddToLog(LogLevel.Info, "Unselected master volume debounce elapsed");
        var unselectedMasterVolume = _unselectedMasterVolume.CurrentVolume();
        if (unselectedMasterVolume < _initInfo.MinUnselectedVolumeLevel)
        {
            unselectedMasterVolume = _initInfo.MinUnselectedVolumeLevel;
            _unselectedMasterVolume.VolumeUpdate(unselectedMasterVolume);
            AddToLog(LogLevel.Error,$"Unselected volume minimum allowed. master volume:{unselectedMasterVolume}");
        }
        var updatedMasterGain = _unselectedMasterGain.GainOnBrivazoChange(unselectedMasterVolume);
        UpdateUnselectedGain(updatedMasterGain);
        AddToLog(LogLevel.Info,$"Unselected volume changed. master volume:{unselectedMasterVolume}, master gain:{updatedMasterGain}");
        var masterVolumeChange = new MasterVolumeChange
        {
            BrivazoId = _initInfo.BrivazoId,
            OpId = _initInfo.OpId,
            Volume = unselectedMasterVolume,
            IsMuted = false,
            Reason = VolumeReason.Knob,
        };
        Task.Run(() => _messageService.SendMasterUnselectedVolumeChangedMessage(masterVolumeChange));
        Task.Run(() => _messageHubService.SendBrivazoUnselectedVolume(unselectedMasterVolume));
    }

    /// <summary>
    /// Unlike the selected and unselected handlers, the floor is a fixed 0 rather than a configured
    /// minimum, and gain comes from `GainOnOpraChange`. Only the hub is told; no `_messageService`
    /// message is sent.
    /// </summary>
    private void AuxMasterVolumeDebounceTimerElapsed()
    {
        AddToLog(LogLevel.Info, "Aux master volume debounce elapsed");
        var auxMasterVolume = _auxMasterVolume.CurrentVolume();
        if (auxMasterVolume < 0)
        {
            auxMasterVolume = 0;
            _auxMasterVolume.VolumeUpdate(auxMasterVolume);
            AddToLog(LogLevel.Error,$"Aux volume minimum allowed. master volume:{auxMasterVolume}");
        }
        var updatedMasterGain = _auxMasterGain.GainOnOpraChange(auxMasterVolume);
        UpdateAuxSpeakerGain(updatedMasterGain);
        AddToLog(LogLevel.Info, $"Aux volume changed. master volume:{auxMasterVolume}, master gain:{updatedMasterGain}");
        Task.Run(() => _messageHubService.SendOpraAuxVolume(auxMasterVolume));
    }

    /// <summary>
    /// Feeds each knob value into the volume model. Gain is applied here only when the model says
    /// its frequency interval has expired, which throttles hardware writes during fast turning;
    /// other values wait for the debounce handler. Any knob move while muted unmutes the selected
    /// output.
    /// </summary>
    private void BrivazoSelectedVolumeChanged(int value)
    {
        _selectedMasterVolume.VolumeOnBrivazoChange(value);
        if (_selectedMasterVolume.IsFrequencyIntervalExpired())
        {
            var selectedMasterVolume = _selectedMasterVolume.CurrentVolume();
            AddToLog(LogLevel.Info,$"Selected master volume frequency expired. volume {selectedMasterVolume}");
            var updatedMasterGain = _selectedMasterGain.GainOnBrivazoChange(selectedMasterVolume);
            UpdateSelectedGain(updatedMasterGain);
            if(_isTrackingHandsetOutputGainsBasedOnMasterVolumeSettingEnabled)
                Task.Run(() => UpdateHandsetGains(selectedMasterVolume));
        }
        if (_selectedMasterVolume.IsMuted())
        {
            MuteSelectedSpeaker(false, VolumeReason.Knob, isMutedByOp:false);
        }
    }

    /// <summary>
    /// Same throttled flow as `BrivazoSelectedVolumeChanged`, without handset gain tracking. A knob
    /// move also lifts an unselected mute.
    /// </summary>
    private void BrivazoUnselectedVolumeChanged(int value)
    {
        _unselectedMasterVolume.VolumeOnBrivazoChange(value);
        if (_unselectedMasterVolume.IsFrequencyIntervalExpired())
        {
            var volume = _unselectedMasterVolume.CurrentVolume();
            AddToLog(LogLevel.Info,$"Unselected master volume frequency expired. volume {volume}");
            var updatedMasterGain = _unselectedMasterGain.GainOnBrivazoChange(volume);
            UpdateUnselectedGain(updatedMasterGain);
        }
        if (_unselectedMasterVolume.IsMuted())
        {
            MuteUnselectedSpeaker(false, isMutedByOp:false);
        }
    }

    /// <summary>
    /// Expiry of the frequency interval only logs here and sets no gain. Aux gain is computed in
    /// `AuxMasterVolumeDebounceTimerElapsed`. Turning the knob still unmutes the aux speaker.
    /// </summary>
    private void OpraAuxVolumeChanged(int value)
    {
        _auxMasterVolume.VolumeOnOpraChange(value);
        if (_auxMasterVolume.IsFrequencyIntervalExpired())
        {
            var volume = _auxMasterVolume.CurrentVolume();
            AddToLog(LogLevel.Info,$"Aux master volume frequency expired. volume {volume}");
        }
        if (_auxMasterVolume.IsMuted())
        {
            MuteAuxSpeaker(false, isMutedByOp:false);
        }
    }

    /// <summary>
    /// On press (`status` true) the mute is toggled: muted becomes unmuted and unmuted becomes
    /// muted. On release the output is forced unmuted when toggling is not allowed. The hub send
    /// here runs on the calling thread, not on a background task.
    /// </summary>
    private void BrivazoSelectedButtonChanged(bool status)
    {
        AddToLog(LogLevel.Info,$"Selected button status changed. status:{status}");
        if (status)
        {
            var mute = _selectedMasterVolume.IsMuted() == false;
            MuteSelectedSpeaker(mute, VolumeReason.Knob, isMutedByOp:false);
        }
        else
        {
            // Off-hook flags are inverted into on-hook flags. For example, with both handsets on
            // hook and `CanMuteActiveVolumeWhenOnHook` false, toggling is not allowed and release
            // unmutes the selected speaker.
            if (CanToggleMuteSelectedSpeaker(!_initInfo.HandsetInfo.IsPrimaryHandsetOffHook, !_initInfo.HandsetInfo.IsSecondaryHandsetOffHook) == false)
            {
                MuteSelectedSpeaker(false, VolumeReason.Knob, isMutedByOp:false);
            }
        }
        _messageHubService.SendBrivazoSelectedButtonStatus(status);
    }
    
    /// <summary>
    /// Returns true when either handset is off hook. Only when both are on hook does the
    /// `CanMuteActiveVolumeWhenOnHook` setting decide.
    /// </summary>
    private bool CanToggleMuteSelectedSpeaker(bool isHandsetOnHook, bool isHeadsetOnHook)
    {
        AddToLog(LogLevel.Info, $"Can Toggle Mute Selected Speaker. Handset OnHook:{isHandsetOnHook}, Headset OnHook:{isHeadsetOnHook}, CanMuteActiveVolumeWhenOnHook setting:{_initInfo.HandsetInfo.CanMuteActiveVolumeWhenOnHook}");
        if (isHandsetOnHook == false || isHeadsetOnHook == false) return true;
        return _initInfo.HandsetInfo.CanMuteActiveVolumeWhenOnHook;
    }

    /// <summary>
    /// Only a press toggles the unselected mute. A release changes nothing but is still forwarded
    /// to the hub.
    /// </summary>
    private void BrivazoUnselectedButtonChanged(bool status)
    {
        AddToLog(LogLevel.Info,$"Unselected button status changed. status:{status}");
        if (status)
        {
            var mute = _unselectedMasterVolume.IsMuted() == false;
            MuteUnselectedSpeaker(mute, isMutedByOp:false);
        }
        _messageHubService.SendBrivazoUnselectedButtonStatus(status);
    }

    /// <summary>
    /// The mute flag is stored in `_brivazoAudioGain` first, then written to the codec with the
    /// stored gain level. If that write fails, false is returned and the second adapter call is
    /// skipped. The second call is made both when muting and when unmuting, and its result decides
    /// the return value.
    /// </summary>
    private async Task<bool> MuteAuxMicrophone(bool mute)
    {
        _brivazoAudioGain.CodecAuxMicrophoneMuted = mute;
        var result = await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.AuxMicrophone, _brivazoAudioGain.CodecAuxMicrophone,
            _brivazoAudioGain.CodecAuxMicrophoneMuted);
        if (result != ErrorType.Success)
            return false;
        result = await _brivazoAdapter.MuteCodecAuxMic3L();
        return result == ErrorType.Success;
    }

    /// <summary>
    /// The stored flag is updated before the adapter call. If the call fails, `_brivazoAudioGain`
    /// holds the requested state and false is returned.
    /// </summary>
    private async Task<bool> MutePrimaryHandsetMicrophone(bool mute)
    {
        _brivazoAudioGain.CodecPrimaryMicrophoneMuted = mute;
        var result = await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.PrimaryMicrophone, _brivazoAudioGain.CodecPrimaryMicrophone,
            _brivazoAudioGain.CodecPrimaryMicrophoneMuted);
        return result == ErrorType.Success;
    }

    /// <summary>
    /// Same as `MutePrimaryHandsetMicrophone`, for the secondary microphone's gain slot and flag.
    /// </summary>
    private async Task<bool> MuteSecondaryHandsetMicrophone(bool mute)
    {
        _brivazoAudioGain.CodecSecondaryMicrophoneMuted = mute;
        var result = await _brivazoAdapter.SetCodecGain((int) BrivazoCodecGain.SecondaryMicrophone, _brivazoAudioGain.CodecSecondaryMicrophone,
            _brivazoAudioGain.CodecSecondaryMicrophoneMuted);
        return result == ErrorType.Success;
    }

    /// <summary>
    /// Order of steps: record the mute in `_outputStatus`, set it on the adapter, show red for
    /// muted or green for unmuted, then notify. The volume model's mute flag is set last. When
    /// `isMutedByOp` is true the `_messageService` change message is skipped, but the hub still
    /// receives the output status.
    /// </summary>
    private void MuteSelectedSpeaker(bool mute, VolumeReason reason, bool isMutedByOp = false)
    {
        _outputStatus.SelectedOutputMute = mute;
        _brivazoAdapter.SetSelectedOutputMute(mute);
        var selectedLedStatus = mute
            ? _selectedMasterLed.SetLed(LedColor.Red, on: true)
            : _selectedMasterLed.SetLed(LedColor.Green, on: true);
        UpdateSelectedLed(selectedLedStatus);
        if (!isMutedByOp)
        {
            // The reported volume is the model's current level, not zero, even when muting;
            // `IsMuted` carries the mute state.
            var masterVolumeChange = new MasterVolumeChange
            {
                BrivazoId = _initInfo.BrivazoId,
                OpId = _initInfo.OpId,
                Volume = _selectedMasterVolume.CurrentVolume(),
                IsMuted = mute,
                Reason = reason,
            };
            Task.Run(() => _messageService.SendMasterSelectedVolumeChangedMessage(masterVolumeChange));
        }

        Task.Run(() => _messageHubService.SendBrivazoOutputStatus(_outputStatus));
        _selectedMasterVolume.SetMute(mute);
        AddToLog(LogLevel.Info,"Selected led status changed. status:" + JsonConvert.SerializeObject(selectedLedStatus));
    }

    /// <summary>
    /// Same sequence as `MuteSelectedSpeaker`, except the message reason is always Knob.
    /// </summary>
    private void MuteUnselectedSpeaker(bool mute, bool isMutedByOp = false)
    {
        _outputStatus.UnselectedOutputMute = mute;
        _brivazoAdapter.SetUnselectedOutputMute(mute);
        var unselectedLedStatus = mute
            ? _unselectedMasterLed.SetLed(LedColor.Red, on: true)
            : _unselectedMasterLed.SetLed(LedColor.Green, on: true);
        UpdateUnselectedLed(unselectedLedStatus);
        if (!isMutedByOp)
        {
            var masterVolumeChange = new MasterVolumeChange
            {
                BrivazoId = _initInfo.BrivazoId,
                OpId = _initInfo.OpId,
                Volume = _unselectedMasterVolume.CurrentVolume(),
                IsMuted = mute,
                Reason = VolumeReason.Knob,
            };
            Task.Run(() => _messageService.SendMasterUnselectedVolumeChangedMessage(masterVolumeChange));
        }
        Task.Run(() => _messageHubService.SendBrivazoOutputStatus(_outputStatus));
        _unselectedMasterVolume.SetMute(mute);
        AddToLog(LogLevel.Info,"Unselected led status changed. status:" + JsonConvert.SerializeObject(unselectedLedStatus));
    }

    /// <summary>
    /// Same mute, LED and model steps as the other speakers. No `_messageService` message is sent,
    /// and the hub is told through the Opra output status call.
    /// </summary>
    private void MuteAuxSpeaker(bool mute, bool isMutedByOp = false)
    {
        _outputStatus.AuxOutputMute = mute;
        _brivazoAdapter.SetAuxOutputMute(mute);
        var auxLedStatus = mute
            ? _auxMasterLed.SetLed(LedColor.Red, on: true)
            : _auxMasterLed.SetLed(LedColor.Green, on: true);
        UpdateAuxLed(auxLedStatus);
        Task.Run(() => _messageHubService.SendOpraOutputStatus(_outputStatus));
        _auxMasterVolume.SetMute(mute);
        AddToLog(LogLevel.Info,"Aux led status changed. status:" + JsonConvert.SerializeObject(auxLedStatus));
    }

    /// <summary>
    /// Muting a handset re-sends its stored Tpa0712 gain together with the mute flag.
    /// `_outputStatus` is not changed here, but it is still broadcast to the hub.
    /// </summary>
    private void MutePrimaryHandset(bool mute)
    {
        _brivazoAdapter.SetTpa0712PrimaryHandsetGain(_brivazoAudioGain.Tpa0712PrimaryHandset, mute);
        Task.Run(() => _messageHubService.SendBrivazoOutputStatus(_outputStatus));

        AddToLog(LogLevel.Info, $"Primary handset is muted:{mute}");
    }

    /// <summary>
    /// Same as `MutePrimaryHandset`, using the secondary handset's stored gain.
    /// </summary>
    private void MuteSecondaryHandset(bool mute)
    {
        _brivazoAdapter.SetTpa0712SecondaryHandsetGain(_brivazoAudioGain.Tpa0712SecondaryHandset, mute);
        Task.Run(() => _messageHubService.SendBrivazoOutputStatus(_outputStatus));

        AddToLog(LogLevel.Info, $"Secondary handset is muted:{mute}");
    }

    /// <summary>
    /// Detection is forwarded to the hub on the calling thread, and nothing else is updated.
    /// </summary>
    private void BrivazoFootPedalDetected(bool status)
    {
        _messageHubService.SendBrivazoFootPedalStatus(status);
    }

    /// <summary>
    /// Foot pedal PTT is reported as an External PTT to `_messageService` and also forwarded to the
    /// hub, both on background tasks.
    /// </summary>
    private void BrivazoFootPedalPttChanged(bool status)
    {
        var pttChange = new PttStateChange
        {
            BrivazoId = _initInfo.BrivazoId,
            OpId = _initInfo.OpId,
            Type = PttType.External,
            IsPressed = status
        };
        Task.Run(() => _messageService.SendPttStateChangedMessage(pttChange));
        Task.Run(() => _messageHubService.SendBrivazoFootPedalPttStatus(status));
    }

    /// <summary>
    /// When `UnmuteMicrophoneWhenPttPressed` is on, the aux microphone follows the PTT: for
    /// example, a press (true) calls `MuteAuxMicrophone(false)` and a release mutes it again. That
    /// call is not awaited, so the PTT message is sent whatever its outcome.
    /// </summary>
    private void BrivazoAuxPttChanged(bool status)
    {
        if (_initInfo?.HandsetInfo?.UnmuteMicrophoneWhenPttPressed == true)
        {
            Task.Run(() => MuteAuxMicrophone(!status));
        }
        // Aux PTT is reported with type AuxAudio, unlike the foot pedal's External.
        var pttChange = new PttStateChange
        {
            BrivazoId = _initInfo.BrivazoId,
            OpId = _initInfo.OpId,
            Type = PttType.AuxAudio,
            IsPressed = status
        };
        Task.Run(() => _messageService.SendPttStateChangedMessage(pttChange));
        Task.Run(() => _messageHubService.SendBrivazoAuxPttStatus(status));
    }
}
