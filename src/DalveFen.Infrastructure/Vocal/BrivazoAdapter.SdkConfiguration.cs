/*
 * Configures and drives the vocal SDK for this adapter. It writes configuration parameters and
 * reads them back to check them, sets device defaults for the detected board, sets per-channel
 * gains, and turns sample recording on and off. It also turns SDK control and channel events into
 * callbacks, which run on the thread pool. The public methods share `_lockObj` through a timed
 * `Monitor.TryEnter`, require `_isSdkInitialized`, and return an `ErrorType` inside an already
 * completed `Task`. `ConfigureRuntimeParameters` needs `_initInfo` set, and it applies the board
 * defaults before it marks the radio channel and then the phone channel as audio devices.
 */
using Microsoft.Extensions.Configuration;
using NLog;
using DalveFen.Infrastructure.Vocal.Dtos;
using vocal_tellaro_gateway;

#nullable disable

namespace DalveFen.Infrastructure.Vocal
{
    public partial class BrivazoAdapter : VocalWrapper, IBrivazoAdapter
    {
        /// <summary>
        /// Control identifiers for the LCD up, down and OK buttons on OPRA boards.
        /// `HandleOpraControlChanged` matches them next to the `Control` enum values, which it uses
        /// for every other OPRA input.
        /// </summary>
        private const int OPRA_LCD_BUTTON_UP_PRESS = 1030;
        private const int OPRA_LCD_BUTTON_DOWN_PRESS = 1031;
        private const int OPRA_LCD_BUTTON_OK_PRESS = 1032;

        /// <summary>
        /// Writes the radio channel's VoIP AGC settings and two IPBX tone settings through
        /// `SetVocalConfigParameter`. Because `&amp;=` on bools does not short-circuit, all seven
        /// writes run even after one fails, and the result is true only if every write was
        /// confirmed. When `info` is null, the enable flag is written as "0" and the numeric values
        /// are passed on as null.
        /// </summary>
        private bool ConfigureAudioSettings(InitInfo info)
        {
            AddToLog(LogLevel.Trace, $"Voip Agc enable {info?.IsVoipAgcEnabled} center shift:{info?.VoipAgcCenterShiftLevel}, exponent max:{info?.VoipAgcExponentMaxValue}, silence threshold:{info?.VoipAgcSilenceThresholdValue}, silence hangover:{info?.VoipAgcSilenceHangoverValue}");
            // Parameter names carry the numeric value of `ClientChannel.RadioChannel` as a prefix,
            // so the same setting is kept per channel.
            var result = SetVocalConfigParameter($"{(int)ClientChannel.RadioChannel}_voip_agc_enable", info?.IsVoipAgcEnabled == true ? "1" : "0");
            result &= SetVocalConfigParameter($"{(int)ClientChannel.RadioChannel}_voip_agc_center_shift", info?.VoipAgcCenterShiftLevel.ToString());
            result &= SetVocalConfigParameter($"{(int)ClientChannel.RadioChannel}_voip_agc_exponent_max", info?.VoipAgcExponentMaxValue.ToString());
            result &= SetVocalConfigParameter($"{(int)ClientChannel.RadioChannel}_voip_agc_silence_threshold", info?.VoipAgcSilenceThresholdValue.ToString());
            result &= SetVocalConfigParameter($"{(int)ClientChannel.RadioChannel}_voip_agc_silence_hangover", info?.VoipAgcSilenceHangoverValue.ToString());

            result &= SetVocalConfigParameter("ipbx_initial_dial_tone", "0 0 0");
            result &= SetVocalConfigParameter("ipbx_tone_gain", "-100");

            return result;
        }

        /// <summary>
        /// Unlike `ConfigureAudioSettings`, this method dereferences `info` directly, so `info`
        /// must not be null. Enabling writes the flag and the channel to record. Disabling writes
        /// "0" and then removes any recording file left from an earlier session.
        /// </summary>
        private bool ConfigureVoipAgcSampleAudioRecording(InitInfo info)
        {
            bool result;
            if (info.IsVoipAgcSampleRecordingEnabled)
            {
                result = SetVocalConfigParameter("voip_agc_sample_record_enable", "1");
                result &= SetVocalConfigParameter("voip_agc_sample_record_channel", info.VoipAgcSampleRecordingChannel.ToString());
            }
            else
            {
                result = SetVocalConfigParameter("voip_agc_sample_record_enable", "0");
                // The file is deleted only after the disable flag has been written, whether or not
                // that write was confirmed.
                if (File.Exists(VOCAL_AGC_SAMPLE_RECORDING_FILE))
                    File.Delete(VOCAL_AGC_SAMPLE_RECORDING_FILE);
            }

            return result;
        }

        /// <summary>
        /// Writes a parameter and reads it back to confirm it. The comparison ignores case, so
        /// "ABC" written and "abc" read counts as success. An empty or null read-back is also
        /// treated as success. With `isComparable` false, a mismatching read-back is accepted. Any
        /// exception from the SDK calls is logged and turns into false rather than propagating.
        /// </summary>
        private bool SetVocalConfigParameter(string name, string value, bool isComparable = true)
        {
            try
            {
                SetCfgParameter(name, value);
                var readValue = GetCfgParameter(name);
                if (!string.IsNullOrEmpty(readValue))
                {
                    if (value?.ToLower() != readValue?.ToLower() && isComparable)
                    {
                        AddToLog(LogLevel.Error, $"Error setting Vocal config parameter:{name}, value:{value}, read:{readValue}, error");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, $"Error setting Vocal config parameter:{name}, value:{value}, error{ex.Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Brings both client channels into their runtime state. It stops at the first failed step:
        /// a missing `_initInfo`, failed device defaults, or a device type that could not be set.
        /// Each channel gets a reconfigure event right after its device type is written, and the
        /// return value of `SetEvent` is not checked.
        /// </summary>
        private bool ConfigureRuntimeParameters()
        {
            if (_initInfo == null)
                return false;

            if (!SetDeviceDefaults())
                return false;

            if (!SetChannelDeviceType((ushort)ClientChannel.RadioChannel))
            {
                AddToLog(LogLevel.Error, $"Cannot set device type channel:{(int)ClientChannel.RadioChannel}");
                return false;
            }
            SetEvent(EVENT__DEV_CMD_RECONFIGURE, (int)ClientChannel.RadioChannel);
            if (!SetChannelDeviceType((ushort)ClientChannel.PhoneChannel))
            {
                AddToLog(LogLevel.Error, $"Cannot set device type channel:{(int)ClientChannel.PhoneChannel}");
                return false;
            }
            SetEvent(EVENT__DEV_CMD_RECONFIGURE, (int)ClientChannel.PhoneChannel);

            return true;
        }


        /// <summary>
        /// Runs synchronously under `_lockObj` and returns an already completed task. If the lock
        /// cannot be taken within `_timeout`, it returns `NotSafeToEnter` directly instead of going
        /// through `Exit`. Ata recording uses `filename`, `limit`, `firstChannel` and
        /// `channelCount`, while Agc and Lec use only `firstChannel`. Ata needs `channelCount` of
        /// at least 1, because `UpdateRecordChannelCount` rejects zero, so the default argument
        /// makes that branch report `VocalSdkError`.
        /// </summary>
        public Task<ErrorType> EnableChannelRecording(RecordingChannelType channelType, int firstChannel, int channelCount = 0, String filename = "", int limit = 0)
        {
            var lockTaken = false;
            bool rslt = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));
                    if (channelType == RecordingChannelType.Undefined)
                        return Task.FromResult(Exit(ErrorType.WrongParameter));

                    // Every write in a branch runs even if an earlier one failed, because bools
                    // are combined with `&=`. One failure still makes the whole call report an
                    // error.
                    if (channelType == RecordingChannelType.Ata)
                    {
                        rslt = SetVocalConfigParameter($"ata_record_sample_enable", "1");
                        rslt &= SetVocalConfigParameter($"ata_record_sample_filename", filename);
                        rslt &= SetVocalConfigParameter($"ata_record_sample_limit", limit.ToString());
                        rslt &= UpdateRecordChannelCount(firstChannel, channelCount);

                    }
                    else if (channelType == RecordingChannelType.Agc)
                    {
                        rslt = SetVocalConfigParameter($"voip_agc_sample_record_enable", "1");
                        rslt &= SetVocalConfigParameter($"voip_agc_sample_record_channel", firstChannel.ToString());
                    }
                    else if (channelType == RecordingChannelType.Lec)
                    {
                        rslt = SetVocalConfigParameter($"voip_lec_sample_record_enable", "1");
                        rslt &= SetVocalConfigParameter($"voip_lec_sample_record_channel", firstChannel.ToString());
                    }

                    if (rslt)
                    {
                        AddToLog(LogLevel.Trace, $"Channel {channelType} recording on channel {firstChannel} count {channelCount} configured to start. Filename: {filename}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }
                    else
                        AddToLog(LogLevel.Error, "Failed to EnableChannelRecording");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }
                else
                    AddToLog(LogLevel.Error, "ReEntering detected");
                return Task.FromResult(ErrorType.NotSafeToEnter);

            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lockObj);
                }
            }

        }

        /// <summary>
        /// The enable flag to clear is chosen by a nested conditional. Agc and Lec map to their own
        /// flags, and every other type, `Undefined` included, clears the Ata flag. On success
        /// `recordingFilename` says where the samples went. For Ata it is read back from the
        /// configuration, for Lec it is two names joined by ';', and for `Undefined` it stays
        /// empty.
        /// </summary>
        public Task<ErrorType> DisableChannelRecording(RecordingChannelType channelType, out string recordingFilename)
        {
            var lockTaken = false;
            recordingFilename = "";
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Only the enable flag is written. The Ata filename, limit and channel list
                    // stay configured, so the filename can still be read below.
                    bool rslt = SetVocalConfigParameter(channelType == RecordingChannelType.Agc ? "voip_agc_sample_record_enable" : channelType == RecordingChannelType.Lec ? "voip_lec_sample_record_enable" : $"ata_record_sample_enable", "0");
                    if (rslt)
                    {
                        if (channelType == RecordingChannelType.Ata)
                            recordingFilename = GetCfgParameter("ata_record_sample_filename");
                        else if (channelType == RecordingChannelType.Agc)
                            recordingFilename = VOCAL_AGC_SAMPLE_RECORDING_FILE; // Fixed file name defined by VOCAL SDK
                        else if (channelType == RecordingChannelType.Lec)
                            recordingFilename = "lec_rx.pcm;lec_tx.pcm"; // Fixed file name defined by VOCAL SDK

                        AddToLog(LogLevel.Trace, $"Channel {channelType} recording on channel configured to stop.");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }
                    else
                        AddToLog(LogLevel.Error, "Failed to DisableChannelRecording");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }
                else
                    AddToLog(LogLevel.Error, "ReEntering detected");
                return Task.FromResult(ErrorType.NotSafeToEnter);

            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lockObj);
                }
            }

        }

        /// <summary>
        /// Reports whether the chosen recording type's enable flag is set. Only an exact "1" read
        /// from the configuration counts as enabled. An `Undefined` type keeps the initial "0", and
        /// a null or empty read-back gives false. The method succeeds whenever the lock is taken
        /// and the SDK is initialized, even if the read found nothing.
        /// </summary>
        public Task<ErrorType> IsChannelRecordingEnabled(RecordingChannelType channelType, out bool isEnabled)
        {
            var lockTaken = false;
            isEnabled = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    string result = "0";
                    if (channelType == RecordingChannelType.Ata)
                        result = GetCfgParameter("ata_record_sample_enable");
                    else if (channelType == RecordingChannelType.Agc)
                        result = GetCfgParameter("voip_agc_sample_record_enable");
                    else if (channelType == RecordingChannelType.Lec)
                        result = GetCfgParameter("voip_lec_sample_record_enable");

                    if (!string.IsNullOrEmpty(result) && result == "1")
                        isEnabled = true;

                    AddToLog(LogLevel.Trace, $"Channel {channelType} recording is {(isEnabled ? "enabled" : "disabled")}. Config param:{result}");
                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                    AddToLog(LogLevel.Error, "ReEntering detected");
                return Task.FromResult(ErrorType.NotSafeToEnter);

            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lockObj);
                }
            }
        }

        /// <summary>
        /// Picks the default control set by board type. OPRA boards get `SetOpraDeviceDefaults`,
        /// and every other board gets `SetBrivazoDeviceDefaults`.
        /// </summary>
        private bool SetDeviceDefaults()
        {
            AddToLog(LogLevel.Trace, "Setting device default values.");
            if (_boardInfo.IsOpra)
                return SetOpraDeviceDefaults();

            return SetBrivazoDeviceDefaults();
        }

        /// <summary>
        /// Applies five control levels and turns on two handset LEDs. A negative return from any
        /// SDK call aborts at once and leaves the later defaults unset. The sequence only reports
        /// success when every step returns zero or more.
        /// </summary>
        private bool SetBrivazoDeviceDefaults()
        {
            AddToLog(LogLevel.Trace, "Setting device default values. [BRIVAZO]");

            // These controls significantly affect speaker and mic levels, though, based
            // on the BRIVAZO-E1 default photos we used as a starting point.
            if (SetControl((int)Control.VOLUME_CONTROL_MIX, 25) < 0)
                return false;   // Both radio and phone channels, 1-bit steps, zero is mute.
            if (SetControl((int)Control.XFORMER_GAIN, 1) < 0)
                return false;   // Radio channel, 3dB steps, zero is max attenuation.
            if (SetControl((int)Control.XFORMER_4WIRE_GAIN, 1) < 0)
                return false;   // Radio channel, 3dB steps, zero is max attenuation.
            if (SetControl((int)Control.RING_DETECT_BALANCE, 1) < 0)
                return false;   // Phone channel, 3dB steps, zero is max attenuation.
            if (SetControl((int)Control.VOLUME_CONTROL, 1) < 0)
                return false;   // Phone channel, 3dB steps, zero is max attenuation.

            if (SetLed((int)SpecControl.BRIVAZO_LED_E1_HANDSET_0, -1, 1) < 0)
                return false;
            if (SetLed((int)SpecControl.BRIVAZO_LED_E1_HANDSET_1, -1, 1) < 0)
                return false;
            return true;
        }

        /// <summary>
        /// OPRA boards set only three of the mix and transformer controls, all to zero, and light a
        /// single handset LED. The Brivazo ring-detect and phone volume controls and the second LED
        /// are not touched here.
        /// </summary>
        private bool SetOpraDeviceDefaults()
        {
            AddToLog(LogLevel.Trace, "Setting device default values. [OPRA]");

            // These controls significantly affect speaker and mic levels, though, based
            // on the BRIVAZO-E1 default photos we used as a starting point.
            if (SetControl((int)Control.VOLUME_CONTROL_MIX, 0) < 0)
                return false;   // Both radio and phone channels, 1-bit steps, zero is mute.
            if (SetControl((int)Control.XFORMER_GAIN, 0) < 0)
                return false;   // Radio channel, 3dB steps, zero is max attenuation.
            if (SetControl((int)Control.XFORMER_4WIRE_GAIN, 0) < 0)
                return false;   // Radio channel, 3dB steps, zero is max attenuation.
            if (SetLed((int)SpecControl.BRIVAZO_LED_E1_HANDSET_0, -1, 1) < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Writes the audio device type for the channel and returns true without reading it back.
        /// The caller sends the reconfigure event that makes the new type take effect.
        /// </summary>
        private bool SetChannelDeviceType(ushort channelNumber)
        {
            AddToLog(LogLevel.Trace, $"Channel {channelNumber} set device type [audio]");

            SetIntParameter(Symlist.parm__ipbx_device_type, channelNumber, (ushort)DeviceType.Audio);

            return true;
        }

        /// <summary>
        /// Only the low byte of the status value is kept as the device type. For example, a raw
        /// value of 0x0102 yields device type 0x02.
        /// </summary>
        private DeviceType GetChannelDeviceType(ushort channelNumber)
        {
            return (DeviceType)(GetIntParameter(Symlist.stat__ipbx_device_type, channelNumber) & 0xFF);
        }

        /// <summary>
        /// Reads the control's current value once, then dispatches it to the matching OPRA
        /// callback. Boolean callbacks receive `val &gt; 0`. Callbacks are started with `Task.Run`
        /// and are not awaited, so this handler returns at once. Callbacks from successive events
        /// can run in any order, and their exceptions are not observed here. Unknown controls are
        /// only logged.
        /// </summary>
        private void HandleOpraControlChanged(int control)
        {
            // The return code of `GetControl` is ignored, so the value is dispatched even if the
            // read failed.
            GetControl(control, out int val);
            switch (control)
            {
                case (int)Control.BNC_INPUT_VOLUME:
                    _ = Task.Run(() => OnAuxVolumeChanged(val));
                    break;
                case (int)Control.BNC_INPUT_IRQ:
                    _ = Task.Run(() => OnAuxButtonChanged(val > 0));
                    break;
                case (int)Control.SWITCH_COUNT:
                    _ = Task.Run(() => OnOpraSwitchChanged(val > 0));
                    break;
                case (int)Control.INPUT_1_PRESENT:
                    _ = Task.Run(() => OnInput1Detected(val > 0));
                    break;
                case (int)Control.INPUT_2_PRESENT:
                    _ = Task.Run(() => OnInput2Detected(val > 0));
                    break;
                case OPRA_LCD_BUTTON_OK_PRESS:
                    _ = Task.Run(() => OnLcdCenterButtonChanged(val > 0));
                    break;
                case OPRA_LCD_BUTTON_UP_PRESS:
                    _ = Task.Run(() => OnLcdUpButtonChanged(val > 0));
                    break;
                case OPRA_LCD_BUTTON_DOWN_PRESS:
                    _ = Task.Run(() => OnLcdDownButtonChanged(val > 0));
                    break;
            }
            AddToLog(LogLevel.Trace, $"Input control change handled, value:{val}");
        }

        /// <summary>
        /// The Brivazo counterpart of `HandleOpraControlChanged`. Volume, button, pedal, hook and
        /// LCD changes go to callbacks on the thread pool. The four PTT sense controls are only
        /// stored in fields for later reads and raise no callback.
        /// </summary>
        private void HandleBrivazoControlChanged(int control)
        {
            GetControl(control, out int val);
            switch (control)
            {
                case (int)Control.VOLUME_LEVEL_A:
                    _ = Task.Run(() => OnSelectedVolumeChanged(val));
                    break;
                case (int)Control.VOLUME_LEVEL_B:
                    _ = Task.Run(() => OnUnselectedVolumeChanged(val));
                    break;
                case (int)Control.PUSH_BUTTON_A:
                    _ = Task.Run(() => OnSelectedButtonChanged(val > 0));
                    break;
                case (int)Control.PUSH_BUTTON_B:
                    _ = Task.Run(() => OnUnselectedButtonChanged(val > 0));
                    break;
                case (int)Control.EXTERNAL_SENSE:
                    _ = Task.Run(() => OnFootPedalDetected(val > 0));
                    break;
                case (int)Control.FOOT_PEDAL_SELECTED_PTT_SENSE:
                    // PTT states are kept as plain fields set on the event thread, and any value
                    // above zero counts as pressed.
                    _footPedalPttStatus = val > 0;
                    break;
                case (int)Control.FLYING_PEDALS_PTT:
                    _auxPttStatus = val > 0;
                    break;
                case (int)Control.PRIMARY_HANDSET_PTT:
                    _primaryHandsetPttStatus = val > 0;
                    break;
                case (int)Control.SECONDARY_HANDSET_PTT:
                    _secondaryHandsetPttStatus = val > 0;
                    break;
                case (int)Control.PHONE_OFFHOOK_STATUS:
                    _ = Task.Run(() => OnPrimaryHandsetHookStateChanged(val > 0));
                    break;
                case (int)Control.EXTERNAL_PHONE_OFFHOOK_STATUS:
                    _ = Task.Run(() => OnSecondaryHandsetHookStateChanged(val > 0));
                    break;
                case (int)Control.LCD_BUTTON_OK_PRESS:
                    _ = Task.Run(() => OnLcdCenterButtonChanged(val > 0));
                    break;
                case (int)Control.LCD_BUTTON_UP_PRESS:
                    _ = Task.Run(() => OnLcdUpButtonChanged(val > 0));
                    break;
                case (int)Control.LCD_BUTTON_DOWN_PRESS:
                    _ = Task.Run(() => OnLcdDownButtonChanged(val > 0));
                    break;
            }
            AddToLog(LogLevel.Trace, $"Input control change handled, value:{val}");
        }

        /// <summary>
        /// When the radio or phone channel finishes starting up, this applies the hardware gain
        /// correction and then the voice gains. The radio channel uses the active TX and RX gains
        /// from `_initInfo`. The phone channel gets TX 0 and the inactive RX gain. `_initInfo` must
        /// be non-null here. Failures are only logged, and other channels are only logged.
        /// </summary>
        private void HandleChannelStartupCompleteEvent(int channel, int value)
        {
            var deviceType = GetChannelDeviceType((ushort)channel);
            AddToLog(LogLevel.Trace, $"Channel {channel} startup completed ({value}). Device type {deviceType}");

            if (channel == (int)ClientChannel.RadioChannel)
            {
                if (!SetHardwareGainCorrection((ushort)ClientChannel.RadioChannel, 6491, 5785))
                    AddToLog(LogLevel.Error, $"Cannot set hardware gain channel:{(int)ClientChannel.RadioChannel}");

                if (!SetChannelVoiceGains((ushort)ClientChannel.RadioChannel, _initInfo.ActiveIpbxVoiceTxGain, _initInfo.ActiveIpbxVoiceRxGain))
                    AddToLog(LogLevel.Error, $"Cannot set voice gain channel:{(int)ClientChannel.RadioChannel}");
            }
            if (channel == (int)ClientChannel.PhoneChannel)
            {
                if (!SetHardwareGainCorrection((ushort)ClientChannel.PhoneChannel, 6491, 5785))
                    AddToLog(LogLevel.Error, $"Cannot set hardware gain channel:{(int)ClientChannel.PhoneChannel}");

                if (!SetChannelVoiceGains((ushort)ClientChannel.PhoneChannel, 0, _initInfo.InactiveIpbxVoiceRxGain))
                    AddToLog(LogLevel.Error, $"Cannot set voice gain channel:{(int)ClientChannel.PhoneChannel}");
            }
        }

        /// <summary>
        /// Marks the SIP resource for the channel as idle and out of conference, then raises
        /// `OnChannelDisconnect` on the thread pool. Only the first entry with a matching
        /// `ChannelId` is updated. The callback still fires when `_initInfo` or the match is
        /// missing.
        /// </summary>
        private void HandleChannelDisconnectEvent(int channel, int status)
        {
            if (_initInfo != null)
            {
                var sipResource = _initInfo.SipServerInfos?.FirstOrDefault(ch => ch.ChannelId == channel);
                if (sipResource != null)
                {
                    sipResource.IsInConference = false;
                    sipResource.ChannelStatus = ChannelState.Idle;
                }
            }
            _ = Task.Run(() => OnChannelDisconnect(channel));
            AddToLog(LogLevel.Trace, $"Voice over Ip channel {channel} is disconnected:0x{status:x2}");
        }

        /// <summary>
        /// Mirrors `HandleChannelDisconnectEvent`: the first matching SIP resource becomes
        /// connected and in conference, and then `OnChannelConnect` runs on the thread pool whether
        /// or not a match was found.
        /// </summary>
        private void HandleChannelConnectEvent(int channel, int status, int val)
        {
            if (_initInfo != null)
            {
                var sipResource = _initInfo.SipServerInfos?.FirstOrDefault(ch => ch.ChannelId == channel);
                if (sipResource != null)
                {
                    sipResource.IsInConference = true;
                    sipResource.ChannelStatus = ChannelState.Connected;
                }
            }
            _ = Task.Run(() => OnChannelConnect(channel));
            AddToLog(LogLevel.Trace, $"Voice over Ip channel {channel} is connected:0x{status:x2}, value:0x{val:x2}");
        }

        /// <summary>
        /// Decodes the packed registration value. Bits 0–10 hold the status, bits 11–14 the
        /// provider index, and bit 15 marks an unregister. Statuses of 100 or below mean the
        /// attempt is in progress, exactly 200 means success, and anything else is an error. For
        /// example, 0x10C8 gives index 2, status 200 and no unregister flag, so the event is
        /// `Registered`. 0x80C8 gives index 0, status 200 and the flag set, so the event is
        /// `Unregistered`.
        /// </summary>
        private void HandleChannelSipRegistrationEvent(int channel, int val)
        {
            AddToLog(LogLevel.Trace, $"Sip channel {channel} registration:0x{channel}, value:0x{val:x2}");

            SipRegistrationEventType registrationEvent = SipRegistrationEventType.Invalid;

            // The mask 0xf stops the index at bit 14, so the unregister flag in bit 15 cannot leak
            // into it.
            int provider_index = (val >> 11) & 0xf;
            int provider_status = val & 0x7FF;
            int provider_unreg = (val >> 15) & 0x1;
            AddToLog(LogLevel.Trace, $"VOIP Provider channel {channel} flags. provider Index:{provider_index}, provider status:{provider_status}, un-register flag:{provider_unreg}");

            if (provider_unreg != 0)
            {
                if (provider_status <= 100)
                {
                    registrationEvent = SipRegistrationEventType.TryingToUnregister;
                    AddToLog(LogLevel.Trace, $"VOIP Provider channel {channel} trying to un-register...");
                }
                else if (provider_status == 200)
                {
                    registrationEvent = SipRegistrationEventType.Unregistered;
                    AddToLog(LogLevel.Trace, $"VOIP Provider channel {channel} un-registered successfully.");
                }
                else
                {
                    registrationEvent = SipRegistrationEventType.ErrorWhileUnregistering;
                    AddToLog(LogLevel.Trace, $"VOIP Provider channel {channel}  error while un-registering.");
                }
            }
            else
            {
                if (provider_status <= 100)
                {
                    registrationEvent = SipRegistrationEventType.TryingToRegister;
                    AddToLog(LogLevel.Trace, $"VOIP Provider channel {channel}  trying to register...");
                }
                else if (provider_status == 200)
                {
                    registrationEvent = SipRegistrationEventType.Registered;
                    AddToLog(LogLevel.Trace, $"VOIP Provider channel {channel}  registered successfully.");
                }
                else
                {
                    registrationEvent = SipRegistrationEventType.ErrorWhileRegistering;
                    AddToLog(LogLevel.Trace, $"VOIP Provider channel {channel}  error while registering.");
                }
            }
            // `Invalid` is only the initial value, because both branches above assign one of six
            // concrete events before the callback starts.
            _ = Task.Run(() => OnChannelSipRegistration(channel, registrationEvent));
        }

        /// <summary>
        /// Passes the arguments to `SystemStartup` with "VocalWrapper" placed first. For example,
        /// ("-x") becomes {"VocalWrapper", "-x"}. A non-negative return counts as success.
        /// </summary>
        private bool VocalSystemStartup(params string[] arguments)
        {
            string[] fullArguments = new string[arguments.Length + 1];
            fullArguments[0] = "VocalWrapper";
            Array.Copy(arguments, 0, fullArguments, 1, arguments.Length);
            return SystemStartup(fullArguments) >= 0;
        }

        /// <summary>
        /// Shuts down the SDK only if it was initialized, and closes the log file only if vocal
        /// debugging is on. An exception from either step is logged and reported as false. The
        /// method does not change `_isSdkInitialized` itself.
        /// </summary>
        private bool VocalSystemShutdown()
        {
            try
            {
                if (_isSdkInitialized)
                    SystemShutdown();
                if (_isVocalDebuggingEnabled)
                    LogFileShutdown();
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Error shutting down Vocal interface: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes both voice gains and reads them back for logging. The `ushort` read-back is cast
        /// to `short` so negative gains print correctly, for example 65436 prints as -100. The
        /// speech-gain-change event then applies the values, and its result is only logged. The
        /// method returns true whatever the SDK reports.
        /// </summary>
        private bool SetChannelVoiceGains(ushort channelNumber, int tx, int rx)
        {
            AddToLog(LogLevel.Trace, $"Channel {channelNumber} set voice gain rx {rx}, tx {tx}");

            SetIntParameter(Symlist.parm__ipbx_voice_tx_gain, channelNumber, tx);
            SetIntParameter(Symlist.parm__ipbx_voice_rx_gain, channelNumber, rx);

            ushort rxGain = GetIntParameter(Symlist.parm__ipbx_voice_rx_gain, channelNumber);
            ushort txGain = GetIntParameter(Symlist.parm__ipbx_voice_tx_gain, channelNumber);
            AddToLog(LogLevel.Info, $"Get voice gain correction rx:{(short)rxGain} tx:{(short)txGain}");
            int result = SetEvent(EVENT__SPEECH_GAIN_CHANGE, channelNumber);
            AddToLog(LogLevel.Info, $"Channel {channelNumber} set voice gain rx {rx}, tx {tx}, result:{result}");

            return true;
        }

        /// <summary>
        /// Logs the current decode gain as a signed value, writes the new one, and raises the
        /// speech-gain-change event so it takes effect. The method returns true without checking
        /// any of these calls.
        /// </summary>
        private bool SetChannelRtpDecodeGain(ushort channelNumber, int decodeGain)
        {
            ushort val = GetIntParameter(Symlist.parm__rtp_decode_gain, channelNumber);
            AddToLog(LogLevel.Info, $"Channel {channelNumber} set rtp decode gain {decodeGain}, current decode gain {(short)val}");
            SetIntParameter(Symlist.parm__rtp_decode_gain, channelNumber, decodeGain);
            SetEvent(EVENT__SPEECH_GAIN_CHANGE, channelNumber);
            return true;
        }
        /// <summary>
        /// Same sequence as `SetChannelRtpDecodeGain`, applied to the encode gain parameter.
        /// </summary>
        private bool SetChannelRtpEncodeGain(ushort channelNumber, int encodeGain)
        {
            ushort val = GetIntParameter(Symlist.parm__rtp_encode_gain, channelNumber);
            AddToLog(LogLevel.Info, $"Channel {channelNumber} set rtp encode gain {encodeGain}, current encode gain {(short)val}");
            SetIntParameter(Symlist.parm__rtp_encode_gain, channelNumber, encodeGain);
            SetEvent(EVENT__SPEECH_GAIN_CHANGE, channelNumber);
            return true;
        }
        /// <summary>
        /// Writes the RX and TX hardware gain corrections for the channel and reads them back only
        /// for the trace log. Unlike the voice gains, no gain-change event is raised here, and the
        /// method always returns true.
        /// </summary>
        private bool SetHardwareGainCorrection(ushort channelNumber, int rxGainCorrection, int txGainCorrection)
        {
            AddToLog(LogLevel.Trace, $"Set hardware gain correction rx:{rxGainCorrection} tx:{txGainCorrection}");

            SetIntParameter(Symlist.parm__hw_rx_gain_correction, channelNumber, rxGainCorrection);
            SetIntParameter(Symlist.parm__hw_tx_gain_correction, channelNumber, txGainCorrection);
            ushort rxGain = GetIntParameter(Symlist.parm__hw_rx_gain_correction, channelNumber);
            ushort txGain = GetIntParameter(Symlist.parm__hw_tx_gain_correction, channelNumber);
            AddToLog(LogLevel.Trace, $"Get hardware gain correction rx:{rxGain} tx:{txGain}");

            return true;
        }

        /// <summary>
        /// Builds the Ata recording channel list as an inclusive range. First channel 3 with count
        /// 4 gives "3-6", and count 1 gives just "3". A count of zero or less writes nothing and
        /// returns false.
        /// </summary>
        private bool UpdateRecordChannelCount(int firstChannelNumber, int channelCount)
        {
            if (channelCount <= 0)
                return false;

            string channelList = $"{firstChannelNumber}-{firstChannelNumber + channelCount - 1}";
            if (channelCount == 1)
                channelList = $"{firstChannelNumber}";
            bool result = SetVocalConfigParameter("ata_record_sample_channel_list", channelList);
            AddToLog(LogLevel.Info, $"Channel record list first channel:{firstChannelNumber} count:{channelCount} set to {channelList} result:{result}");
            return result;
        }

        /// <summary>
        /// Reads the selected-volume control, `VOLUME_LEVEL_A`, under the shared lock. A
        /// non-negative `GetControl` result means success, and `val` then holds the level. A lock
        /// timeout returns `NotSafeToEnter` directly, as in the recording methods.
        /// </summary>
        public Task<ErrorType> GetSelectedVolume(out int val)
        {
            var lockTaken = false;
            val = 0;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    if (GetControl((int)Control.VOLUME_LEVEL_A, out val) >= 0)
                    {
                        AddToLog(LogLevel.Trace, $"Current selected volume {val}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }
                    AddToLog(LogLevel.Error, "Failed to GetSelectedVolume");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }
                AddToLog(LogLevel.Error, "ReEntering detected");
                return Task.FromResult(ErrorType.NotSafeToEnter);

            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lockObj);
                }
            }
        }

        /// <summary>
        /// Same pattern as `GetSelectedVolume`, reading the unselected-volume control,
        /// `VOLUME_LEVEL_B`.
        /// </summary>
        public Task<ErrorType> GetUnselectedVolume(out int val)
        {
            var lockTaken = false;
            val = 0;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    if (GetControl((int)Control.VOLUME_LEVEL_B, out val) >= 0)
                    {
                        AddToLog(LogLevel.Trace, $"Current unselected volume {val}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }
                    AddToLog(LogLevel.Error, "Failed to GetUnSelectedVolume");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }
                AddToLog(LogLevel.Error, "ReEntering detected");
                return Task.FromResult(ErrorType.NotSafeToEnter);

            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lockObj);
                }
            }
        }
    }
}
