/*
 * Drives single hardware control lines and LED lines through the wrapper's SetControl and SetLed
 * calls, writing 1 for true and 0 for false. Every method runs the same sequence: try to take the
 * shared _lockObj within _timeout, check that the SDK is initialized, skip the write when the
 * argument is null or the board is the wrong kind, then map a negative SDK return to
 * VocalSdkError. Handset, selected and unselected power and all LED setters act only when
 * _boardInfo.IsOpra is false, while the mute, OPRA power, 12V and relay setters act only when it
 * is true. Each Task is already completed when returned, since all work happens synchronously on
 * the caller's thread while it holds the lock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Infrastructure.Vocal.Dtos;
using vocal_tellaro_gateway;

namespace DalveFen.Infrastructure.Vocal;

public partial class BrivazoAdapter : VocalWrapper, IBrivazoAdapter, VocalWrapper.ICallback, IDisposable
{
    /// <summary>
    /// Switches the first-handpiece-on-selected-hook control line; a null argument means no change
    /// is requested.
    /// </summary>
    public Task<ErrorType> SetHandsetPower(bool? on)
    {
        // Starts false so the finally block releases the monitor only if TryEnter actually
        // acquired it.
        var lockTaken = false;
        try
        {
            // Waits at most _timeout for the lock instead of blocking forever. Monitor is
            // reentrant for the owning thread, so a failed attempt here means another holder kept
            // the lock past the timeout.
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            // This result is returned without passing through Exit, unlike every later return in
            // the method.
            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            // Calls made before SDK initialization report Uninitialized and never reach
            // SetControl.
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            // A null argument, or an OPRA board, returns Success without writing any line, so
            // callers cannot tell a skipped write from a performed one.
            if (on == null || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // Any return of zero or more counts as success. Example: on = true writes 1 to
            // FIRST_HANDPIECE_ON_SELECTED_HOOK; on = false writes 0. A negative return falls
            // through to the block that logs the failure and returns VocalSdkError.
            if (SetControl((int)TellaroCtrlLines.FIRST_HANDPIECE_ON_SELECTED_HOOK, on.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set handset power on: {on}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetHandsetPower"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            // Runs on every return path, including the early ones; releasing only when lockTaken
            // is true avoids the SynchronizationLockException Monitor.Exit throws for a lock the
            // thread does not hold.
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// Same lock, initialization and null checks as SetHandsetPower, applied to the
    /// selected-on-selected-hook line.
    /// </summary>
    public Task<ErrorType> SetSelectedPower(bool? on)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            // Skipped on OPRA boards; only non-OPRA boards have this line written.
            if (on == null || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // Writes 1 or 0 to SELECTED_ON_SELECTED_HOOK; a negative SDK return becomes
            // VocalSdkError in the block below.
            if (SetControl((int)TellaroCtrlLines.SELECTED_ON_SELECTED_HOOK, on.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set selected power on: {on}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetSelectedPower"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            // Releases only a lock this call acquired, so a timed-out attempt leaves the other
            // holder's lock untouched.
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// Controls the selected-on-unselected-hook line with the same guard sequence as the other
    /// power setters.
    /// </summary>
    public Task<ErrorType> SetUnselectedPower(bool? on)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            // Null means no change; OPRA boards also return Success without touching the line.
            if (on == null || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // Example: on = false writes 0 to SELECTED_ON_UNSELECTED_HOOK; a return of zero or
            // more is logged at Trace and reported as Success.
            if (SetControl((int)TellaroCtrlLines.SELECTED_ON_UNSELECTED_HOOK, on.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set unselected power on: {on}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetUnselectedPower"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// First of the OPRA-only setters: the board check below is inverted relative to the handset,
    /// power and LED methods.
    /// </summary>
    public Task<ErrorType> SetAuxOutputMute(bool? mute)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            // Only OPRA boards are written; on any other board a non-null argument still returns
            // Success without any SDK call.
            if (mute == null || !_boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // mute = true writes 1 to OPRA_AUX_OUTPUT_MUTE, mute = false writes 0; a negative
            // result returns VocalSdkError.
            if (SetControl((int)TellaroCtrlLines.OPRA_AUX_OUTPUT_MUTE, mute.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set aux output mute {mute}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetAuxOutputMute"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            // Paired with TryEnter above so the lock never stays held after an early return.
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// Mutes or unmutes the OPRA per-output line, guarded the same way as SetAuxOutputMute.
    /// </summary>
    public Task<ErrorType> SetOpraOutputMute(bool? mute)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            // Non-OPRA boards and null arguments both short-circuit to Success.
            if (mute == null || !_boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // Writes 1 or 0 to OPRA_PER_OUTPUT_MUTE; the Trace log records the requested value,
            // not the SDK return code.
            if (SetControl((int)TellaroCtrlLines.OPRA_PER_OUTPUT_MUTE, mute.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set opra output mute {mute}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetOpraOutputMute"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// Switches the OPRA power-enable line; acts only on OPRA boards.
    /// </summary>
    public Task<ErrorType> SetOpraPower(bool? on)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            // Null or a non-OPRA board returns Success and leaves OPRA_PWR_EN unchanged.
            if (on == null || !_boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // A return of zero or more is success; the failure block below logs at Error and
            // returns VocalSdkError.
            if (SetControl((int)TellaroCtrlLines.OPRA_PWR_EN, on.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set opra power on: {on}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetOpraPower"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// The three 12V-enable setters differ only in the line they write: OPRA_PER_EN_1, _2 and _3.
    /// </summary>
    public Task<ErrorType> SetOpraOne12VEnable(bool? enable)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            // Same OPRA-only gate as the other OPRA setters; null is treated as no change.
            if (enable == null || !_boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // enable = true writes 1 to OPRA_PER_EN_1; enable = false writes 0.
            if (SetControl((int)TellaroCtrlLines.OPRA_PER_EN_1, enable.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set OPRA-1 12V enable: {enable}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetOpraOne12VEnable"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// Second of the three 12V-enable setters, writing OPRA_PER_EN_2.
    /// </summary>
    public Task<ErrorType> SetOpraTwo12VEnable(bool? enable)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            if (enable == null || !_boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // Writes OPRA_PER_EN_2; any negative SDK return maps to VocalSdkError.
            if (SetControl((int)TellaroCtrlLines.OPRA_PER_EN_2, enable.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set OPRA-2 12V enable: {enable}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetOpraTwo12VEnable"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// Third of the three 12V-enable setters, writing OPRA_PER_EN_3.
    /// </summary>
    public Task<ErrorType> SetOpraThree12VEnable(bool? enable)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            if (enable == null || !_boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // Writes OPRA_PER_EN_3 with the same success rule of a return of zero or more.
            if (SetControl((int)TellaroCtrlLines.OPRA_PER_EN_3, enable.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set OPRA-3 12V enable: {enable}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetOpraThree12VEnable"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// Relay setters write OPRA_REL_EN_1 and OPRA_REL_EN_2 under the OPRA-only gate.
    /// </summary>
    public Task<ErrorType> SetRelayOneEnable(bool? enable)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            // Non-OPRA boards return Success even for a non-null request, so the relay state there
            // is never changed by this call.
            if (enable == null || !_boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // Example: enable = true writes 1 to OPRA_REL_EN_1 and logs "Set OPRA Relay 1 enable:
            // True" at Trace.
            if (SetControl((int)TellaroCtrlLines.OPRA_REL_EN_1, enable.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set OPRA Relay 1 enable: {enable}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetRelayOneEnable"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// Identical to SetRelayOneEnable except that it writes OPRA_REL_EN_2.
    /// </summary>
    public Task<ErrorType> SetRelayTwoEnable(bool? enable)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            if (enable == null || !_boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // Writes 1 or 0 to OPRA_REL_EN_2; a negative return is logged and mapped to
            // VocalSdkError.
            if (SetControl((int)TellaroCtrlLines.OPRA_REL_EN_2, enable.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set OPRA Relay 2 enable: {enable}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetRelayTwoEnable"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// LED setters use SetLed instead of SetControl and, like the power setters, act only on
    /// non-OPRA boards.
    /// </summary>
    public Task<ErrorType> SetSelectedRedLed(bool? on)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            // Null or an OPRA board returns Success without calling SetLed.
            if (on == null || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // Every LED call here passes -1 as the middle argument and 1 or 0 as the last; a
            // result of zero or more is success.
            if (SetLed((int)TellaroLedLines.SELECTED_RED_LED, -1, on.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set selected red led {on}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetSelectedRedLed"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// Same as SetSelectedRedLed but writes the selected green LED line.
    /// </summary>
    public Task<ErrorType> SetSelectedGreenLed(bool? on)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            if (on == null || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // on = true passes 1 for SELECTED_GREEN_LED; a negative SetLed result returns
            // VocalSdkError.
            if (SetLed((int)TellaroLedLines.SELECTED_GREEN_LED, -1, on.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set selected green led {on}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetSelectedGreenLed"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// Drives the unselected red LED line with the same non-OPRA gate.
    /// </summary>
    public Task<ErrorType> SetUnselectedRedLed(bool? on)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            if (on == null || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // Writes UNSELECTED_RED_LED through SetLed with the fixed -1 middle argument.
            if (SetLed((int)TellaroLedLines.UNSELECTED_RED_LED, -1, on.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set unselected red led {on}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetUnselectedRedLed"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }

    /// <summary>
    /// Last LED setter, writing the unselected green LED line.
    /// </summary>
    public Task<ErrorType> SetUnselectedGreenLed(bool? on)
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);

            if (!lockTaken) { AddToLog(NLog.LogLevel.Error, "ReEntering detected"); return Task.FromResult(ErrorType.NotSafeToEnter); }
            if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
            if (on == null || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));

            // on = false passes 0 for UNSELECTED_GREEN_LED; failure is logged at Error and
            // reported as VocalSdkError.
            if (SetLed((int)TellaroLedLines.UNSELECTED_GREEN_LED, -1, on.Value ? 1 : 0) >= 0) { AddToLog(NLog.LogLevel.Trace, $"Set unselected green led {on}"); return Task.FromResult(Exit(ErrorType.Success)); }
            { AddToLog(NLog.LogLevel.Error, "Failed to SetUnselectedGreenLed"); return Task.FromResult(Exit(ErrorType.VocalSdkError)); }
        }
        finally
        {
            // Releases the shared lock only when this call took it, so other setters waiting on
            // _lockObj can proceed.
            if (lockTaken)
                Monitor.Exit(_lockObj);
        }
    }
}
