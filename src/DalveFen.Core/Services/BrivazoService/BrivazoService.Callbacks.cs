/*
 * Turns device events into state updates, hardware commands and outgoing status messages. These
 * cover handset push-to-talk and cradle changes, OPRA buttons and inputs, audio power levels, SIP
 * channel connection and registration, and front-panel LEDs and buttons. The handlers share
 * `_initInfo`, `_ledStatus`, `_brivazoAudioGain` and `_opraAudioGain`. They send through
 * `_messageService` and `_messageHubService`, mostly on fire-and-forget `Task.Run` calls, so the
 * order in which messages arrive is not guaranteed. Many handlers stop early until
 * `_isVocalSdkInitialized` is set. When `_isRadioSipConferencingForever` is set, channel
 * disconnects and registration changes redial or hang up radio channels instead of starting or
 * stopping sample recording.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using DalveFen.Core.Services.BrivazoService.MasterLed;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Tester.Core.Services.Dtos;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Core.Services.BrivazoService.Dtos;

namespace DalveFen.Core.Services.BrivazoService
{
    public partial class BrivazoService
    {
        private void BrivazoPrimaryHandsetPttChanged(bool status)
        {
            AddToLog(LogLevel.Info, $"Primary handset ptt pressed. status:{status}");

            // The microphone is unmuted only while PTT is held, and only when the handset settings
            // ask for it. Pressed (`true`) passes mute `false`, and released passes mute `true`.
            // The call is not awaited, so it may finish after the messages below are sent.
            if (_initInfo?.HandsetInfo?.UnmuteMicrophoneWhenPttPressed == true)
                Task.Run(() => MutePrimaryHandsetMicrophone(!status));

            // The PTT change is sent both as a message through `_messageService` and as a hub
            // status update. Both are queued independently.
            var pttChange = new PttStateChange
            {
                BrivazoId = _initInfo.BrivazoId,
                OpId = _initInfo.OpId,
                Type = PttType.Handset,
                IsPressed = status
            };
            Task.Run(() => _messageService.SendPttStateChangedMessage(pttChange));
            Task.Run(() => _messageHubService.SendBrivazoPrimaryHandsetPttStatus(status));
        }

        private void BrivazoSecondaryHandsetPttChanged(bool status)
        {
            AddToLog(LogLevel.Info, $"Secondary handset ptt pressed. status:{status}");

            if (_initInfo?.HandsetInfo?.UnmuteMicrophoneWhenPttPressed == true)
                Task.Run(() => MuteSecondaryHandsetMicrophone(!status));

            // The secondary handset is reported with `PttType.Headset`, matching the
            // `CswType.Headset` used for its cradle switch below.
            var pttChange = new PttStateChange
            {
                BrivazoId = _initInfo.BrivazoId,
                OpId = _initInfo.OpId,
                Type = PttType.Headset,
                IsPressed = status
            };
            Task.Run(() => _messageService.SendPttStateChangedMessage(pttChange));
            Task.Run(()=> _messageHubService.SendBrivazoSecondaryHandsetPttStatus(status));
        }
        
        private void BrivazoPrimaryHandsetHookStateChanged(bool status)
        {
            AddToLog(LogLevel.Info, $"Primary handset taken out of cradle. status:{status}");
            // The off-hook flag is stored before the SDK check, so it stays current even before
            // initialization. `UpdateHandsetGains` reads it to decide which handset gains to
            // apply.
            _initInfo.HandsetInfo.IsPrimaryHandsetOffHook = status;

            if (!_isVocalSdkInitialized)
                return;

            // An on-hook handset (`status` false) is muted, and lifting it unmutes it. This call
            // runs synchronously, unlike the PTT mute.
            MutePrimaryHandset(!status);

            var cradleSwitchChange = new CradleSwitchStateChange
            {
                BrivazoId = _initInfo.BrivazoId,
                OpId = _initInfo.OpId,
                Type = CswType.Handset,
                IsOffHook = status
            };
            Task.Run(() => _messageService.SendCswStateChangedMessage(cradleSwitchChange));
            Task.Run(()=> _messageHubService.SendBrivazoPrimaryHandsetHookStatus(status));
        }

        private void BrivazoSecondaryHandsetHookStateChanged(bool status)
        {
            AddToLog(LogLevel.Info, $"Secondary handset taken out of cradle. status:{status}");
            // Same flow as the primary handset, but it writes the secondary off-hook flag that
            // `UpdateHandsetGains` checks.
            _initInfo.HandsetInfo.IsSecondaryHandsetOffHook = status;

            if (!_isVocalSdkInitialized)
                return;

            MuteSecondaryHandset(!status);

            var cradleSwitchChange = new CradleSwitchStateChange
            {
                BrivazoId = _initInfo.BrivazoId,
                OpId = _initInfo.OpId,
                Type = CswType.Headset,
                IsOffHook = status
            };
            Task.Run(() => _messageService.SendCswStateChangedMessage(cradleSwitchChange));
            Task.Run(() => _messageHubService.SendBrivazoSecondaryHandsetHookStatus(status));
        }

        private void OpraAuxButtonChanged(bool status)
        {
            AddToLog(LogLevel.Info, $"Aux button status changed. status:{status}");
            
            // Only the press edge (`true`) toggles the aux speaker, and a release just reports the
            // button state. The local named `isMuted` holds the new target, which is the inverse
            // of the current mute state. For example, if the speaker is currently muted, it is
            // unmuted.
            if (status)
            {
                var isMuted = !_auxMasterVolume.IsMuted();
                MuteAuxSpeaker(isMuted, false);
            }
            
            // This hub call runs on the calling thread rather than through `Task.Run`, unlike the
            // other OPRA handlers.
            _messageHubService.SendOpraAuxButtonStatus(status);
        }

        private void OpraSwitchChanged(bool status)
        {
            AddToLog(LogLevel.Info, $"OPRA switch changed. status:{status}");
            Task.Run(()=>_messageHubService.SendOpraSwitchStatus(status));
        }
        
        private void OpraInput1Detected(bool status)
        {
            AddToLog(LogLevel.Info, $"OPRA detect 1 changed. status:{status}");
            Task.Run(() => _messageHubService.SendOpraInput1Status(status));
        }
        
        private void OpraInput2Detected(bool status)
        {
            AddToLog(LogLevel.Info, $"OPRA detect 2 changed. status:{status}");
            Task.Run(() => _messageHubService.SendOpraInput2Status(status));
        }
        
        private void BrivazoAudioPowerLevelChanged(AudioPowerLevel audioPowerLevel)
        {
            // Levels are dropped until the SDK is initialized. Nothing is logged here, unlike the
            // other handlers.
            if (!_isVocalSdkInitialized)
                return;
            
            // The four dBm readings are copied field by field into the `AudioLevel` message type
            // that the hub sends.
            var audioLevel = new AudioLevel
            {
                SelectedTxDbm = audioPowerLevel.SelectedTxDbm,
                SelectedRxDbm = audioPowerLevel.SelectedRxDbm,
                UnselectedTxDbm = audioPowerLevel.UnselectedTxDbm,
                UnselectedRxDbm = audioPowerLevel.UnselectedRxDbm
            };
            Task.Run(() => _messageHubService.SendBrivazoAudioPowerLevel(audioLevel));
        }

        private void BrivazoChannelConnected(int channelId)
        {
            // The connect is logged before the SDK check, so it appears even when the rest of the
            // handler is skipped.
            AddToLog(LogLevel.Info, $"Channel {channelId} connected");
            
            if (!_isVocalSdkInitialized)
                return;

            // The full channel list is re-read through `GetChannels` and pushed after each
            // connect, rather than sending only the changed channel.
            Task.Run(async () => _messageHubService.SendBrivazoSipChannelsInfo(await GetChannels()));

            // In permanent radio conferencing mode, sample recording is never started here.
            if (_isRadioSipConferencingForever)
                return;

            // Recording starts only once some VoIP channel is in conference. The three recording
            // types are each gated by their own setting and started one after another in the order
            // ATA, AGC, LEC. The AGC and LEC recordings pass 0 for the two trailing count
            // arguments that ATA takes from settings.
            if (IsAnyVoipChannelInConference())
            {
                Task.Run(async () =>
                {
                    if (_initInfo?.IsAtaSampleRecordingEnabled ?? false)
                        await _recordingService.StartChannelRecording(RecordingChannelType.Ata, _initInfo.AtaSampleRecordingFirstChannel, _initInfo.AtaSampleRecordingChannelCount,_initInfo.AtaSampleRecordingMaxSampleCount);
                    
                    if (_initInfo?.IsVoipAgcSampleRecordingEnabled ?? false)
                        await _recordingService.StartChannelRecording(RecordingChannelType.Agc, _initInfo.VoipAgcSampleRecordingChannel, 0, 0);

                    if (_initInfo?.IsVoipLecSampleRecordingEnabled ?? false)
                        await _recordingService.StartChannelRecording(RecordingChannelType.Lec, _initInfo.VoipLecSampleRecordingChannel, 0, 0);
                });
            }
        }

        private void BrivazoChannelDisconnected(int channelId)
        {
            if (!_isVocalSdkInitialized)
                return;

            // Unlike the connect handler, this log line is skipped until the SDK is initialized.
            AddToLog(LogLevel.Info, $"Channel {channelId} disconnected");
            
            Task.Run(async () => _messageHubService.SendBrivazoSipChannelsInfo(await GetChannels()));
            // In permanent radio conferencing mode, a dropped channel is redialed instead of
            // touching recordings. `RedialRadioChannel` acts only on type-2 channels that are
            // registered and not in the Hangup state.
            if (_isRadioSipConferencingForever)
            {
                Task.Run(async () =>
                {
                    await RedialRadioChannel(channelId);
                });
            }
            else if (!IsAnyVoipChannelInConference())
            {
                Task.Run(async () =>
                {
                    if (_initInfo?.IsAtaSampleRecordingEnabled ?? false)
                        await _recordingService.StopChannelRecording(RecordingChannelType.Ata);

                    if (_initInfo?.IsVoipAgcSampleRecordingEnabled ?? false)
                        await _recordingService.StopChannelRecording(RecordingChannelType.Agc);

                    if (_initInfo?.IsVoipLecSampleRecordingEnabled ?? false)
                        await _recordingService.StopChannelRecording(RecordingChannelType.Lec);
                });
            }
        }

        private void BrivazoChannelSipRegistrationChanged(int channelId, SipRegistrationEventType eventType)
        {
            if (!_isVocalSdkInitialized || _initInfo == null)
                return;
            
            AddToLog(LogLevel.Trace, $"Sip registration for channel {channelId} changed. status:{eventType}");
            
            // Only the first server entry with this channel id is updated. An unknown channel id
            // leaves the stored statuses unchanged but still triggers the broadcast below.
            var sipServerInfo = _initInfo.SipServerInfos?.FirstOrDefault(ch => ch.ChannelId == channelId);
            if (sipServerInfo != null)
                sipServerInfo.SipRegistrationStatus = eventType;

            // In permanent conferencing mode, a radio channel is redialed when it registers and
            // hung up when registration is lost or fails. Any other event type only updates the
            // stored status.
            if (_isRadioSipConferencingForever)
            {
                if (eventType == SipRegistrationEventType.Registered)
                    Task.Run(async () => await RedialRadioChannel(channelId));
                else if (eventType == SipRegistrationEventType.Unregistered || eventType == SipRegistrationEventType.ErrorWhileRegistering)
                    Task.Run(async () => await HangupRadioChannel(channelId));
            }
            
            // The whole status list is rebuilt and sent on every registration event, whatever the
            // mode.
            Task.Run(() => _messageHubService.SendBrivazoSipChannelsStatus(GetSipChannelsStatus()));
        }

        /// <summary>
        /// Builds one `SipStatus` per configured SIP server from the stored registration state. The
        /// registration enum is sent as its integer value.
        /// </summary>
        private List<SipStatus> GetSipChannelsStatus()
        {
            var result = new List<SipStatus>();

            // Returns an empty list, not null, before the SDK is initialized or when there is no
            // init info.
            if (!_isVocalSdkInitialized || _initInfo == null)
                return result;
            
            foreach (var sipServerInfo in _initInfo.SipServerInfos)
            {
                // Null entries in the server list are skipped rather than reported.
                if (sipServerInfo == null)
                    continue;
                
                var sipStatus = new SipStatus
                {
                    ChannelId = sipServerInfo.ChannelId,
                    SipAddress = sipServerInfo.Username,
                    SipRegistrationStatus = (int) sipServerInfo.SipRegistrationStatus
                };
                
                result.Add(sipStatus);
            }

            // Entries are sorted by channel id, so servers stored as channels 3, 1, 2 are sent as
            // 1, 2, 3 regardless of configuration order.
            return result.OrderBy(ch => ch.ChannelId).ToList();
        }

        /// <summary>
        /// Returns `true` only when a hang-up and a redial were both attempted. The results of
        /// those calls only affect logging. It returns `false` for an unknown channel, a non-type-2
        /// resource, a channel already in the Hangup state, or one that is not registered.
        /// </summary>
        private async Task<bool> RedialRadioChannel(int channelId)
        {
            if (!_isVocalSdkInitialized || _initInfo == null)
                return false;
            
            var info = _initInfo.SipServerInfos?.FirstOrDefault(ch => ch.ChannelId == channelId);
            if (info != null)
            {
                if (info.CimResourceTypeId == 2) // Radio
                {
                    var channelState = _brivazoAdapter.GetChannelStatus(channelId);

                    // A channel that is already hung up is left alone. Redialing happens only when
                    // the channel is not in the Hangup state and SIP registration is `Registered`.
                    if(channelState != ChannelState.Hangup && info.SipRegistrationStatus == SipRegistrationEventType.Registered)
                    {
                        AddToLog(LogLevel.Info, $"Redial channel:{channelId} status: {channelState} registration: {info.SipRegistrationStatus}");
                        
                        AddToLog(LogLevel.Info, $"Hangup channel {channelId}. Resource: {info.DisplayName}");
                        // A failed hang-up does not stop the redial. It only skips the success
                        // log.
                        var hangupResult = await HangupConference(info.ChannelId);
                        if(hangupResult == ErrorType.Success)
                            AddToLog(LogLevel.Info, $"Hung up channel {channelId} successfully. Resource: {info.DisplayName}");

                        // The 500 ms pause separates the hang-up from the new dial on the same
                        // channel.
                        await Task.Delay(500);
                        
                        AddToLog(LogLevel.Info, $"Redialing channel {channelId}. Resource: {info.DisplayName}");
                        var dialResult = await DialConference(info.ChannelId);
                        if(dialResult == ErrorType.Success)
                            AddToLog(LogLevel.Info, $"Redialed channel {channelId} successfully. Resource: {info.DisplayName}");
                        
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns `true` only when `HangupConference` reports `Success`. An unknown channel, a
        /// non-type-2 resource or a failed hang-up all return `false`.
        /// </summary>
        private async Task<bool> HangupRadioChannel(int channelId)
        {
            if (!_isVocalSdkInitialized || _initInfo == null)
                return false;
            
            var info = _initInfo.SipServerInfos?.FirstOrDefault(ch => ch.ChannelId == channelId);
            if (info != null)
            {
                if (info.CimResourceTypeId == 2) // Radio
                {
                    AddToLog(LogLevel.Info, $"Hang up channel {channelId}. Resource: {info.DisplayName}");
                    var hangupResult = await HangupConference(info.ChannelId);
                    if(hangupResult == ErrorType.Success)
                    {
                        AddToLog(LogLevel.Info, $"Hung up channel {channelId} successfully. Resource: {info.DisplayName}");
                        
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Only the green and red LED flags are updated. Any other color leaves `_ledStatus`
        /// unchanged but still sends the whole snapshot.
        /// </summary>
        private void HandleFrontPanelBrivazoLedChange(LedColor color, bool on)
        {
            if (color == LedColor.Green)
                _ledStatus.BrivazoGreenLed = on;
            
            if (color == LedColor.Red)
                _ledStatus.BrivazoRedLed = on;
            
            // The full shared `_ledStatus` object is sent, so front-panel, selected, unselected
            // and aux LED states travel together on each change.
            _messageHubService.SendBrivazoLedStatus(_ledStatus);
        }

        private void HandleFrontPanelOpraLedChange(LedColor color, bool on)
        {
            if (color == LedColor.Green)
                _ledStatus.OpraGreenLed = on;
            
            if (color == LedColor.Red)
                _ledStatus.OpraRedLed = on;

            _messageHubService.SendBrivazoLedStatus(_ledStatus);
        }
        
        /// <summary>
        /// Records the LCD backlight in the shared LED snapshot and sends the full snapshot
        /// synchronously.
        /// </summary>
        private void HandleFrontPanelBrivazoLcdBackLightChange(bool on)
        {
            _ledStatus.LcdBackLight = on;
            _messageHubService.SendBrivazoLedStatus(_ledStatus);
        }

        /// <summary>
        /// Each LCD button type is forwarded to its own hub message. The center button has an extra
        /// effect in ATE mode.
        /// </summary>
        private void HandleFrontPanelBrivazoLcdButtonChange(LcdButtonType type, bool on)
        {
            if (type == LcdButtonType.Up)
                _messageHubService.SendBrivazoLcdUpButtonStatus(on);

            if (type == LcdButtonType.Center)
            {
                _messageHubService.SendBrivazoLcdCenterButtonStatus(on);

                // In ATE app mode, the center button also drives the front-panel ATE display,
                // passing the pressed state (`true` while held).
                if (_systemAdapter.GetAppMode() == (int)AppModes.Ate)
                    Task.Run(async () => await _frontPanelService.ShowAteMode(on));
            }

            if (type == LcdButtonType.Down)
                _messageHubService.SendBrivazoLcdDownButtonStatus(on);
        }
        
        /// <summary>
        /// Converts one volume value into a gain per output using that output's own gain mapping.
        /// Handset gains are applied only to handsets that are off hook, while the aux gain is
        /// always applied. Each update sends its own gain snapshot, so one call can send up to
        /// three messages.
        /// </summary>
        private void UpdateHandsetGains(int volume)
        {
            if (_initInfo.HandsetInfo.IsPrimaryHandsetOffHook)
                UpdatePrimaryHandsetGain(_primaryHandsetGain.Get(volume));

            if (_initInfo.HandsetInfo.IsSecondaryHandsetOffHook)
                UpdateSecondaryHandsetGain(_secondaryHandsetGain.Get(volume));
            
            UpdateAuxGain(_auxHandsetGain.Get(volume));
        }
        
        /// <summary>
        /// Each gain setter first records the value in the shared `_brivazoAudioGain` snapshot,
        /// then applies it through the adapter. It then broadcasts the whole snapshot, so every
        /// message carries all current gains.
        /// </summary>
        private void UpdateSelectedGain(int gain)
        {
            _brivazoAudioGain.Max9768SelectedSpeaker = gain;
            _brivazoAdapter.SetMax9768SelectedSpeakerGain(gain);
            Task.Run(() => _messageHubService.SendBrivazoAudioGain(_brivazoAudioGain));
        }

        private void UpdateUnselectedGain(int gain)
        {
            _brivazoAudioGain.Max9768UnselectedSpeaker = gain;
            _brivazoAdapter.SetMax9768UnselectedSpeakerGain(gain);
            Task.Run(() => _messageHubService.SendBrivazoAudioGain(_brivazoAudioGain));
        }
        
        private void UpdateLineOutGain(int gain)
        {
            _brivazoAudioGain.Tpa0712LineOut = gain;
            _brivazoAdapter.SetTpa0712LineOutGain(gain);
            Task.Run(() => _messageHubService.SendBrivazoAudioGain(_brivazoAudioGain));
        }
        
        private void UpdateAuxGain(int gain)
        {
            _brivazoAudioGain.Tpa0712Aux = gain;
            _brivazoAdapter.SetTpa0712AuxGain(gain);
            Task.Run(() => _messageHubService.SendBrivazoAudioGain(_brivazoAudioGain));
        }
        
        private void UpdatePrimaryHandsetGain(int gain)
        {
            _brivazoAudioGain.Tpa0712PrimaryHandset = gain;
            // The handset gain setters pass `false` as a second adapter argument, which the other
            // gain setters do not take.
            _brivazoAdapter.SetTpa0712PrimaryHandsetGain(gain, false);
            Task.Run(() => _messageHubService.SendBrivazoAudioGain(_brivazoAudioGain));
        }
        
        private void UpdateSecondaryHandsetGain(int gain)
        {
            _brivazoAudioGain.Tpa0712SecondaryHandset = gain;
            _brivazoAdapter.SetTpa0712SecondaryHandsetGain(gain, false);
            Task.Run(() => _messageHubService.SendBrivazoAudioGain(_brivazoAudioGain));
        }

        /// <summary>
        /// The aux speaker gain is kept in `_opraAudioGain` rather than `_brivazoAudioGain`, and is
        /// sent as an OPRA gain message.
        /// </summary>
        private void UpdateAuxSpeakerGain(int gain)
        {
            _opraAudioGain.Max9768AuxSpeaker = gain;
            _brivazoAdapter.SetMax9768AuxSpeakerGain(gain);
            Task.Run(()=>_messageHubService.SendOpraAudioGain(_opraAudioGain));
        }

        /// <summary>
        /// Both LEDs are cleared first, in state and in hardware, so switching from red to green
        /// never leaves red lit. Orange is shown by lighting red and green together. For example,
        /// Orange with `On` true sets both flags true, Green with `On` false leaves both off, and
        /// any other color leaves both off.
        /// </summary>
        private void UpdateSelectedLed(MasterLedStatus ledStatus)
        {
            _ledStatus.SelectedGreenLed = false;
            _ledStatus.SelectedRedLed = false;
            _brivazoAdapter.SetSelectedRedLed(false);
            _brivazoAdapter.SetSelectedGreenLed( false);
            if (ledStatus.Color == LedColor.Red)
            {
                _ledStatus.SelectedRedLed = ledStatus.On;
                _brivazoAdapter.SetSelectedRedLed(ledStatus.On);
            }

            if (ledStatus.Color == LedColor.Green)
            {
                _ledStatus.SelectedGreenLed = ledStatus.On;
                _brivazoAdapter.SetSelectedGreenLed(ledStatus.On);
            }
            
            if (ledStatus.Color == LedColor.Orange)
            {
                _ledStatus.SelectedRedLed = ledStatus.On;
                _ledStatus.SelectedGreenLed = ledStatus.On;
                _brivazoAdapter.SetSelectedRedLed(ledStatus.On);
                _brivazoAdapter.SetSelectedGreenLed(ledStatus.On);
            }

            Task.Run(() => _messageHubService.SendBrivazoLedStatus(_ledStatus));
        }

        /// <summary>
        /// Same clear-then-set sequence as the selected LED, applied to the unselected LED pair.
        /// Orange turns both the red and green LEDs on or off together.
        /// </summary>
        private void UpdateUnselectedLed(MasterLedStatus ledStatus)
        {
            _ledStatus.UnselectedGreenLed = false;
            _ledStatus.UnselectedRedLed = false;
            _brivazoAdapter.SetUnselectedRedLed(false);
            _brivazoAdapter.SetUnselectedGreenLed( false);
            if (ledStatus.Color == LedColor.Red)
            {
                _ledStatus.UnselectedRedLed = ledStatus.On;
                _brivazoAdapter.SetUnselectedRedLed(ledStatus.On);
            }

            if (ledStatus.Color == LedColor.Green)
            {
                _ledStatus.UnselectedGreenLed = ledStatus.On;
                _brivazoAdapter.SetUnselectedGreenLed(ledStatus.On);
            }
            
            if (ledStatus.Color == LedColor.Orange)
            {
                _ledStatus.UnselectedRedLed = ledStatus.On;
                _ledStatus.UnselectedGreenLed = ledStatus.On;
                _brivazoAdapter.SetUnselectedRedLed(ledStatus.On);
                _brivazoAdapter.SetUnselectedGreenLed(ledStatus.On);
            }

            Task.Run(() => _messageHubService.SendBrivazoLedStatus(_ledStatus));
        }

        /// <summary>
        /// Same clear-then-set sequence for the aux LED pair. The broadcast carries the whole
        /// shared `_ledStatus`, not just the aux flags.
        /// </summary>
        private void UpdateAuxLed(MasterLedStatus ledStatus)
        {
            _ledStatus.AuxGreenLed = false;
            _ledStatus.AuxRedLed = false;
            _brivazoAdapter.SetAuxRedLed(false);
            _brivazoAdapter.SetAuxGreenLed( false);
            if (ledStatus.Color == LedColor.Red)
            {
                _ledStatus.AuxRedLed = ledStatus.On;
                _brivazoAdapter.SetAuxRedLed(ledStatus.On);
            }

            if (ledStatus.Color == LedColor.Green)
            {
                _ledStatus.AuxGreenLed = ledStatus.On;
                _brivazoAdapter.SetAuxGreenLed(ledStatus.On);
            }
            
            if (ledStatus.Color == LedColor.Orange)
            {
                _ledStatus.AuxRedLed = ledStatus.On;
                _ledStatus.AuxGreenLed = ledStatus.On;
                _brivazoAdapter.SetAuxRedLed(ledStatus.On);
                _brivazoAdapter.SetAuxGreenLed(ledStatus.On);
            }

            Task.Run(() => _messageHubService.SendBrivazoLedStatus(_ledStatus));
        }
    }
}
