/*
 * Drives panel hardware through the vocal SDK: LCD backlight and shutdown, PTT debouncing, an
 * error blink timer and an audio level poll. The two public LCD methods try to take _lockObj
 * within _timeout. They refuse with NotSafeToEnter if that fails, or with Uninitialized before SDK
 * init, and pass later results through Exit so those failures are logged. The debounce methods
 * report only changes of filtered PTT state, raising events on the thread pool. Timer callbacks
 * run on pool threads and take no lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.Vocal.Debounce;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Infrastructure.Vocal.Extensions;
using DalveFen.Logger;
using vocal_tellaro_gateway;
using SipRegistrationEventType = DalveFen.Infrastructure.Vocal.Dtos.SipRegistrationEventType;
using Timer = System.Timers.Timer;

namespace DalveFen.Infrastructure.Vocal;

public partial class BrivazoAdapter : VocalWrapper, IBrivazoAdapter, VocalWrapper.ICallback, IDisposable
{
    #region Public methods

    public Task<ErrorType> SetLcdBackLight(bool on)
    {
        var lockTaken = false;
        try
        {
            // lockTaken stays false on timeout; the finally releases only when it was set, so
            // returns inside the try still free the monitor.
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
            if (!lockTaken)
            {
                AddToLog(LogLevel.Error, $"ReEntering detected");
                // Returned without Exit, so only the re-entry message is logged.
                return Task.FromResult(ErrorType.NotSafeToEnter);
            }
            if (!_isSdkInitialized)
            {
                return Task.FromResult(Exit(ErrorType.Uninitialized));
            }
            AddToLog(LogLevel.Info, $"Set LCD BackLight {on}");
            // The LED id depends on board type; 1 means on and 0 off, and a negative SDK result
            // counts as failure.
            if (SetLed(_boardInfo.IsOpra ? 4101 : BRIVAZO_LED__LCD_BACKLIGHT, 0, on ? 1:0) < 0)
            {
                AddToLog(LogLevel.Error, $"Cannot set LCD BackLight {on}");
                return Task.FromResult(Exit(ErrorType.VocalSdkError));
            }
            AddToLog(LogLevel.Info, $"LCD BackLight set to {on}");
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lockObj);
            }
        }

        return Task.FromResult(Exit(ErrorType.Success));
    }

    public Task<ErrorType> ShutdownLcd(LcdInfo info)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
            if (!lockTaken)
            {
                AddToLog(LogLevel.Error, $"ReEntering detected");
                return Task.FromResult(ErrorType.NotSafeToEnter);
            }
            if (!_isSdkInitialized)
            {
                return Task.FromResult(Exit(ErrorType.Uninitialized));
            }
            if (LcdShutdown() < 0)
            {
                AddToLog(LogLevel.Error, $"Failed to ShutdownLcd");
                return Task.FromResult(Exit(ErrorType.VocalSdkError));
            }
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lockObj);
            }
        }
        return Task.FromResult(Exit(ErrorType.Success));
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Feeds the latest raw status through the filter and acts only when its output differs from
    /// the last reported state, so listeners see transitions rather than samples. The state is
    /// stored before raising, and the local is captured so the handler gets the value that caused
    /// this change. The other three PTT methods repeat these steps for their own input.
    /// </summary>
    private void PrimaryHandsetPttDebounce()
    {
        var primaryHandsetPttDebounce = _primaryHandsetPttDebounceFilter.Update(_primaryHandsetPttStatus);
        if (primaryHandsetPttDebounce != _primaryHandsetPttDebouncedStatus)
        {
            _primaryHandsetPttDebouncedStatus = primaryHandsetPttDebounce;
            AddToLog(LogLevel.Info, $"Primary handset ptt:{_primaryHandsetPttDebouncedStatus}");
            Task.Run(()=>OnPrimaryHandsetPttChanged(primaryHandsetPttDebounce));
        }
    }

    private void SecondaryHandsetPttDebounce()
    {
        var secondaryHandsetPttDebounce = _secondaryHandsetPttDebounceFilter.Update(_secondaryHandsetPttStatus);
        if (secondaryHandsetPttDebounce != _secondaryHandsetPttDebouncedStatus)
        {
            _secondaryHandsetPttDebouncedStatus = secondaryHandsetPttDebounce;
            AddToLog(LogLevel.Info, $"Secondary handset ptt:{_secondaryHandsetPttDebouncedStatus}");
            Task.Run(()=>OnSecondaryHandsetPttChanged(secondaryHandsetPttDebounce));
        }
    }

    private void AuxPttDebounce()
    {
        var auxPttDebounce = _auxPttDebounceFilter.Update(_auxPttStatus);
        if (auxPttDebounce != _auxPttDebouncedStatus)
        {
            _auxPttDebouncedStatus = auxPttDebounce;
            AddToLog(LogLevel.Info, $"Aux ptt:{_auxPttDebouncedStatus}");
            Task.Run(()=>OnAuxPttChanged(auxPttDebounce));
        }
    }

    private void FootPedalPttDebounce()
    {
        var footPedalPttDebounce = _footPedalPttDebounceFilter.Update(_footPedalPttStatus);
        if (footPedalPttDebounce != _footPedalPttDebouncedStatus)
        {
            _footPedalPttDebouncedStatus = footPedalPttDebounce;
            AddToLog(LogLevel.Info, $"Foot pedal ptt:{_footPedalPttDebouncedStatus}");
            Task.Run(()=>OnFootPedalPttChanged(footPedalPttDebounce));
        }
    }

    /// <summary>
    /// Returns the init info's own list, not a copy, or a new empty list before init info is set.
    /// </summary>
    public List<SipResourceInfo> GetSipResources()
    {
        var sipResources = new List<SipResourceInfo>();
        if (_initInfo == null) return sipResources;
        sipResources = _initInfo.SipServerInfos;
        return sipResources;
    }

    /// <summary>
    /// Logs any non-success code and passes it through unchanged, so call sites can return
    /// Exit(code) directly.
    /// </summary>
    private ErrorType Exit(ErrorType error)
    {
        if (error != ErrorType.Success)
        {
            AddToLog(LogLevel.Error, $"Call failed {error}");
        }

        return error;
    }

    /// <summary>
    /// Creates a new timer per call; System.Timers.Timer repeats by default, so ticks continue
    /// until StopErrorTimer.
    /// </summary>
    private void StartErrorTimer(int intervalInMilliseconds)
    {
        _errorTimer = new Timer();
        _errorTimer.Elapsed += OnErrorTimedEvent;
        _errorTimer.Interval = intervalInMilliseconds;
        _errorTimer.Enabled = true;
    }

    private void StopErrorTimer()
    {
        _errorTimer?.Stop();
    }

    /// <summary>
    /// Red LEDs are held on while the greens follow _blinkOn, which flips each tick, so the greens
    /// blink with a two-interval period: a 500 ms interval gives 500 ms on, 500 ms off. Opra boards
    /// drive the Opra and Aux LEDs, others the Brivazo, selected and unselected ones.
    /// </summary>
    private void OnErrorTimedEvent(Object source, global::System.Timers.ElapsedEventArgs e)
    {
        if (_boardInfo.IsOpra)
        {
            SetOpraGreenLed(_blinkOn);
            SetAuxGreenLed(_blinkOn);
            SetOpraRedLed(true);
            SetAuxRedLed(true);
        }
        else
        {
            SetBrivazoGreenLed(_blinkOn);
            SetSelectedGreenLed(_blinkOn);
            SetUnselectedGreenLed(_blinkOn);
            SetBrivazoRedLed(true);
            SetSelectedRedLed(true);
            SetUnselectedRedLed(true);
        }
        _blinkOn = !_blinkOn;
    }

    private void StartAudioPowerTimer(int intervalInMilliseconds)
    {
        _audioPowerTimer = new Timer();
        _audioPowerTimer.Elapsed += OnAudioPowerTimedEvent;
        _audioPowerTimer.Interval = intervalInMilliseconds;
        _audioPowerTimer.Enabled = true;
    }

    private void StopAudioPowerTimer()
    {
        _audioPowerTimer?.Stop();
    }

    /// <summary>
    /// Index 0 fills the selected levels and index 1 the unselected ones; ticks before SDK init do
    /// nothing.
    /// </summary>
    private void OnAudioPowerTimedEvent(Object source, global::System.Timers.ElapsedEventArgs e)
    {
        if (!_isSdkInitialized) return;
        var audioPower = new AudioPowerLevel();
        var pm = (short)GetIntParameter(Symlist.stat__tx_level_dbm, 0);
        audioPower.SelectedTxDbm = GetFloatDbValue(pm);
        pm = (short)GetIntParameter(Symlist.stat__rx_level_dbm, 0);
        audioPower.SelectedRxDbm = GetFloatDbValue(pm);
        pm = (short)GetIntParameter(Symlist.stat__tx_level_dbm, 1);
        audioPower.UnselectedTxDbm = GetFloatDbValue(pm);
        pm = (short)GetIntParameter(Symlist.stat__rx_level_dbm, 1);
        audioPower.UnselectedRxDbm = GetFloatDbValue(pm);
        AddToLog(LogLevel.Trace,
            $"Audio power selected [Rx:{audioPower.SelectedRxDbm}, Tx{audioPower.SelectedTxDbm}], unselected [Rx:{audioPower.UnselectedRxDbm}, Tx{audioPower.UnselectedTxDbm}],");
        Task.Run(()=>OnAudioPowerLevelChanged(audioPower));
    }

    /// <summary>
    /// The high byte is the whole part, shifted arithmetically so its sign is kept. The low byte
    /// gives hundredths as 100 minus its integer share of 100/256, carrying the whole part's sign.
    /// Examples: 0x0A40 gives 10 and 100 - 25 = 75, so 10.75; raw -2432 (0xF680) gives -10 and 50,
    /// so -10.5. The invariant string round trip turns the decimal into a float, and the result is
    /// null only if parsing fails.
    /// </summary>
    private float? GetFloatDbValue(short pm)
    {
        var digits = pm >> 8;
        var decimalValue = 100 - ((pm & 0x00FF) * 100) / 256;
        var text = (digits + (digits < 0 ? -decimalValue : decimalValue) / 100m).ToString(CultureInfo.InvariantCulture);
        if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            return value;
        return null;
    }

}
#endregion
