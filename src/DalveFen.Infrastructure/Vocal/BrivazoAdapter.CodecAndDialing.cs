/*
 * Drives an audio codec, its amplifier gains, analog loopback and conference calls through the
 * vocal SDK inherited from VocalWrapper. Every public method follows one pattern: wait up to
 * _timeout for _lockObj, return NotSafeToEnter if it cannot be taken, otherwise call the SDK and
 * wrap the ErrorType in a completed Task, so all work runs synchronously on the caller's thread.
 * Apart from the two conference methods, each method first checks _isSdkInitialized and returns
 * Uninitialized before touching hardware. The codec methods write fixed registers through I2CRead8
 * and I2CWrite8, some as read-modify-write. The conference methods look up a channel's entry in
 * _initInfo and raise SDK events for off-hook, dial and on-hook.
 */
using NLog;
using DalveFen.Infrastructure.Audio.Dtos;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Infrastructure.Vocal.Dtos;
using vocal_tellaro_gateway;
using VocalWrapper = vocal_tellaro_gateway.VocalWrapper;

namespace DalveFen.Infrastructure.Vocal
{
    public partial class BrivazoAdapter : VocalWrapper, IBrivazoAdapter
    {
        /// <summary>
        /// Mute wins over value: when mute is true, value is ignored and only gain 530 is set to
        /// VocalSdkMuteValue. When mute is false or null and value is null, nothing is written and
        /// Success is returned.
        /// </summary>
        public Task<ErrorType> SetTpa0712PrimaryHandsetGain(int? value, bool? mute)
        {
            var lockTaken = false;
            try
            {
                // TryEnter leaves lockTaken false if _timeout passes, and the finally block only
                // releases a lock that was actually taken. Returns inside the try still run the
                // finally, so the lock is held until the SDK call has finished.
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);   
                if (lockTaken)
                {
                   
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));

                    if (mute.HasValue && mute.Value)
                    {
                        if (SetGain(530, VocalSdkMuteValue) < 0)
                        {
                            AddToLog(LogLevel.Error, "Failed to SetTpa0712PrimaryHandsetGain");
                            return Task.FromResult(Exit(ErrorType.VocalSdkError));
                        }
                        AddToLog(LogLevel.Trace, $"Set Primary handset muted [CODEC] {VocalSdkMuteValue}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }

                    // A null value with no mute request is a no-op, not an error.
                    if (!value.HasValue) return Task.FromResult(Exit(ErrorType.Success)); 


                    // Gain 530 is set to 0 before the handset gain is applied, so a previous mute
                    // through 530 is undone on every unmuted call. If this step fails, the handset
                    // gain is not written.
                    if (SetGain(530, 0) < 0) return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    if (SetGain(BRIVAZO_GAIN__TPA0712_PRIMARY_HANDSET, value.Value) < 0) return Task.FromResult(Exit(ErrorType.VocalSdkError));


                    AddToLog(LogLevel.Trace, $"Set Tpa0712 Primary handset gain {value}");
                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                {
                    // The lock-fail path returns NotSafeToEnter directly instead of passing it
                    // through Exit like the other results.
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }  

                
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
        /// Mirrors the primary handset method, using gain 531 for mute and
        /// BRIVAZO_GAIN__TPA0712_SECONDARY_HANDSET for the level. Mute still takes precedence, and
        /// a null value without mute returns Success without writing anything.
        /// </summary>
        public Task<ErrorType> SetTpa0712SecondaryHandsetGain(int? value, bool? mute)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized)); 

                    if (mute.HasValue && mute.Value)
                    {
                        if (SetGain(531, VocalSdkMuteValue) < 0)
                        {
                            AddToLog(LogLevel.Error, "Failed to SetTpa0712SecondaryHandsetGain");
                            return Task.FromResult(Exit(ErrorType.VocalSdkError));
                        }

                        AddToLog(LogLevel.Trace, $"Set Secondary handset muted [CODEC] {VocalSdkMuteValue}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }
                    
                    if (!value.HasValue) return Task.FromResult(Exit(ErrorType.Success));


                    // Gain 531 is reset to 0 first, and the secondary gain is written only if that
                    // succeeds.
                    if (SetGain(531, 0) < 0) return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    if (SetGain(BRIVAZO_GAIN__TPA0712_SECONDARY_HANDSET, value.Value) < 0)
                    {
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }


                    AddToLog(LogLevel.Trace, $"Set Tpa0712 Secondary handset gain {value}");
                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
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
        /// One SDK call, ClearAllAudioRoutes, both clears the routes and turns off the amplifiers;
        /// any negative return becomes VocalSdkError.
        /// </summary>
        public Task<ErrorType> ClearAllCodecAudioRoutesAndTurnOffAmplifiers()
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized)); 

                    if (ClearAllAudioRoutes() < 0)
                    {
                        AddToLog(LogLevel.Error, "Failed to ClearAllCodecAudioRoutesAndTurnOffAmplifiers");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }

                    AddToLog(LogLevel.Trace, "Clear audio routes and switch off amplifiers");
                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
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
        /// If either route is null, nothing is added and Success is returned, so a caller cannot
        /// tell a skipped route from an added one.
        /// </summary>
        public Task<ErrorType> AddCodecAudioRoute(int? inputRoute, int? outputRoute)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    
                    if (!inputRoute.HasValue || !outputRoute.HasValue) return Task.FromResult(Exit(ErrorType.Success));

                    // Both route numbers have bit 0x100 ORed in before they reach the SDK; for
                    // example, input 0x05 and output 0x0A are sent as 0x105 and 0x10A. The log
                    // below prints the values as passed in, without the bit.
                    if (AddAudioRoute(
                                inputRoute.Value | 0x100,
                                outputRoute.Value | 0x100) < 0)
                    {
                        AddToLog(LogLevel.Error, "Failed to AddCodecAudioRoute");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }

                    AddToLog(LogLevel.Trace,
                        $"Add codec audio route: (input): 0x{inputRoute:x2}, (output): 0x{outputRoute:x2}");
                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lockObj);
                }
            }
        }

        public Task<ErrorType> MuteCodecAuxMicAudio(bool mute)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Writes the whole register rather than a read-modify-write: 0xff when muting
                    // and 0xf0 when unmuting. Any bits previously set in the lower half of
                    // register 17 are replaced.
                    var value = mute ? (byte)0xff : (byte)0xf0;
                    byte[] dataBuffer = { value };
                    var register = 17;

                    // The result is logged before it is checked, so failed writes also appear in
                    // the trace log.
                    var result = I2CWrite8(1, 0x18, register, dataBuffer, 1);
                    AddToLog(LogLevel.Trace, $"Mute aux mic audio {(mute ? "(mute)" : "(un-mute)")} value:0x{value:x2} route: (reg): {register}, result: {result}");
                    if (result < 0) return Task.FromResult(Exit(ErrorType.VocalSdkError));

                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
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
        /// Unlike MuteCodecAuxMicAudio, this reads register 18 first and sets only the upper four
        /// bits. For example, a read value of 0x03 is written back as 0xf3, which keeps the lower
        /// bits.
        /// </summary>
        public Task<ErrorType> MuteCodecAuxMic3L()
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    var data = new byte[1];
                    var register = 18;
                    var result = I2CRead8(1, 0x18, register, data, 1);
                    AddToLog(LogLevel.Trace, $"Read aux mic codec value:0x{data[0]:x2} reg: {register}, result: {result}");
                    // If the read fails, the method returns before writing, so the register is
                    // never written from an unread zero buffer.
                    if (result < 0) return Task.FromResult(Exit(ErrorType.VocalSdkError));

                    // The OR only sets bits and never clears them, so calling this again writes
                    // the same value.
                    data[0] |= 0xf0;
                    result = I2CWrite8(1, 0x18, register, data, 1);
                    AddToLog(LogLevel.Trace, $"Write aux mic audio value:0x{data[0]:x2} reg: {register}, result: {result}");
                    if (result < 0) return Task.FromResult(Exit(ErrorType.VocalSdkError));

                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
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
        /// Read-modify-write on register 37 that sets bit 0x40 and keeps all the others. For
        /// example, 0x81 becomes 0xC1, and a value that already has 0x40 set is written back
        /// unchanged.
        /// </summary>
        public Task<ErrorType> EnableCodecRightDac()
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    var data = new byte[1];
                    var register = 37;


                    var result = I2CRead8(1, 0x18, register, data, 1);
                    AddToLog(LogLevel.Trace, $"Read codec output driver reg value:0x{data[0]:x2} reg: {register}, result: {result}");
                    if (result < 0) return Task.FromResult(Exit(ErrorType.VocalSdkError));


                    // This step is reached only after a successful read, so data[0] holds the
                    // register's current contents.
                    data[0] |= 0x40;
                    result = I2CWrite8(1, 0x18, register, data, 1);
                    AddToLog(LogLevel.Trace, $"Write codec output driver reg value:0x{data[0]:x2} reg: {register}, result: {result}");
                    if (result < 0) return Task.FromResult(Exit(ErrorType.VocalSdkError));


                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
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
        /// Writes 0xff to register 17 and then to register 18, overwriting both completely. If the
        /// first write fails, register 18 is not touched.
        /// </summary>
        public Task<ErrorType> SetCodecAuxMicAudioRoute()
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));

                    var data = new byte[] { 0xff };
                    var register = 17;
                    var result = I2CWrite8(1, 0x18, register, data, 1);
                    AddToLog(LogLevel.Trace, $"Reset aux mic audio route: (reg): {register}, result: {result}");
                    if (result < 0) return Task.FromResult(Exit(ErrorType.VocalSdkError));

                    // A new buffer is allocated with the same single byte, so the second write
                    // does not depend on anything the first call may have done to the array.
                    data = new byte[] { 0xff };
                    register = 18;
                    result = I2CWrite8(1, 0x18, register, data, 1);
                    AddToLog(LogLevel.Trace, $"Reset aux mic audio route: (reg): {register}, result: {result}");
                    if (result < 0) return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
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
        /// Returns Success without changing anything when set is null or when _boardInfo.IsOpra is
        /// true. The return of SetIntParameter is not examined, so Success is reported once the
        /// call has been made.
        /// </summary>
        public Task<ErrorType> SetSelectedAudioLoopback(bool? set)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    
                    if(!set.HasValue || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

                    // Index 0 of parm__analog_loopback is used here; SetUnselectedAudioLoopback
                    // uses index 1. The value written is 1 to enable and 0 to disable.
                    if (set.Value) SetIntParameter(Symlist.parm__analog_loopback, 0, 1);
                    else SetIntParameter(Symlist.parm__analog_loopback, 0, 0);

                    AddToLog(LogLevel.Trace,
                        $"Selected hardware channel loopback " + (set.Value ? "enabled" : "disabled"));
                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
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
        /// Same logic as SetSelectedAudioLoopback, with the same IsOpra and null early exits, but
        /// it writes index 1 of parm__analog_loopback.
        /// </summary>
        public Task<ErrorType> SetUnselectedAudioLoopback(bool? set)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));

                    if (!set.HasValue || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

                    if (set.Value) SetIntParameter(Symlist.parm__analog_loopback, 1, 1);
                    else SetIntParameter(Symlist.parm__analog_loopback, 1, 0);

                    AddToLog(LogLevel.Trace,
                        $"Unselected hardware channel loopback " + (set.Value ? "enabled" : "disabled"));
                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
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
        /// Neither this method nor HangupConference checks _isSdkInitialized. Both depend only on
        /// finding a SipServerInfos entry for the channel.
        /// </summary>
        public Task<ErrorType> DialConference(int channelId)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // If _initInfo is null, the lookup yields null and the method returns
                    // WrongParameter. If several entries share a ChannelId, the first one is used.
                    var conferenceInfo = _initInfo?.SipServerInfos.FirstOrDefault(r => r.ChannelId == channelId);
                    if (conferenceInfo == null) return Task.FromResult(Exit(ErrorType.WrongParameter));

                    // Only the high byte of the sub state is kept. For example, 0x0412 masks to
                    // 0x0400, which the method treats as connected and returns Success without
                    // dialing or changing ChannelStatus.
                    var subState = GetIntParameter(Symlist.stat__ipbx_sub_state, channelId) & 0xFF00;
                    AddToLog(LogLevel.Info, $"Channel {channelId} sub state: 0x{subState:X4}");

                    if (subState == 0x0400)
                    {
                        AddToLog(LogLevel.Info, $"Channel {channelId} sub state: CONNECTED");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }

                    // The status is set to Connecting before any event is raised, so it stays
                    // Connecting even if the off-hook poll below never succeeds.
                    conferenceInfo.ChannelStatus = ChannelState.Connecting;

                    AddToLog(LogLevel.Info, $"Dialing conference number:{conferenceInfo.ConferenceAddress} from channel:{channelId}");


                    // The off-hook event is raised first, then the device state is polled until it
                    // reports bit 0x10.
                    SetEvent(EVENT__DEV_CMD_OFF_HOOK, channelId); 


                    // The loop polls at most five times, sleeping 50 ms before each read, so it
                    // blocks for about 250 ms at most while holding _lockObj. It exits early as
                    // soon as bit 0x10 is set, and each poll without that bit logs an ON HOOK
                    // warning.
                    var attempts = 0;
                    do
                    {
                        Thread.Sleep(50);

                        var deviceState = GetIntParameter(Symlist.stat__ipbx_device_state, channelId);
                        AddToLog(LogLevel.Info, $"Channel {channelId} device state: 0x{deviceState:X4}");
                        if ((deviceState & 0x10) == 0)
                            AddToLog(LogLevel.Warn, $"Channel {channelId} device state: ON HOOK");
                        else
                            break;

                        attempts++;
                    } while (attempts < 5);

                    // attempts reaches 5 only when all five polls missed bit 0x10; a success on
                    // the fifth poll breaks out with attempts at 4. Either way, execution
                    // continues to dialing.
                    if (attempts >= 5) AddToLog(LogLevel.Error, $"Channel {channelId} failed to set device state: OFF HOOK");

                   

                    // The dial string is written first and the call-start event raised second,
                    // both on the same channelId. Success is returned without checking the result
                    // of either call.
                    SetStringParameter(Symlist.parm__api_dial_string, channelId, conferenceInfo.ConferenceAddress);
                    SetEvent(EVENT__IPBX_RSP_VOIP_CALL_START,
                        channelId);


                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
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
        /// Requires the same SipServerInfos entry as DialConference and returns WrongParameter
        /// without it. It raises only the on-hook event and does not update ChannelStatus or check
        /// the sub state.
        /// </summary>
        public Task<ErrorType> HangupConference(int channelId)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    var conferenceInfo = _initInfo?.SipServerInfos.FirstOrDefault(r => r.ChannelId == channelId);
                    if (conferenceInfo == null) return Task.FromResult(Exit(ErrorType.WrongParameter));

                    AddToLog(LogLevel.Info, $"Hanging up conference number:{conferenceInfo.ConferenceAddress} from channel:{channelId}");
                    
                    SetEvent(EVENT__DEV_CMD_ON_HOOK, channelId);

                    return Task.FromResult(Exit(ErrorType.Success));
                }
                else
                {
                    AddToLog(LogLevel.Error, "ReEntering detected");
                    return Task.FromResult(ErrorType.NotSafeToEnter);
                }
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
