/*
 * Reads the board's push buttons, pedals, push-to-talk inputs and hook switches, and drives its
 * output mutes, twelve-volt rails, microphone bias and aux outputs, each with at most one call to
 * GetControl or SetControl. Every public method follows the same path: wait up to _timeout for
 * _lockObj, return Uninitialized if _isSdkInitialized is false, make the SDK call, log, and pass
 * the resulting ErrorType through Exit while the lock is still held. Because they all lock
 * _lockObj, these calls never overlap with each other or with any other member that takes the same
 * lock. Readers report the input through an out bool, and setters take nullable values where null
 * leaves the hardware untouched. None of the methods awaits anything, so the Task they return is
 * already complete when the caller gets it.
 */
using NLog;
using DalveFen.Infrastructure.Vocal.Dtos;
using System.Threading;
using System.Threading.Tasks;

namespace DalveFen.Infrastructure.Vocal{

	public partial class BrivazoAdapter{

       /// <summary>
	   /// Gets the selected button status, true if the button is being pressed, otherwise false
	   /// Out: true - pressed, false - not pressed
	   /// </summary>
		public Task<ErrorType> GetSelectedButtonStatus(out bool status)
		{
            // lockTaken must start false. Monitor.TryEnter sets it to true only when the lock is
            // actually obtained, and the finally block relies on it to decide whether to release.
            var lockTaken = false;
            // An out parameter must be assigned on every return path. Setting it to false here
            // means each early return (uninitialized SDK, lock timeout, failed read) reports "not
            // pressed".
            status = false;

            try
            {
                // Waits at most _timeout for _lockObj. Monitor is reentrant, so a thread that
                // already owns the lock gets it again at once. A false lockTaken therefore means
                // another thread held the lock for the whole timeout.
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                // The initialization flag is read only after the lock is held, so the check and
                // the SDK call that follows run inside the same locked section.
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if(!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // GetControl reports success with a non-negative return and writes the input
                    // level into controlValue. PUSH_BUTTON_A is the control read for the selected
                    // button.
                    var result = GetControl((int)Control.PUSH_BUTTON_A, out var controlValue);
                    if (result >= 0)
                    {
                        // Any positive level counts as pressed. A level of 1 gives true, while 0
                        // or a negative level gives false.
                        status = controlValue > 0;
                        AddToLog(LogLevel.Trace, $"Current selected button status {status}");
                        // Exit wraps every result produced while the lock is held, including
                        // Uninitialized and VocalSdkError. C# does not allow out parameters on
                        // async methods, so this method runs synchronously and status is already
                        // set when the completed Task is returned.
                        return Task.FromResult(Exit(ErrorType.Success));
                    }

                    AddToLog(LogLevel.Error, $"Failed to GetSelectedButtonStatus");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }

                // This is reached only when TryEnter timed out. status stays false, and
                // NotSafeToEnter is returned directly without passing through Exit.
                AddToLog(LogLevel.Error, "ReEntering detected");
                return Task.FromResult(ErrorType.NotSafeToEnter);
            }
            finally
            {
                // Monitor.Exit throws SynchronizationLockException if the calling thread does not
                // own the lock, so the lock is released only when TryEnter succeeded. Because this
                // runs in finally, each return above releases the lock, and so does any exception
                // from GetControl or the logger.
                if (lockTaken)
                {
                    Monitor.Exit(_lockObj);
                }
            }
        }

        /// <summary>
	   /// Gets the unselected button status, true if the button is being pressed, otherwise false
	   /// Out: true - pressed, false - not pressed
	   /// </summary>
        public Task<ErrorType> GetUnselectedButtonStatus(out bool status)
        {
            // This uses the same lock, default and Exit pattern as the selected-button read; only
            // the control being read differs.
            var lockTaken = false;
            status = false;

            try
            {
                // A second thread calling any locked member of this adapter during the wait can
                // hold this call up for as long as _timeout.
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Reads PUSH_BUTTON_B. A negative return skips the assignment below and ends
                    // in VocalSdkError, with status still false.
                    var result = GetControl((int)Control.PUSH_BUTTON_B, out var controlValue);
                    if (result >= 0)
                    {
                        // For example, a controlValue of 0 yields false and a controlValue of 3
                        // yields true. Only the sign of the level matters.
                        status = controlValue > 0;
                        AddToLog(LogLevel.Trace, $"Current selected button status {status}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }

                    AddToLog(LogLevel.Error, $"Failed to GetUnselectedButtonStatus");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }

                AddToLog(LogLevel.Error, "ReEntering detected");
                // A timed-out wait returns NotSafeToEnter rather than VocalSdkError, so a polling
                // caller can tell lock contention apart from a failed SDK read.
                return Task.FromResult(ErrorType.NotSafeToEnter);
            }
            finally
            {
                if (lockTaken)
                {
                    // The lock is released here on every path that acquired it, including the
                    // Uninitialized return.
                    Monitor.Exit(_lockObj);
                }
            }
        }

        /// <summary>
	   /// Gets the foot pedal status, true if the pedal is being pressed, otherwise false
	   /// Out: true - pressed, false - not pressed
	   /// </summary>
        public Task<ErrorType> GetFootPedalStatus(out bool status)
        {
            // The same pattern again, applied to the foot pedal input.
            var lockTaken = false;
            status = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Reads EXTERNAL_SENSE. The pedal state is taken from this control only, and
                    // no debounce or retry is applied.
                    var result = GetControl((int)Control.EXTERNAL_SENSE, out var controlValue);
                    if (result >= 0)
                    {
                        // A pressed pedal is any positive level. A failed read never reaches this
                        // line, so a false result on its own does not prove the pedal is released;
                        // check the returned ErrorType as well.
                        status = controlValue > 0;
                        AddToLog(LogLevel.Trace, $"Current foot pedal status {status}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }

                    AddToLog(LogLevel.Error, $"Failed to GetFootPedalStatus");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }

                AddToLog(LogLevel.Error, "ReEntering detected");
                // status was set to false at the start of the method and is never changed on this
                // path.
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
        /// Gets the foot pedal ptt status, true if the pedal ptt is being pressed, otherwise false.
	    /// Out: true - pressed, false - not pressed
	    /// </summary>
        public Task<ErrorType> GetFootPedalPttStatus(out bool status)
        {
            // This reader follows the same sequence for the pedal's push-to-talk input.
            var lockTaken = false;
            status = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Reads FOOT_PEDAL_SELECTED_PTT_SENSE. This control is separate from the
                    // EXTERNAL_SENSE control read by GetFootPedalStatus, so the two pedal readings
                    // can differ.
                    var result = GetControl((int)Control.FOOT_PEDAL_SELECTED_PTT_SENSE, out var controlValue);
                    if (result >= 0)
                    {
                        // For example, a controlValue of 1 sets status to true.
                        status = controlValue > 0;
                        AddToLog(LogLevel.Trace, $"Current foot pedal ptt status {status}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }

                    AddToLog(LogLevel.Error, $"Failed to GetFootPedalPttStatus");
                    // Success and VocalSdkError both pass through Exit before being wrapped in a
                    // Task.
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
        /// Gets the aux ptt status, true if the aux ptt is being pressed, otherwise false.
	    /// Out: true - pressed, false - not pressed
	    /// </summary>
        public Task<ErrorType> GetAuxPttStatus(out bool status)
        {
            // Same lock, default and error handling as the other readers.
            var lockTaken = false;
            status = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // The aux push-to-talk state comes from FLYING_PEDALS_PTT.
                    var result = GetControl((int)Control.FLYING_PEDALS_PTT, out var controlValue);
                    if (result >= 0)
                    {
                        // Positive means pressed, and zero or negative means not pressed.
                        status = controlValue > 0;
                        AddToLog(LogLevel.Trace, $"Current aux ptt status {status}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }

                    AddToLog(LogLevel.Error, $"Failed to GetAuxPttStatus");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }

                AddToLog(LogLevel.Error, "ReEntering detected");
                // The wait length is _timeout, shared by every method in this file.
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
	    /// Gets the primary handset ptt status, true if the primary handset ptt is being pressed, otherwise false
	    /// Out: true - pressed, false - not pressed
	    /// </summary>
        public Task<ErrorType> GetPrimaryHandsetPttStatus(out bool status)
        {
            // Same sequence as the other readers, applied to the primary handset push-to-talk.
            var lockTaken = false;
            status = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Reads PRIMARY_HANDSET_PTT.
                    var result = GetControl((int)Control.PRIMARY_HANDSET_PTT, out var controlValue);
                    if (result >= 0)
                    {
                        // A level of 2 gives true, just as 1 does, because only values above zero
                        // count.
                        status = controlValue > 0;
                        AddToLog(LogLevel.Trace, $"Current primary handset ptt status {status}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }

                    AddToLog(LogLevel.Error, $"Failed to GetPrimaryHandsetPttStatus");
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
	    /// Gets the secondary handset ptt status, true if the secondary handset ptt is being pressed, otherwise false
	    /// Out: true - pressed, false - not pressed
	    /// </summary>
        public Task<ErrorType> GetSecondaryHandsetPttStatus(out bool status)
        {
            // Same sequence for the secondary handset push-to-talk.
            var lockTaken = false;
            status = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Reads SECONDARY_HANDSET_PTT, the counterpart of the primary handset control
                    // read above.
                    var result = GetControl((int)Control.SECONDARY_HANDSET_PTT, out var controlValue);
                    if (result >= 0)
                    {
                        // The value maps to a bool in the same way as the primary handset reading.
                        status = controlValue > 0;
                        AddToLog(LogLevel.Trace, $"Current secondary handset ptt status {status}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }

                    AddToLog(LogLevel.Error, $"Failed to GetSecondaryHandsetPttStatus");
                    return Task.FromResult(Exit(ErrorType.VocalSdkError));
                }

                AddToLog(LogLevel.Error, "ReEntering detected");
                return Task.FromResult(ErrorType.NotSafeToEnter);
            }
            finally
            {
                if (lockTaken)
                {
                    // The finally block covers the early Uninitialized return as well as both SDK
                    // outcomes.
                    Monitor.Exit(_lockObj);
                }
            }
        }

        /// <summary>
	    /// Gets the primary handset hook status, true if the primary handset hook is off, otherwise false
	    /// Out: true - hook off, false - not hook off
	    /// </summary>
        public Task<ErrorType> GetPrimaryHandsetHookStatus(out bool status)
        {
            // Hook readers follow the reader pattern, but true here means the handset is off hook
            // rather than a button being pressed.
            var lockTaken = false;
            status = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // The primary handset hook state comes from PHONE_OFFHOOK_STATUS.
                    var result = GetControl((int)Control.PHONE_OFFHOOK_STATUS, out var controlValue);
                    if (result >= 0)
                    {
                        // A positive level means off hook. For example, a controlValue of 1 gives
                        // true, and 0 means on hook.
                        status = controlValue > 0;
                        AddToLog(LogLevel.Trace, $"Current primary handset hook status {status}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }

                    AddToLog(LogLevel.Error, $"Failed to GetPrimaryHandsetHookStatus");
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
	    /// Gets the secondary handset hook status, true if the secondary handset hook is off, otherwise false
	    /// Out: true - hook off, false - not hook off
	    /// </summary>
        public Task<ErrorType> GetSecondaryHandsetHookStatus(out bool status)
        {
            // Same sequence for the secondary handset hook.
            var lockTaken = false;
            status = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Reads EXTERNAL_PHONE_OFFHOOK_STATUS. This is the control that pairs with the
                    // secondary handset, whereas the primary uses PHONE_OFFHOOK_STATUS.
                    var result = GetControl((int)Control.EXTERNAL_PHONE_OFFHOOK_STATUS, out var controlValue);
                    if (result >= 0)
                    {
                        // The status is true only for a positive level, and a failed read leaves
                        // it at its default of false.
                        status = controlValue > 0;
                        AddToLog(LogLevel.Trace, $"Current secondary handset hook status {status}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }

                    AddToLog(LogLevel.Error, $"Failed to GetSecondaryHandsetHookStatus");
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
        /// Sets the selected output into a mute state (true to mute, otherwise false)
        /// </summary>
        public Task<ErrorType> SetSelectedOutputMute(bool? mute)
        {
            // Setters have no out parameter, so lockTaken is the only local that needs a starting
            // value.
            var lockTaken = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if(!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Null means "leave unchanged" and returns Success without touching the
                    // hardware. On an Opra board the request is also dropped and reported as
                    // Success. Because the initialization check comes first, a null request on an
                    // uninitialized SDK still returns Uninitialized.
                    if (mute == null || _boardInfo.IsOpra)
                        return Task.FromResult(Exit(ErrorType.Success));

                    // Writes control id 2049 with 1 to mute and 0 to unmute. For example, mute =
                    // true sends SetControl(2049, 1).
                    var result = SetControl(2049, mute.Value ? 1 : 0);
                    // SetControl signals failure with a negative return. Zero and positive returns
                    // are treated as success.
                    if (result < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetSelectedOutputMute");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }

                    // mute is non-null at this point, so the log shows True or False.
                    AddToLog(LogLevel.Trace, $"Set selected output mute {mute}");
                    return Task.FromResult(Exit(ErrorType.Success));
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
        /// Sets the unselected output into a mute state (true to mute, otherwise false)
        /// </summary>
        public Task<ErrorType> SetUnselectedOutputMute(bool? mute)
        {
            var lockTaken = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Same null and Opra short-circuit as the selected output. On Opra boards this
                    // setter never writes anything.
                    if (mute == null || _boardInfo.IsOpra)
                        return Task.FromResult(Exit(ErrorType.Success));

                    // Writes control id 2050 on non-Opra boards. SetAuxPower writes this same id
                    // when the board is Opra, but this setter never runs on Opra, so the two never
                    // write it on the same board.
                    var result = SetControl(2050, mute.Value ? 1 : 0);
                    if (result < 0)
                    {
                        // The hardware state after a failed write is whatever the SDK left.
                        // Nothing here retries the write or rolls it back.
                        AddToLog(LogLevel.Error, $"Failed to SetUnselectedOutputMute");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }

                    AddToLog(LogLevel.Trace, $"Set unselected output mute {mute}");
                    return Task.FromResult(Exit(ErrorType.Success));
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
        /// Sets the primary twelve volt into an enable state (true to enable, otherwise false)
        /// </summary>
        public Task<ErrorType> SetPrimaryTwelveVoltEnable(bool? enable)
        {
            var lockTaken = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Enable requests are skipped on Opra boards and when the value is null.
                    // Either way the caller still receives Success.
                    if (enable == null || _boardInfo.IsOpra)
                        return Task.FromResult(Exit(ErrorType.Success));

                    // Control id 2051 receives 1 for true and 0 for false. For example, enable =
                    // false sends SetControl(2051, 0).
                    var result = SetControl(2051, enable.Value ? 1 : 0);
                    if (result < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetPrimaryTwelveVoltEnable");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }

                    AddToLog(LogLevel.Trace, $"Set primary twelve volt enable {enable}");
                    return Task.FromResult(Exit(ErrorType.Success));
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
        /// Sets the secondary twelve volt into an enable state (true to enable, otherwise false)
        /// </summary>
        public Task<ErrorType> SetSecondaryTwelveVoltEnable(bool? enable)
        {
            var lockTaken = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Same skip rules as the primary rail.
                    if (enable == null || _boardInfo.IsOpra)
                        return Task.FromResult(Exit(ErrorType.Success));

                    // Control id 2052 is the secondary counterpart of 2051 and uses the same 1 and
                    // 0 encoding.
                    var result = SetControl(2052, enable.Value ? 1 : 0);
                    if (result < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetSecondaryTwelveVoltEnable");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }

                    AddToLog(LogLevel.Trace, $"Set secondary twelve volt enable {enable}");
                    return Task.FromResult(Exit(ErrorType.Success));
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
        /// Sets the microphone bias voltage ( 0 = 2v2, 1 = 4v)
        /// </summary>
        public Task<ErrorType> SetMicrophoneBiasVoltage(int? voltage)
        {
            // Unlike the bool setters, this one forwards an integer value.
            var lockTaken = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // A null voltage or an Opra board returns Success without any write.
                    if (voltage == null || _boardInfo.IsOpra)
                        return Task.FromResult(Exit(ErrorType.Success));

                    // The value is passed to SetControl unchanged, with no mapping or range check.
                    // A value of 1 is sent as 1, and any other int also reaches control id 2053 as
                    // it is. Only a negative SetControl result is reported, as VocalSdkError.
                    var result = SetControl(2053, voltage.Value);
                    if (result < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetMicrophoneBiasVoltage");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }

                    AddToLog(LogLevel.Trace, $"Set microphone bias voltage: {voltage}");
                    return Task.FromResult(Exit(ErrorType.Success));
                }

                AddToLog(LogLevel.Error, "ReEntering detected");
                return Task.FromResult(ErrorType.NotSafeToEnter);
            }
            finally
            {
                // The lock is released here on every path that took it, as in the other setters.
                if (lockTaken)
                {
                    Monitor.Exit(_lockObj);
                }
            }

        }

        /// <summary>
        /// Sets the aux mpr into an enable state (true to enable, otherwise mute)
        /// </summary>
        public Task<ErrorType> SetAuxMprEnable(bool? enable)
        {
            // This follows the same setter pattern, but the control id comes from a named constant
            // rather than a literal.
            var lockTaken = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Null and Opra requests are skipped and reported as Success.
                    if (enable == null || _boardInfo.IsOpra)
                        return Task.FromResult(Exit(ErrorType.Success));

                    // Writes BRIVAZO_OUTPUT__AUX_MPR_EN with 1 for enable and 0 otherwise. So
                    // false sends 0, which is the "mute" case in the summary.
                    var result = SetControl(BRIVAZO_OUTPUT__AUX_MPR_EN, enable.Value ? 1 : 0);
                    if (result < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetAuxMprEnable");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }

                    AddToLog(LogLevel.Trace, $"Set aux mpr enable: {enable}");
                    return Task.FromResult(Exit(ErrorType.Success));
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
        /// Sets the aux power into an on state (true to power on, otherwise false)
        /// </summary>
        public Task<ErrorType> SetAuxPower(bool? on)
        {
            // This is the only setter in this file that also acts on Opra boards.
            var lockTaken = false;

            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // Check if the vocal controller is connected
                    if (!_isSdkInitialized)
                        return Task.FromResult(Exit(ErrorType.Uninitialized));

                    // Only a null value is skipped here. The Opra check moves into the choice of
                    // control id below.
                    if (on == null)
                        return Task.FromResult(Exit(ErrorType.Success));

                    // The control id depends on the board: 2050 on Opra and 2056 on any other
                    // board. For example, with IsOpra true and on = true, this calls
                    // SetControl(2050, 1); with IsOpra false and on = false, it calls
                    // SetControl(2056, 0).
                    var result = SetControl(_boardInfo.IsOpra 
                        ? 2050 
                        : 2056, 
                        on.Value ? 1 : 0);
                    // The failure test is the same for both ids: any negative return from
                    // SetControl becomes VocalSdkError.
                    if (result < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetAuxPower");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }

                    AddToLog(LogLevel.Trace, $"Set aux power on: {on}");
                    return Task.FromResult(Exit(ErrorType.Success));
                }

                AddToLog(LogLevel.Error, "ReEntering detected");
                return Task.FromResult(ErrorType.NotSafeToEnter);
            }
            finally
            {
                if (lockTaken)
                {
                    // The lock is released on every return path of the aux power setter.
                    Monitor.Exit(_lockObj);
                }
            }
        }
    }
}
