/*
 * Brings the board up and down and reacts to board events: alarm playback, operator volume and
 * mute changes, web-socket reconnects, linked operator disconnects, and start or stop alert
 * requests. InitializeOpra stores the InitInfo in _initInfo. It then sets outputs, audio routes,
 * codec and amplifier gains, prepares remote alarm files and starts the remote alarm service, and
 * sets _isVocalSdkInitialized last. Most handlers later read _initInfo. Volume handlers pair a
 * volume tracker (_selectedMasterVolume, _unselectedMasterVolume) with a gain converter
 * (_selectedMasterGain, _unselectedMasterGain), whose result is written to the amplifier through
 * _brivazoAdapter. SetOutputGpio and SetOutputLed write each field to the adapter in a fixed order
 * and stop at the first failure.
 */
using AutoMapper;
using Newtonsoft.Json;
using NLog;
using DalveFen.Core.Services.AlarmService;
using DalveFen.Core.Services.DownloadService;
using DalveFen.Core.Services.DownloadService.Dtos;
using DalveFen.Core.Services.FrontPanelService;
using DalveFen.Core.Services.MessageService;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Core.Services.BrivazoService.Dtos;
using DalveFen.Core.Services.BrivazoService.MasterGain;
using DalveFen.Core.Services.BrivazoService.MasterVolume;
using DalveFen.Core.Services.RemoteAlarmService;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Infrastructure.Vocal;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Logger;
using DalveFen.Tester.Core.Services.Dtos;
using DalveFen.Tester.Core.Services.MessageHubService;

namespace DalveFen.Core.Services.BrivazoService
{
    public partial class BrivazoService : IBrivazoService
    {
        #region Private members

        /// <summary>
        /// initialize OPRA board
        /// </summary>
        /// <param name="info">initialization info</param>
        private async Task<bool> InitializeOpra(InitInfo info)
        {
            // _initInfo is stored before anything else because later steps here, and the event
            // handlers after initialization, read their IDs, alarms and channel lists from it.
            _initInfo = info;
            _opraAudioGain = new OpraAudioGain();
            AddToLog(LogLevel.Trace, $"Info: {JsonConvert.SerializeObject(info, Formatting.Indented)}");
            //--------------------------------------------------------------------------------
            // Opra  sdk initialization init audio and register
            //--------------------------------------------------------------------------------
            var result = await _brivazoAdapter.Initialize(info);
            // If the SDK initialization fails, the front panel is told the service is not
            // initialized and nothing else runs: no routing, gains, alarm files or remote alarm
            // start, and _isVocalSdkInitialized stays false.
            if (result == ErrorType.Success)
            {
                // The front panel is told about success as soon as the SDK is up, before the
                // outputs, routes and gains below are applied.
                await _frontPanelService.BrivazoServiceInitialized(true);
            }
            else
            {
                await _frontPanelService.BrivazoServiceInitialized(false);
                return false;
            }
            //--------------------------------------------------------------------------------
            // Opra set audio route
            //--------------------------------------------------------------------------------
            var outputStatus = new OutputStatus
            {
                AuxOutputMute = info.IsAuxOutputMuted,
                OpraOutputMute = info.IsOpraOutputMuted,
                OpraPower = info.IsOpraOutputPowerEnabled,
                OpraOne12VEnable = info.IsOpra12V1Enabled,
                OpraTwo12VEnable = info.IsOpra12V2Enabled,
                OpraThree12VEnable = info.IsOpra12V3Enabled,
                RelayOneEnable = info.IsRelay1Closed,
                RelayTwoEnable = info.IsRelay2Closed,
            };
            // Only the output fields set in the initializer above come from InitInfo; every other
            // OutputStatus field keeps its default value, and SetOutputGpio writes those to the
            // board as well.
            await SetOutputGpio(outputStatus);
            // Routes are applied after the output GPIO state and before the gains are set.
            var audioRoutes = CreateOpraAudioRoutes();
            await SetAudioRouteOpra(audioRoutes);
            //--------------------------------------------------------------------------------
            // Opra set gain
            //--------------------------------------------------------------------------------
            var audioGain = new OpraAudioGain
            {
                CodecVolumeControlLeft = info.LeftVolumeControlGainInDb,
                CodecVolumeControlRight = info.RightVolumeControlGainInDb,
                CodecPgaLeft = info.LeftPgaGainInDb,
                CodecPgaRight = info.RightPgaGainInDb,
                CodecLineLeftIn = info.LeftLineInGainInDb,
                CodecLineRightIn = info.RightLineInGainInDb,
                CodecLdacToLineOutLeft = info.LeftDacToLineOutGainInDb,
                CodecLdacToAux = info.LeftDacToAuxGainInDb,
                CodecLdacToOpra = info.LeftDacToOpraGainInDb,
                CodecRdacToLineOutRight = info.RightDacToLineOutGainInDb,
                CodecRdacToAux = info.RightDacToAuxGainInDb,
                CodecRdacToOpra = info.RightDacToOpraGainInDb,
                CodecLpgaToLineOutLeft = info.LeftPgaToLineOutGainInDb,
                CodecRpgaToLineOutRight = info.RightPgaToLineOutGainInDb,
                CodecLineOutLeft = info.LeftLineOutGainInDb,
                CodecLineOutRight = info.RightLineOutGainInDb,
                CodecAuxOutput = info.AuxOutGainInDb,
                CodecOpraOutput = info.OpraOutGainInDb,
                Max9768AuxSpeaker = info.AuxSpeakerGainInDb,
                Max9768OpraSpeaker = info.OpraSpeakerGainInDb,
            };
            // The gain set is logged in full at Info level before it is applied, so a later
            // hardware problem can be matched against the exact dB values sent.
            AddToLog(LogLevel.Info, $"Opra audio gains: {JsonConvert.SerializeObject(audioGain, Formatting.Indented)}");
            await SetOpraAudioGain(audioGain, true);
            // Remote alarm files are downloaded and awaited first; the sync call that follows runs
            // only after the download has finished.
            await _downloadService.DownloadAlarmFiles(_initInfo, AudioFileType.RemoteAlarm);
            _downloadService.SyncAlarmFiles(_initInfo, AudioFileType.RemoteAlarm);
            // The codec right DAC is enabled before the remote alarm service is initialized and
            // plays its startup sound.
            await _brivazoAdapter.EnableCodecRightDac();
            // DistinctBy keeps only the first alarm for each Id, so duplicate config entries
            // collapse. For example, alarms with Ids 3, 5, 5 reach the service as two alarms, 3
            // and the first 5.
            _remoteAlarmService.Initialize(_initInfo.RemoteAlarms.DistinctBy(a => a.Id).ToList(), info.OpraId);
            await _remoteAlarmService.PlayStartupSound();
            // The reset follows the startup sound, so that sound plays before the remote alarm
            // service is reset.
            await _remoteAlarmService.Reset();
            // The flag is set only after every step above has finished. If any awaited step
            // throws, it stays false and DisconnectRadioChannelsToSipConference keeps returning
            // without doing anything.
            _isVocalSdkInitialized = true;
            AddToLog(LogLevel.Info, $"Initialization ended");
            return true;
        }

        /// <summary>
        /// un-initialize  BRIVAZO service 
        /// </summary>
        public async Task<bool> UnInitialize()
        {
            try
            {
                AddToLog(LogLevel.Info, $"Un-Initializing...");
                // Conferences are hung up first, while _isVocalSdkInitialized is still true,
                // because DisconnectRadioChannelsToSipConference returns immediately once that
                // flag is false.
                if (_isRadioSipConferencingForever)
                    await DisconnectRadioChannelsToSipConference(true);
                await _frontPanelService?.BrivazoServiceInitialized(false);
                await _alarmService.Reset();
                // Remote alarms exist only on Opra boards, so only those reset them; the local
                // alarm service is reset on every board type.
                if (_boardInfo.IsOpra)
                    await _remoteAlarmService.Reset();
                await _brivazoAdapter.UnInitialize();
                AddToLog(LogLevel.Info, $"Un-Initialization ended");
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the exception message. Any step after the
                // one that threw is skipped.
                AddToLog(LogLevel.Error, $"Failed to un-initialize BRIVAZO service:{ex.StackTrace}");
                return false;
            }
            finally
            {
                // The finally block clears the flag on both success and failure, so the service
                // counts as uninitialized even when this method returns false.
                _isVocalSdkInitialized = false;
            }
            return true;
        }

        /// <summary>
        /// handle alarm start
        /// </summary>
        private async Task HandleAlarmStarted(int volume)
        {
            // When the selected speaker is muted, an alarm does not change the amplifier gain and
            // sends no volume notification.
            if (_selectedMasterVolume.IsMuted())
                return;
            // The gain is taken from the alarm's own volume, not the operator's master volume. The
            // master volume tracker is left unchanged, so the stop and cancel handlers can restore
            // it.
            await UpdateSelectedMasterVolumeOnAlarm(volume, VolumeReason.AlertStart);
            AddToLog(LogLevel.Info, $"Alarm file started to play at volume {volume}");
        }

        /// <summary>
        /// handle alarm stop
        /// </summary>
        private async Task HandleAlarmStopped()
        {
            if (_selectedMasterVolume.IsMuted())
                return;
            // The tracked master volume is restored. For example, if an alarm played at 80 while
            // the master volume was 40, the gain is recomputed from 40 and 40 is reported.
            var selectedMasterVolume = _selectedMasterVolume.CurrentVolume();
            await UpdateSelectedMasterVolumeOnAlarm(selectedMasterVolume, VolumeReason.AlertStop);
            AddToLog(LogLevel.Info, $"Alarm file stopped to play, master volume:{selectedMasterVolume}");
            // Handset gains follow the restored master volume once the alarm ends.
            // HandleAlarmStarted does not update them, so handsets keep their master-volume gains
            // while the alarm plays.
            UpdateHandsetGains(selectedMasterVolume);
        }

        /// <summary>
        /// handle alarm cancelled
        /// </summary>
        private async Task HandleAlarmCancelled()
        {
            if (_selectedMasterVolume.IsMuted())
                return;
            // A cancelled alarm goes down the same restore path as a stopped one and is reported
            // with the AlertStop reason; only the log text differs.
            var selectedMasterVolume = _selectedMasterVolume.CurrentVolume();
            await UpdateSelectedMasterVolumeOnAlarm(selectedMasterVolume, VolumeReason.AlertStop);
            AddToLog(LogLevel.Info, $"Alarm file cancelled to play, master volume:{selectedMasterVolume}");
            UpdateHandsetGains(selectedMasterVolume);
        }

        /// <summary>
        /// update selected master volume
        /// </summary>
        private async Task UpdateSelectedMasterVolumeOnAlarm(int volume, VolumeReason reason)
        {
            // The level is converted with GetGain, not the GainOnOpChange used by operator
            // changes, and the result is written directly to the selected speaker amplifier.
            var selectedMasterGain = _selectedMasterGain.GetGain(volume);
            await _brivazoAdapter.SetMax9768SelectedSpeakerGain(selectedMasterGain);
            // IsMuted is always false here because every caller returns early when the selected
            // volume is muted.
            var masterVolumeChange = new MasterVolumeChange
            {
                BrivazoId = _initInfo.BrivazoId,
                OpId = _initInfo.OpId,
                Volume = volume,
                IsMuted = false,
                Reason = reason,
            };
            // The change goes first to the message service and then to the message hub. Both are
            // awaited, so a failure in the first stops the second.
            await _messageService.SendMasterSelectedVolumeChangedMessage(masterVolumeChange);
            await _messageHubService.SendBrivazoSelectedVolume(volume);
        }

        /// <summary>
        /// handle OP volume change
        /// </summary>
        private async Task HandleOpVolumeChange(List<VolumeInfo> volumeInfos)
        {
            AddToLog(LogLevel.Info, JsonConvert.SerializeObject(volumeInfos, Formatting.Indented));
            // Entries are handled one at a time, in list order, each awaited before the next. Type
            // IDs other than the four tested below are ignored without logging. Active and
            // inactive resource volumes share one handler.
            foreach (var volumeInfo in volumeInfos)
            {
                if (volumeInfo.TypeId == VolumeType.MasterActive)
                {
                    await HandleOpMasterSelectedVolume(volumeInfo);
                }
                else if (volumeInfo.TypeId == VolumeType.MasterInactive)
                {
                    await HandleOpMasterUnselectedVolume(volumeInfo);
                }
                else if (volumeInfo.TypeId == VolumeType.ResourceActive || volumeInfo.TypeId == VolumeType.ResourceInactive)
                {
                    await HandleOpResourceVolume(volumeInfo);
                }
            }
        }

        /// <summary>
        /// handle OP master selected volume change
        /// </summary>
        private async Task HandleOpMasterSelectedVolume(VolumeInfo volumeInfo)
        {
            // Level and IsMuted are handled separately and either can be null. When both are
            // present, the level is applied before the mute state.
            if (volumeInfo.Level != null)
            {
                var volume = (int)volumeInfo.Level;
                // Levels are clamped from below only. For example, with MinSelectedVolumeLevel 10,
                // a requested level of 3 becomes 10 and the clamp is logged as an error; no upper
                // limit is applied here.
                if (volume < _initInfo.MinSelectedVolumeLevel)
                {
                    volume = _initInfo.MinSelectedVolumeLevel;
                    AddToLog(LogLevel.Error, $"Selected volume minimum allowed [OP]. master volume:{volume}");
                }
                // The tracked volume is updated even while an alarm plays, so HandleAlarmStopped
                // and HandleAlarmCancelled restore the operator's latest level.
                _selectedMasterVolume.VolumeOnOpChange(volume);
                // During an alarm the amplifier is not touched, so the alarm keeps its own
                // playback level; the new level reaches the amplifier when the alarm ends.
                if (!_alarmService.IsAlarming())
                {
                    var selectedMasterGain = _selectedMasterGain.GainOnOpChange(volume);
                    await _brivazoAdapter.SetMax9768SelectedSpeakerGain(selectedMasterGain);
                }
                else
                    AddToLog(LogLevel.Warn, $"Selected volume not allowed while alarming [OP]. master volume:{volume}");
                // Handset gains follow the master volume only when that tracking setting is
                // enabled. The work runs on the thread pool but is awaited, so the handler waits
                // for it.
                if (_isTrackingHandsetOutputGainsBasedOnMasterVolumeSettingEnabled)
                    await Task.Run(() => UpdateHandsetGains(volume));
                AddToLog(LogLevel.Info, $"Selected volume changed [OP]. master volume:{volume}");
                await _messageHubService.SendBrivazoSelectedVolume(volume);
            }
            if (volumeInfo.IsMuted != null)
            {
                var mute = (bool)volumeInfo.IsMuted;
                // A null Reason is passed as its type's default value.
                MuteSelectedSpeaker(mute, volumeInfo.Reason.GetValueOrDefault(), true);
                AddToLog(LogLevel.Info, $"Selected mute changed [OP]. status:{mute} reason:{volumeInfo.Reason}");
            }
        }

        /// <summary>
        /// handle OP master unselected volume change
        /// </summary>
        private async Task HandleOpMasterUnselectedVolume(VolumeInfo volumeInfo)
        {
            if (volumeInfo.Level != null)
            {
                var volume = (int)volumeInfo.Level;
                // Unselected levels are clamped against their own minimum,
                // MinUnselectedVolumeLevel. Unlike the selected path, the gain is applied even
                // while alarming, and handset gains are not updated.
                if (volume < _initInfo.MinUnselectedVolumeLevel)
                {
                    volume = _initInfo.MinUnselectedVolumeLevel;
                    AddToLog(LogLevel.Error, $"Unselected volume minimum allowed [OP]. master volume:{volume}");
                }
                _unselectedMasterVolume.VolumeOnOpChange(volume);
                var unselectedMasterGain = _unselectedMasterGain.GainOnOpChange(volume);
                await _brivazoAdapter.SetMax9768UnselectedSpeakerGain(unselectedMasterGain);
                AddToLog(LogLevel.Info, $"Unselected volume changed [OP]. master volume:{volume}, master gain:{unselectedMasterGain}");
                await _messageHubService.SendBrivazoUnselectedVolume(volume);
            }
            if (volumeInfo.IsMuted != null)
            {
                var mute = (bool)volumeInfo.IsMuted;
                MuteUnselectedSpeaker(mute, true);
                AddToLog(LogLevel.Info, $"Unselected mute changed [OP]. status:{mute}");
            }
        }

        /// <summary>
        /// handle web-socket connected event
        /// </summary>
        private async Task HandleSignalRConnected()
        {
            // Opra boards have no handset cradles, so a reconnect only resets the remote alarms.
            if (_boardInfo.IsOpra)
            {
                await _remoteAlarmService.Reset();
                return;
            }
            //--------------------------------------------------------------------------------
            // primary cradle
            //--------------------------------------------------------------------------------
            var result = await _brivazoAdapter.GetPrimaryHandsetHookStatus(out var statusPrimaryHandset);
            // If the primary status cannot be read, the method returns and the secondary status is
            // not reported either.
            if (result != ErrorType.Success)
                return;
            var cradleSwitchChangePrimary = new CradleSwitchStateChange
            {
                BrivazoId = _initInfo.BrivazoId,
                OpId = _initInfo.OpId,
                Type = CswType.Handset,
                IsOffHook = statusPrimaryHandset
            };
            // The send runs on the thread pool and is awaited before the secondary cradle is
            // queried.
            await Task.Run(() => _messageService.SendCswStateChangedMessage(cradleSwitchChangePrimary));
            //--------------------------------------------------------------------------------
            // secondary cradle
            //--------------------------------------------------------------------------------
            result = await _brivazoAdapter.GetSecondaryHandsetHookStatus(out var statusSecondaryHandset);
            if (result != ErrorType.Success)
                return;
            // The secondary handset hook state is reported with the CswType.Headset type.
            var cradleSwitchChangeSecondary = new CradleSwitchStateChange
            {
                BrivazoId = _initInfo.BrivazoId,
                OpId = _initInfo.OpId,
                Type = CswType.Headset,
                IsOffHook = statusSecondaryHandset
            };
            await Task.Run(() => _messageService.SendCswStateChangedMessage(cradleSwitchChangeSecondary));
        }

        /// <summary>
        /// Adds the email alert from _initInfo to the alarm service, logging at Info if AddAlarm
        /// returns true and at Error otherwise.
        /// </summary>
        private async Task HandleStartEmailAlert()
        {
            if (await _alarmService.AddAlarm(_initInfo.EmailAlert))
            {
                AddToLog(LogLevel.Info, $"Email alert started alert:{JsonConvert.SerializeObject(_initInfo.EmailAlert, Formatting.Indented)}");
                return;
            }
            AddToLog(LogLevel.Error, $"Failed to start Email alert:{JsonConvert.SerializeObject(_initInfo.EmailAlert, Formatting.Indented)}");
        }

        /// <summary>
        /// Removes the email alert from _initInfo from the alarm service, logging at Info if
        /// RemoveAlarm returns true and at Error otherwise.
        /// </summary>
        private async Task HandleStopEmailAlert()
        {
            if (await _alarmService.RemoveAlarm(_initInfo.EmailAlert))
            {
                AddToLog(LogLevel.Info, $"Email alert stopped alert:{JsonConvert.SerializeObject(_initInfo.EmailAlert, Formatting.Indented)}");
                return;
            }
            AddToLog(LogLevel.Error, $"Failed to stop Email alert:{JsonConvert.SerializeObject(_initInfo.EmailAlert, Formatting.Indented)}");
        }

        /// <summary>
        /// handle linked op disconnected event and reset its alarms
        /// </summary>
        private async Task HandleLinkedOpDisconnected(int opId, int clientId)
        {
            // Each board reacts only when the disconnect concerns its own client ID, and other
            // client IDs are ignored. An Opra board passes the operator ID to the remote alarm
            // service, which works per operator.
            if (_boardInfo.IsOpra)
            {
                if (clientId == _initInfo.OpraId)
                {
                    AddToLog(LogLevel.Info, $"OP id:{opId}, disconnected from Opra id:{clientId}");
                    await _remoteAlarmService.OpDisconnected(opId);
                }
            }
            else
            {
                if (clientId == _initInfo.BrivazoId)
                {
                    AddToLog(LogLevel.Info, $"OP id:{opId}, disconnected from Brivazo id:{clientId}");
                    // A non-Opra board resets its whole alarm service, not only the alarms of the
                    // disconnected operator.
                    await _alarmService.Reset();
                }
            }
        }

        /// <summary>
        /// handle start alert on OP resource request
        /// </summary>
        private async Task HandleStartAlert(int opResourceId, int alarmId, StartAlertReasonType reason)
        {
            // This guard covers events that arrive before initialization has stored _initInfo.
            if (_initInfo == null)
            {
                AddToLog(LogLevel.Error, "Cannot alert on OP resource invalid configuration");
                return;
            }
            // IDs of zero or less are rejected before the lookup, so a default 0 never matches a
            // configured resource.
            if (opResourceId <= 0)
            {
                AddToLog(LogLevel.Error, $"Invalid alert on OP resource id {opResourceId}");
                return;
            }
            // The first configured SIP server entry with this resource ID is used; any later
            // duplicates are ignored.
            var opResource = _initInfo.SipServerInfos.FirstOrDefault(r => r.OpResourceId == opResourceId);
            if (opResource == null)
            {
                AddToLog(LogLevel.Error, $"Cannot alert on OP resource invalid op resource {opResourceId}");
                return;
            }
            // Only DtmfSequenceDetected starts an alarm, the resource's DtmfAlarm; every other
            // reason is logged as an error and nothing starts.
            switch (reason)
            {
                case StartAlertReasonType.DtmfSequenceDetected:
                    if (await _alarmService.AddAlarm(opResource.DtmfAlarm))
                    {
                        AddToLog(LogLevel.Info, $"Dtmf alert started alert:{JsonConvert.SerializeObject(opResource.DtmfAlarm, Formatting.Indented)}");
                        return;
                    }
                    AddToLog(LogLevel.Error, $"Failed to start Dtmf alert id: {opResource.DtmfAlarmId} Dtmf alert:{JsonConvert.SerializeObject(opResource.DtmfAlarm, Formatting.Indented)}");
                    break;
                default:
                    AddToLog(LogLevel.Error, $"Cannot alert on OP resource {opResourceId} invalid reason {reason}");
                    break;
            }
        }

        /// <summary>
        /// handle stop alert on OP resource request
        /// </summary>
        private async Task HandleStopAlert(int opResourceId, int alarmId, StopAlertReasonType reason)
        {
            if (_initInfo == null)
            {
                AddToLog(LogLevel.Error, "Cannot stop alert on OP resource invalid configuration");
                return;
            }
            if (opResourceId <= 0)
            {
                AddToLog(LogLevel.Error, $"Invalid alert on OP resource id {opResourceId}");
                return;
            }
            var opResource = _initInfo.SipServerInfos.FirstOrDefault(r => r.OpResourceId == opResourceId);
            if (opResource == null)
            {
                AddToLog(LogLevel.Error, $"Cannot stop alert on OP resource invalid op resource {opResourceId}");
                return;
            }
            // On hangup or acknowledgement both the DTMF alarm and the resource alarm are removed.
            // Each is logged only when its removal succeeds, and failed removals are not logged.
            if (reason == StopAlertReasonType.CallHangup || reason == StopAlertReasonType.CallAcknowledged)
            {
                if (await _alarmService.RemoveAlarm(opResource.DtmfAlarm))
                    AddToLog(LogLevel.Info, $"OP alert stopped reason:{reason} DTMF alert:{JsonConvert.SerializeObject(opResource.DtmfAlarm, Formatting.Indented)}");
                if (await _alarmService.RemoveAlarm(opResource.Alarm))
                    AddToLog(LogLevel.Info, $"OP alert stopped reason:{reason} alert:{JsonConvert.SerializeObject(opResource.Alarm, Formatting.Indented)}");
            }
            else
            {
                // For any other stop reason only the resource alarm is removed, and a failed
                // removal is logged as an error.
                if (await _alarmService.RemoveAlarm(opResource.Alarm))
                {
                    AddToLog(LogLevel.Info, $"OP alert stopped reason:{reason} alert:{JsonConvert.SerializeObject(opResource.Alarm, Formatting.Indented)}");
                    return;
                }
                AddToLog(LogLevel.Error, $"Failed to stop OP alert:{JsonConvert.SerializeObject(opResource.Alarm, Formatting.Indented)} reason:{reason}");
            }
        }

        /// <summary>
        /// hang up Sip calls to conference  
        /// </summary>
        private async Task DisconnectRadioChannelsToSipConference(bool all, int channelId = 0)
        {
            // The method does nothing until initialization has finished and _initInfo is set.
            if (!_isVocalSdkInitialized || _initInfo == null)
                return;
            if (all)
            {
                // With all set, every SIP server entry is visited. Entries whose CimResourceTypeId
                // equals 1 are skipped, and a failed hangup is logged without stopping the loop,
                // so the remaining channels are still hung up.
                foreach (var info in _initInfo.SipServerInfos)
                {
                    if (info.CimResourceTypeId == 1)
                        continue;
                    var result = await HangupConference(info.ChannelId);
                    if (result != ErrorType.Success)
                        AddToLog(LogLevel.Error, $"Failed to hangup conference {info.ConferenceAddress} for channel id {info.ChannelId} ");
                }
                return;
            }
            // Without all, only the first entry matching channelId is used. A null list, no match,
            // or a CimResourceTypeId of 1 ends the method without a hangup.
            var channelInfo = _initInfo.SipServerInfos?.FirstOrDefault(ch => ch.ChannelId == channelId);
            if (channelInfo == null || channelInfo.CimResourceTypeId == 1)
                return;
            var hangupResult = await HangupConference(channelId);
            if (hangupResult != ErrorType.Success)
                AddToLog(LogLevel.Error, $"Failed to hangup conference {channelInfo.ConferenceAddress} for channel id {channelId} ");

        }

        #endregion
        #region Public Method

        /// <summary>
        /// set the output status 
        /// </summary>
        public async Task<ErrorType> SetOutputGpio(OutputStatus status)
        {
            // A null status returns WrongParameter without changing _outputStatus or touching the
            // board.
            if (status == null)
                return ErrorType.WrongParameter;
            // The status is stored before any hardware write, so if a later adapter call fails,
            // _outputStatus holds the requested values, not those applied.
            _outputStatus = status;

            // Each output is written in a fixed order, and the first non-success result is
            // returned at once. Outputs after that point keep their previous hardware state.
            var result = await _brivazoAdapter.SetSelectedOutputMute(status.SelectedOutputMute);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetUnselectedOutputMute(status.UnselectedOutputMute);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetPrimaryTwelveVoltEnable(status.PrimaryTwelveVoltEnable);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetSecondaryTwelveVoltEnable(status.SecondaryTwelveVoltEnable);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetAuxMprEnable(status.AuxMpr);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetAuxPower(status.AuxPower);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetHandsetPower(status.HandsetPower);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetSelectedPower(status.SelectedPower);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetUnselectedPower(status.UnselectedPower);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetSelectedAudioLoopback(status.SelectedLoopback);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetUnselectedAudioLoopback(status.UnselectedLoopback);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetAuxOutputMute(status.AuxOutputMute);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetOpraOutputMute(status.OpraOutputMute);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetOpraPower(status.OpraPower);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetOpraOne12VEnable(status.OpraOne12VEnable);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetOpraTwo12VEnable(status.OpraTwo12VEnable);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetOpraThree12VEnable(status.OpraThree12VEnable);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetRelayOneEnable(status.RelayOneEnable);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetRelayTwoEnable(status.RelayTwoEnable);
            if (result != ErrorType.Success)
                return result;
            // The hub is notified only after all nineteen adapter calls have succeeded. An early
            // failure returns without publishing the new status.
            await _messageHubService.SendBrivazoOutputStatus(_outputStatus);
            return ErrorType.Success;
        }

        /// <summary>
        /// set the LED status 
        /// </summary>
        public async Task<ErrorType> SetOutputLed(LedStatus status)
        {
            // A null status returns WrongParameter without changing _ledStatus or any LED.
            if (status == null)
                return ErrorType.WrongParameter;
            // As in SetOutputGpio, the status is stored before writing, so it reflects the request
            // even when a later LED write fails.
            _ledStatus = status;
            var result = await _brivazoAdapter.SetSelectedRedLed(status.SelectedRedLed);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetSelectedGreenLed(status.SelectedGreenLed);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetUnselectedRedLed(status.UnselectedRedLed);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetUnselectedGreenLed(status.UnselectedGreenLed);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetBrivazoRedLed(status.BrivazoRedLed);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetBrivazoGreenLed(status.BrivazoGreenLed);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetSpareRedLed(status.SpareRedLed);
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetSpareGreenLed(status.SpareGreenLed);
            if (result != ErrorType.Success)
                return result;
            // The last five fields are nullable, and a null value is sent as its type's default
            // rather than being skipped.
            result = await _brivazoAdapter.SetLcdBackLight(status.LcdBackLight.GetValueOrDefault());
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetAuxRedLed(status.AuxRedLed.GetValueOrDefault());
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetAuxGreenLed(status.AuxGreenLed.GetValueOrDefault());
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetOpraRedLed(status.OpraRedLed.GetValueOrDefault());
            if (result != ErrorType.Success)
                return result;
            result = await _brivazoAdapter.SetOpraGreenLed(status.OpraGreenLed.GetValueOrDefault());
            if (result != ErrorType.Success)
                return result;
            // The LED status is published to the hub only when every write above succeeded.
            await _messageHubService.SendBrivazoLedStatus(_ledStatus);
            return ErrorType.Success;
        }

        #endregion
    }
}
