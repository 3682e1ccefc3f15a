/*
 * Applies per-channel audio settings, conference routing and LCD output for the adapter by calling
 * lower-level functions such as the ushort-channel gain overloads,
 * ConferenceAddPort/ConferenceRemovePort and the Lcd* calls. Most public methods follow one
 * pattern: take _lockObj with Monitor.TryEnter bounded by _timeout, do all the work synchronously,
 * and return the ErrorType as an already-completed Task. Channel state lives in the SipServerInfos
 * entries of _initInfo, found by ChannelId. Selecting a channel also updates
 * _conferenceSelectedChannel, which the conference helpers use to move one channel at a time
 * between two hardware conference ports. The LCD methods also require _isSdkInitialized, and
 * Dispose switches the green LED off and the red LED on before shutting the SDK down.
 */
using DalveFen.Infrastructure.Vocal.Dtos;
using vocal_tellaro_gateway;

namespace DalveFen.Infrastructure.Vocal;

public partial class BrivazoAdapter : VocalWrapper, IBrivazoAdapter, VocalWrapper.ICallback, IDisposable
{
    /// <summary>
    /// Stores the new volume level and mute flag for either the selected or the unselected profile
    /// of a channel. It then recomputes that profile's decode gain from the stored level and sends
    /// either the mute value or the gain to the two-argument ushort overload.
    /// </summary>
    public Task<ErrorType> SetChannelRtpDecodeGain(int channelId, int? volume, bool? mute, bool isSelected)
    {
        var lockTaken = false;
        try
        {
            // Monitor is reentrant on the same thread, so a false lockTaken means the lock stayed
            // held elsewhere for longer than _timeout. The ref flag lets the finally block release
            // the lock only when it was actually acquired.
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
            if (lockTaken)
            {
                // If _initInfo is null or no entry has this ChannelId, the lookup yields null and
                // the call fails with WrongParameter before any state changes.
                var sipResource = _initInfo?.SipServerInfos.FirstOrDefault(r => r.ChannelId == channelId);
                if (sipResource is null) return Task.FromResult(Exit(ErrorType.WrongParameter));
                // A null mute argument keeps the profile's current mute flag, so a volume-only
                // call does not unmute the channel.
                mute ??= isSelected ? sipResource.IsSelectedVolumeMuted : sipResource.IsUnselectedVolumeMuted;

                if (isSelected)
                {
                    AddToLog(NLog.LogLevel.Trace, $"Setting channel:{channelId}, volume[selected]:{volume}");
                    if (volume.HasValue)
                        sipResource.SelectedVolumeLevel = volume.Value;
                    if (mute.HasValue)
                        sipResource.IsSelectedVolumeMuted = mute.Value;
                }
                else
                {
                    AddToLog(NLog.LogLevel.Trace, $"Setting channel:{channelId}, volume[unselected]:{volume}");
                    if (volume.HasValue)
                        sipResource.UnselectedVolumeLevel = volume.Value;
                    if (mute.HasValue)
                        sipResource.IsUnselectedVolumeMuted = mute.Value;
                }

                // The gain comes from the stored level, not the argument, so a call with a null
                // volume still reapplies the profile's existing level.
                var rtpDecodeGainValue = GetRtpDecodeGainValue(isSelected
                    ? sipResource.SelectedVolumeLevel
                    : sipResource.UnselectedVolumeLevel);

                // A volume outside 0..100 maps outside the min..max range (see
                // GetRtpDecodeGainValue) and is rejected here. By this point the new level and
                // mute flag have already been written to the resource.
                if (rtpDecodeGainValue > _maxRtpDecodeGainValue || rtpDecodeGainValue < _minRtpDecodeGainValue)
                    return Task.FromResult(Exit(ErrorType.WrongParameter));

                if (isSelected)
                {
                    sipResource.SelectedRtpDecodeGain = rtpDecodeGainValue;
                    sipResource.IsSelectedVolumeMuted = mute ?? false;
                }
                else
                {
                    sipResource.UnselectedRtpDecodeGain = rtpDecodeGainValue;
                    sipResource.IsUnselectedVolumeMuted = mute ?? false;
                }

                // When muting, the computed gain is still stored on the resource above, so a later
                // unmute can restore it; only VocalSdkMuteValue is sent to the channel.
                if (mute is true)
                {
                    if (!SetChannelRtpDecodeGain((ushort)channelId, VocalSdkMuteValue))
                    {
                        AddToLog(NLog.LogLevel.Error, "Failed to SetChannelRtpDecodeGain");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }

                    AddToLog(NLog.LogLevel.Trace, $"Mute rtp gain channel:{channelId} , decode:{VocalSdkMuteValue}");
                    return Task.FromResult(Exit(ErrorType.Success));
                }

                SetChannelRtpDecodeGain((ushort)channelId, rtpDecodeGainValue);
                AddToLog(NLog.LogLevel.Trace, $"Setting rtp gain channel:{channelId}, decode:{rtpDecodeGainValue}");
                return Task.FromResult(Exit(ErrorType.Success));
            }
            else
            {
                // This result is returned directly rather than passed through Exit like the other
                // results.
                AddToLog(NLog.LogLevel.Error, "ReEntering detected");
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
    /// Unlike the decode path, the encode gain has no per-channel level. Unmuting always restores
    /// the single adapter-wide _rtpEncodeGainValue, and the mute state is not recorded on the
    /// resource.
    /// </summary>
    public Task<ErrorType> SetChannelRtpEncodeGain(int channelId, bool? mute)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
            if (lockTaken)
            {
                var sipResource = _initInfo?.SipServerInfos.FirstOrDefault(r => r.ChannelId == channelId);
                if (sipResource is null) return Task.FromResult(Exit(ErrorType.WrongParameter));

                if (mute is true)
                {
                    if (!SetChannelRtpEncodeGain((ushort)channelId, VocalSdkMuteValue))
                    {
                        AddToLog(NLog.LogLevel.Error, "Failed to SetChannelRtpEncodeGain");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }

                    AddToLog(NLog.LogLevel.Trace, $"Mute rtp gain channel:{channelId} , encode:{VocalSdkMuteValue}");
                    return Task.FromResult(Exit(ErrorType.Success));
                }

                SetChannelRtpEncodeGain((ushort)channelId, _rtpEncodeGainValue);
                AddToLog(NLog.LogLevel.Trace, $"Setting rtp gain channel:{channelId}, encode:{_rtpEncodeGainValue}");
                return Task.FromResult(Exit(ErrorType.Success));
            }
            else
            {
                AddToLog(NLog.LogLevel.Error, "ReEntering detected");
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
    /// Maps a 0..100 volume linearly onto _minRtpDecodeGainValue.._maxRtpDecodeGainValue. For
    /// example, with min -20 and max 20, delta is 0.4, volume 75 gives -20 + 30 = 10, and volume 33
    /// gives -6.8, which the int cast truncates toward zero to -6. A null volume returns 0 without
    /// using the range.
    /// </summary>
    private int GetRtpDecodeGainValue(int? volume)
    {
        if (!volume.HasValue) return 0;
        var max = _maxRtpDecodeGainValue;
        var min = _minRtpDecodeGainValue;
        var delta = Math.Abs(max - min) / 100d;
        var value = (int)(min + (delta * volume));
        AddToLog(NLog.LogLevel.Trace, $"Decode gain value:{value}");
        return value;
    }

    /// <summary>
    /// Sets the radio channel's two voice gains from the active values and passes inactiveVoiceRx
    /// as both gains of the phone channel. A failure on either channel is only logged, and Success
    /// is returned regardless.
    /// </summary>
    public Task<ErrorType> SetIpbxVoiceGains(int activeVoiceTx, int activeVoiceRx, int inactiveVoiceRx)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
            if (lockTaken)
            {
                if (!SetChannelVoiceGains((ushort)ClientChannel.RadioChannel, activeVoiceTx, activeVoiceRx))
                    AddToLog(NLog.LogLevel.Error,
                        $"Cannot set voice gain channel:{(int)ClientChannel.RadioChannel}");
                if (!SetChannelVoiceGains((ushort)ClientChannel.PhoneChannel, inactiveVoiceRx, inactiveVoiceRx))
                    AddToLog(NLog.LogLevel.Error,
                        $"Cannot set voice gain channel:{(int)ClientChannel.PhoneChannel}");
                return Task.FromResult(Exit(ErrorType.Success));
            }
            else
            {
                AddToLog(NLog.LogLevel.Error, "ReEntering detected");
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
    /// Makes this channel the conference's selected channel, clears IsSelected on the previously
    /// selected one, and applies the selected-profile decode gain (or the mute value) plus the
    /// adapter-wide encode gain.
    /// </summary>
    public Task<ErrorType> SetChannelSelected(int channelId)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
            if (lockTaken)
            {
                var sipResource = _initInfo?.SipServerInfos.FirstOrDefault(r => r.ChannelId == channelId);
                if (sipResource is null) return Task.FromResult(Exit(ErrorType.WrongParameter));
                sipResource.IsSelected = true;

                // This must run before ConferenceSetSelectedChannel, because that call overwrites
                // _conferenceSelectedChannel with the new channel. The value -1 means no channel
                // is selected and skips the lookup.
                if (_conferenceSelectedChannel >= 0 && _conferenceSelectedChannel != channelId)
                {
                    var previousResource =
                        _initInfo?.SipServerInfos.FirstOrDefault(r => r.ChannelId == _conferenceSelectedChannel);
                    if (previousResource != null)
                        previousResource.IsSelected = false;
                }
                AddToLog(NLog.LogLevel.Trace,
                    $"Setting conference number to select:{sipResource.ConferenceAddress} from channel:{channelId}");
                // Conference routing changes before the gain range check below, so a
                // WrongParameter result can still leave the routing switched to this channel.
                ConferenceSetSelectedChannel(channelId);

                // The selected level is recomputed on every selection, so a change to the min/max
                // gain bounds takes effect here without a new volume call.
                var rtpDecodeGainValue = GetRtpDecodeGainValue(sipResource.SelectedVolumeLevel);

                if (rtpDecodeGainValue > _maxRtpDecodeGainValue || rtpDecodeGainValue < _minRtpDecodeGainValue)
                    return Task.FromResult(Exit(ErrorType.WrongParameter));

                sipResource.SelectedRtpDecodeGain = rtpDecodeGainValue;
                SetChannelRtpDecodeGain((ushort)channelId,
                    sipResource.IsSelectedVolumeMuted ? VocalSdkMuteValue : sipResource.SelectedRtpDecodeGain);
                SetChannelRtpEncodeGain((ushort)channelId, _rtpEncodeGainValue);
                return Task.FromResult(Exit(ErrorType.Success));
            }
            else
            {
                AddToLog(NLog.LogLevel.Error, "ReEntering detected");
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
    /// Marks the channel unselected and applies its unselected-profile gain. Routing only changes
    /// if this channel is the one currently recorded in _conferenceSelectedChannel.
    /// </summary>
    public Task<ErrorType> SetChannelUnselected(int channelId)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
            if (lockTaken)
            {
                var sipResource = _initInfo?.SipServerInfos.FirstOrDefault(r => r.ChannelId == channelId);
                if (sipResource is null) return Task.FromResult(Exit(ErrorType.WrongParameter));
                sipResource.IsSelected = false;

                AddToLog(NLog.LogLevel.Trace,
                    $"Setting conference number to unselect:{sipResource.ConferenceAddress} from channel:{channelId}");
                // Has no routing effect for a channel that is not the current conference
                // selection, but the gain below is still applied.
                ConferenceSetUnselectedChannel(channelId);

                var rtpDecodeGainValue = GetRtpDecodeGainValue(sipResource.UnselectedVolumeLevel);

                if (rtpDecodeGainValue > _maxRtpDecodeGainValue || rtpDecodeGainValue < _minRtpDecodeGainValue)
                    return Task.FromResult(Exit(ErrorType.WrongParameter));
                sipResource.UnselectedRtpDecodeGain = rtpDecodeGainValue;
                SetChannelRtpDecodeGain((ushort)channelId,
                    sipResource.IsUnselectedVolumeMuted ? VocalSdkMuteValue : sipResource.UnselectedRtpDecodeGain);
                return Task.FromResult(Exit(ErrorType.Success));
            }
            else
            {
                AddToLog(NLog.LogLevel.Error, "ReEntering detected");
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
    /// Reads channel state without taking _lockObj. It returns Invalid when nothing is initialized
    /// or the channel id is unknown.
    /// </summary>
    public ChannelState GetChannelStatus(int channelId)
    {
        if (_initInfo != null)
        {
            var sipResource = _initInfo?.SipServerInfos?.FirstOrDefault(ch => ch.ChannelId == channelId);
            if (sipResource != null)
            {
                return sipResource.ChannelStatus;
            }
        }
        return ChannelState.Invalid;
    }

    /// <summary>
    /// SIP conference ports equal the channel index (0.._channelCount-1). Hardware ports start at
    /// 16, so HardwarePort(0) is 16 and HardwarePort(1) is 17.
    /// </summary>
    static int SipPort(int channel) => channel;
    static int HardwarePort(int channel) => channel + 16;
    /// <summary>
    /// Undoes ConferenceSetSelectedChannel for the selected channel p. It removes the p→hw0, hw0→p
    /// and hw1→p links and restores p→hw1, the link every unselected channel has after
    /// ConferenceInit. In these calls the first argument is the destination and the second the
    /// source, as the log text states.
    /// </summary>
    private int ConferenceSetUnselectedChannel(int channel)
    {
        if (_conferenceSelectedChannel == channel)
        {
            var sipPort = SipPort(_conferenceSelectedChannel);
            if (_conferenceSelectedChannel >= 0 && _conferenceSelectedChannel < _channelCount)
            {
                RemoveConferencePort(HardwarePort(0), sipPort);
                RemoveConferencePort(sipPort, HardwarePort(0));
                RemoveConferencePort(sipPort, HardwarePort(1));
                AddConferencePort(HardwarePort(1), sipPort);
            }
            _conferenceSelectedChannel = -1;
        }
        return 1;
    }

    /// <summary>
    /// Switches the conference selection. The previous channel returns to the unselected routing
    /// (feeding only hw1), and the new channel p stops feeding hw1, instead feeding hw0 and
    /// receiving from both hw0 and hw1.
    /// </summary>
    private int ConferenceSetSelectedChannel(int channel)
    {
        if (channel != _conferenceSelectedChannel)
        {
            // With no prior selection this is SipPort(-1) = -1. The range check below keeps that
            // value from being used.
            var portPrev = SipPort(_conferenceSelectedChannel);
            var port = SipPort(channel);
            if (_conferenceSelectedChannel >= 0 && _conferenceSelectedChannel < _channelCount)
            {
                RemoveConferencePort(HardwarePort(0), portPrev);
                RemoveConferencePort(portPrev, HardwarePort(0));
                RemoveConferencePort(portPrev, HardwarePort(1));
                AddConferencePort(HardwarePort(1), portPrev);
            }
            // An out-of-range channel gets no routing but is still recorded as selected at the
            // end, so a later switch away from it skips the restore step.
            if (channel >= 0 && channel < _channelCount)
            {
                RemoveConferencePort(HardwarePort(1), port);
                AddConferencePort(HardwarePort(0), port);
                AddConferencePort(port, HardwarePort(0));
                AddConferencePort(port, HardwarePort(1));
            }
            _conferenceSelectedChannel = channel;
        }
        return 1;
    }

    /// <summary>
    /// Reads the board id from the SDK configuration as a string; only the value "2" counts as this
    /// board.
    /// </summary>
    private bool BoardIsBRIVAZO()
    {
        if (GetCfgParameter("system_board_id").Equals("2"))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// On the matching board, wipes all conference links and rebuilds the baseline in which every
    /// SIP port feeds hardware port 17 and no channel is selected. On other boards nothing changes,
    /// and both cases return 1.
    /// </summary>
    private int ConferenceInit()
    {
        if (BoardIsBRIVAZO())
        {
            AddToLog(NLog.LogLevel.Trace, $"Clearing BRIVAZO conferences... CH count:{_channelCount}");
            ConferenceClearAll();
            for (var i = 0; i < _channelCount; i++)
            {
                AddConferencePort(HardwarePort(1), SipPort(i));
            }
            _conferenceSelectedChannel = -1;
            AddToLog(NLog.LogLevel.Trace, "BRIVAZO conferences are cleared");
        }
        return 1;
    }

    /// <summary>
    /// Thin logging wrappers; a negative result from the underlying call is logged as an error and
    /// passed back to callers, which in this file ignore it.
    /// </summary>
    private int RemoveConferencePort(int portA, int portB)
    {
        var res = ConferenceRemovePort(portA, portB);
        AddToLog(res < 0 ? NLog.LogLevel.Error : NLog.LogLevel.Trace,
            $"Removing conference source:{portB} to destination:{portA}. Result:{res}");
        return res;
    }
    private int AddConferencePort(int portA, int portB)
    {
        var res = ConferenceAddPort(portA, portB);
        AddToLog(res < 0 ? NLog.LogLevel.Error : NLog.LogLevel.Trace,
            $"Adding conference source:{portB} to destination:{portA}. Result:{res}");
        return res;
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        // Standard dispose pattern: suppressing finalization is safe once managed cleanup has run.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// _disposedValue makes repeated Dispose calls no-ops. The shutdown does not take _lockObj, so
    /// it can overlap an in-progress locked call.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                // The timer is stopped before the LEDs are set, so it cannot change them after
                // this point.
                StopErrorTimer();
                SetBrivazoGreenLed(false);
                SetBrivazoRedLed(true);

                if (VocalSystemShutdown()) AddToLog(NLog.LogLevel.Info,"Vocal SDK un-initialized");
                else AddToLog(NLog.LogLevel.Error,"Vocal SDK failed to un-initialize");
            }
            _disposedValue = true;
        }
    }

    /// <summary>
    /// Starts the LCD with the requested orientation and cursor type and reports its size. Any
    /// negative SDK result counts as failure.
    /// </summary>
    public Task<ErrorType> InitializeLcd(LcdInfo info, out int numberOfRows, out int numberOfColumns)
    {
        var lockTaken = false;
        // Out parameters must be assigned on every path, so they start at 0 and stay 0 unless
        // startup succeeds.
        numberOfRows = 0;
        numberOfColumns = 0;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
            if (lockTaken)
            {
                if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                if (LcdStartup((int)info.OrientationType, (int)info.CursorType) < 0)
                {
                    AddToLog(NLog.LogLevel.Error, "Failed to InitializeLcd");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }
                else
                {
                    (numberOfRows, numberOfColumns) = LcdGetSize();
                    return Task.FromResult(Exit(ErrorType.Success));
                }
            }
            else
            {
                AddToLog(NLog.LogLevel.Error, "ReEntering detected");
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
    /// Writes each row of the text starting at column 0 of consecutive display rows and stops at
    /// the first SDK failure. Rows already written stay on the display.
    /// </summary>
    public Task<ErrorType> UpdateLcd(LcdText text)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
            if (lockTaken)
            {
                if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                // The text is adjusted in place, so the caller's LcdText instance is changed by
                // this call.
                text.FitToDisplay(true);
                var rowIndex = 0;
                foreach (var row in text.Rows)
                {
                    // The cursor is moved even for a null row, so a null entry skips a display row
                    // without clearing it.
                    if (LcdSetCursorPos(rowIndex, 0) < 0)
                    {
                        AddToLog(NLog.LogLevel.Error, $"Cannot set cursor position to {rowIndex},0");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }

                    if (row != null)
                    {
                        if (LcdPrint(row) < 0)
                        {
                            AddToLog(NLog.LogLevel.Error, "Cannot set text on cursor position text:" + row + " ");
                            return Task.FromResult(Exit(ErrorType.VocalSdkError));
                        }
                    }

                    AddToLog(NLog.LogLevel.Info, $"LCD row{rowIndex}:{row}");
                    rowIndex++;
                }
                return Task.FromResult(Exit(ErrorType.Success));
            }
            else
            {
                AddToLog(NLog.LogLevel.Error, "ReEntering detected");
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
    /// Fails with Uninitialized before the SDK is set up; otherwise any negative LcdClear result
    /// becomes VocalSdkError.
    /// </summary>
    public Task<ErrorType> ClearLcd()
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
            if (lockTaken)
            {
                if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                if (LcdClear() < 0)
                {
                    AddToLog(NLog.LogLevel.Error, "Cannot clear LCD");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }

                return Task.FromResult(Exit(ErrorType.Success));
            }
            else
            {
                AddToLog(NLog.LogLevel.Error, "ReEntering detected");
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
    /// Row and column go to the SDK unvalidated. Out-of-range values are left to LcdSetCursorPos,
    /// whose negative result becomes VocalSdkError.
    /// </summary>
    public Task<ErrorType> SetLcdCursor(int row, int column)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
            if (lockTaken)
            {
                if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                if (LcdSetCursorPos(row, column) < 0)
                {
                    AddToLog(NLog.LogLevel.Error, "Failed to SetLcdCursor");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }

                return Task.FromResult(Exit(ErrorType.Success));
            }
            else
            {
                AddToLog(NLog.LogLevel.Error, "ReEntering detected");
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
