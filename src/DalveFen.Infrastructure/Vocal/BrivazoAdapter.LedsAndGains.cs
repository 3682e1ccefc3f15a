/*
 * Switches board LEDs and sets codec and amplifier gains through the SDK's SetLed and SetGain
 * calls, with one public method per output. Every method takes the same path: acquire _lockObj
 * within _timeout, require _isSdkInitialized, skip outputs that are gated by _boardInfo.IsOpra,
 * then make a single SDK call and treat a negative return as VocalSdkError. A null argument means
 * "leave unchanged" and succeeds without any SDK call. Results are returned as already-completed
 * Tasks, so the SDK call runs synchronously on the caller's thread while it holds the lock. Every
 * outcome except a lock timeout passes through Exit before it is returned.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Infrastructure.Vocal.Dtos;
using vocal_tellaro_gateway;

namespace DalveFen.Infrastructure.Vocal
{
    public partial class BrivazoAdapter : VocalWrapper, IBrivazoAdapter
    {
        /// <summary>
        /// Sets the Brivazo red LED from the nullable flag, where null means no change. Boards that
        /// report IsOpra skip it and still get Success.
        /// </summary>
        public Task<ErrorType> SetBrivazoRedLed(bool? on)
        {
            // Must start as false so that the finally block releases the monitor only if TryEnter
            // actually acquired it, even when TryEnter itself throws.
            var lockTaken = false;
            try
            {
                // Waits up to _timeout for the lock instead of blocking indefinitely. The lock
                // serializes this SDK call with every other method here that locks _lockObj.
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    // The initialization check comes before the argument and board checks, so an
                    // uninitialized SDK reports Uninitialized even when the argument is null.
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // A null argument and an Opra board both return Success without calling the
                    // SDK, so callers cannot tell a skipped LED from one that was actually set.
                    if (!on.HasValue || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));
                    // The LED id is passed as a bare literal, while the green variant uses a named
                    // constant. The flag becomes the SDK's integer state, so true sends 1 and
                    // false sends 0. Any negative return from SetLed counts as failure, and zero
                    // or a positive value counts as success.
                    if (SetLed(4101, -1, on.Value ? 1 : 0) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetBrivazoRedLed");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    // The interpolated nullable prints "True" or "False" here, because the null
                    // case has already returned.
                    AddToLog(LogLevel.Trace, $"Set brivazo red led {on}");
                    return Task.FromResult(Exit(ErrorType.Success));
                }
                // Monitor is reentrant for the thread that owns it, so this branch runs when
                // another thread has held _lockObj for longer than _timeout, not when the same
                // thread calls in again.
                AddToLog(LogLevel.Error, "ReEntering detected");
                // Unlike every other result in these methods, this one is returned without passing
                // through Exit.
                return Task.FromResult(ErrorType.NotSafeToEnter);
            }
            finally
            {
                // Returning from inside the try still runs this finally block, so each early
                // return above releases the monitor exactly once.
                if (lockTaken)
                {
                    Monitor.Exit(_lockObj);
                }
            }
        }

        /// <summary>
        /// Same flow as SetBrivazoRedLed, but drives the Brivazo green LED through the
        /// BRIVAZO_LED__BRIVAZO_G constant and is also skipped on Opra boards.
        /// </summary>
        public Task<ErrorType> SetBrivazoGreenLed(bool? on)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    if (!on.HasValue || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));
                    // With on = false, the SDK receives state 0, and any negative result is logged
                    // and mapped to VocalSdkError.
                    if (SetLed(BRIVAZO_LED__BRIVAZO_G, -1, on.Value ? 1 : 0) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetBrivazoGreenLed");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set brivazo green led {on}");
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
        /// Drives the spare red LED. Like the Brivazo LEDs, it is skipped with Success when the
        /// board reports IsOpra.
        /// </summary>
        public Task<ErrorType> SetSpareRedLed(bool? on)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // The Opra gate is checked only after the null check, and both lead to the
                    // same Success result.
                    if (!on.HasValue || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));
                    if (SetLed(BRIVAZO_LED__SPARE_R, -1, on.Value ? 1 : 0) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetSpareRedLed");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set spare red led {on}");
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
        /// Drives the spare green LED through BRIVAZO_LED__SPARE_G and is skipped on Opra boards,
        /// just as SetSpareRedLed is.
        /// </summary>
        public Task<ErrorType> SetSpareGreenLed(bool? on)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    if (!on.HasValue || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));
                    if (SetLed(BRIVAZO_LED__SPARE_G, -1, on.Value ? 1 : 0) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetSpareGreenLed");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set spare green led {on}");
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
        /// Drives the aux red LED. The board gate is the reverse of the Brivazo and spare LEDs:
        /// this one acts only when IsOpra is true.
        /// </summary>
        public Task<ErrorType> SetAuxRedLed(bool? on)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // The condition is negated, so on a board without IsOpra the method returns
                    // Success without calling SetLed.
                    if (!on.HasValue || !_boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));
                    // The LED id is the literal 4097, and the three methods after this one use the
                    // consecutive literals 4098, 4099 and 4100.
                    if (SetLed(4097, -1, on.Value ? 1 : 0) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetAuxRedLed");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set aux red led {on}");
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
        /// Drives the aux green LED and applies only on Opra boards, with the same gating as
        /// SetAuxRedLed.
        /// </summary>
        public Task<ErrorType> SetAuxGreenLed(bool? on)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // A null argument or a non-Opra board ends here with Success.
                    if (!on.HasValue || !_boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));
                    if (SetLed(4098, -1, on.Value ? 1 : 0) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetAuxGreenLed");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set aux green led {on}");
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
        /// Drives the Opra red LED. It applies only when IsOpra is true and is a Success no-op
        /// otherwise.
        /// </summary>
        public Task<ErrorType> SetOpraRedLed(bool? on)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // The same inverted gate as the aux LEDs, so on a non-Opra board a call with a
                    // value still changes nothing.
                    if (!on.HasValue || !_boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));
                    if (SetLed(4099, -1, on.Value ? 1 : 0) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetOpraRedLed");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set opra red led {on}");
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
        /// Drives the Opra green LED, gated to Opra boards like the other Opra and aux LEDs.
        /// </summary>
        public Task<ErrorType> SetOpraGreenLed(bool? on)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // Null means no change, and non-Opra boards skip the call. Both return
                    // Success.
                    if (!on.HasValue || !_boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));
                    if (SetLed(4100, -1, on.Value ? 1 : 0) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetOpraGreenLed");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set opra green led {on}");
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
        /// Sets or mutes one codec gain that is chosen by a relative index. Unlike the other
        /// methods, it has no board gate and it validates its index argument.
        /// </summary>
        public Task<ErrorType> SetCodecGain(int gain, int? value, bool? mute)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // The caller's index is offset into the SDK's gain-id space. For example, gain
                    // = 3 becomes gainId = 515.
                    var gainId = gain + 512;
                    // The accepted gainId range starts just above 512 and ends at
                    // BRIVAZO_GAIN__AIC3106_UNSELECTED_OUT inclusive. A gain of 0 gives 512 and is
                    // rejected, a gain of 1 gives 513 and is accepted, and negative gains are
                    // rejected. This range check runs before the mute and value checks, so a bad
                    // index fails even when both of those are null.
                    if (gainId <= 512 || gainId > BRIVAZO_GAIN__AIC3106_UNSELECTED_OUT) return Task.FromResult(Exit(ErrorType.WrongParameter));

                    // Mute wins over value: when mute is true, value is ignored and
                    // VocalSdkMuteValue is written instead.
                    if (mute.HasValue && mute.Value)
                    {
                        // This failure path returns VocalSdkError without writing an error log
                        // entry, which the value path below does write.
                        if (SetGain(gainId, VocalSdkMuteValue) < 0) return Task.FromResult(Exit(ErrorType.VocalSdkError));
                        // The x2 format sets only a minimum width, so a gainId of 513 is logged as
                        // "0x201".
                        AddToLog(LogLevel.Trace, $"Set AIC3106 0x{gainId:x2} muted {VocalSdkMuteValue}");
                        return Task.FromResult(Exit(ErrorType.Success));
                    }

                    // When mute is false or null and no value is given, the method succeeds
                    // without an SDK call. A false mute does not by itself restore any earlier
                    // gain.
                    if (!value.HasValue) return Task.FromResult(Exit(ErrorType.Success));
                    // The value goes to SetGain unchanged. No range check on the value is made
                    // here, and a negative return counts as failure.
                    if (SetGain(gainId, value.Value) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetCodecGain codec gain:{gainId} value:{value}");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set AIC3106 0x{gainId:x2} gain {value}");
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
        /// Writes the selected-speaker gain through BRIVAZO_GAIN__MAX9768_SEL_SPK. Like the Brivazo
        /// LEDs, it is skipped on Opra boards.
        /// </summary>
        public Task<ErrorType> SetMax9768SelectedSpeakerGain(int? value)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // A null value or an Opra board returns Success with no SDK call.
                    if (!value.HasValue || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));
                    if (SetGain(BRIVAZO_GAIN__MAX9768_SEL_SPK, value.Value) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetMax9768SelectedSpeakerGain");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set Max9768 selected speaker gain {value}");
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
        /// Writes the unselected-speaker gain through BRIVAZO_GAIN__MAX9768_UNS_SPK and is skipped
        /// on Opra boards, the same as the selected-speaker method.
        /// </summary>
        public Task<ErrorType> SetMax9768UnselectedSpeakerGain(int? value)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // Same gate as SetMax9768SelectedSpeakerGain, so a null value or an Opra board
                    // returns Success.
                    if (!value.HasValue || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));
                    if (SetGain(BRIVAZO_GAIN__MAX9768_UNS_SPK, value.Value) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetMax9768UnselectedSpeakerGain");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set Max9768 unselected speaker gain {value}");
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
        /// Writes the aux speaker gain. Unlike the aux LEDs, it has no IsOpra gate and is applied
        /// on every board.
        /// </summary>
        public Task<ErrorType> SetMax9768AuxSpeakerGain(int? value)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // Only a null value short-circuits here.
                    if (!value.HasValue) return Task.FromResult(Exit(ErrorType.Success));
                    // The gain id is passed as the literal 531, and the next method uses 532.
                    // These ids sit above the 512 offset that SetCodecGain uses, but that method's
                    // range check does not apply to them.
                    if (SetGain(531, value.Value) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetMax9768AuxSpeakerGain");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set Max9768 aux speaker gain {value}");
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
        /// Writes the Opra speaker gain. It has no board gate, so it also reaches the SDK on
        /// non-Opra boards.
        /// </summary>
        public Task<ErrorType> SetMax9768OpraSpeakerGain(int? value)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // Only a null value returns early with Success.
                    if (!value.HasValue) return Task.FromResult(Exit(ErrorType.Success));
                    if (SetGain(532, value.Value) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetMax9768OpraSpeakerGain");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set Max9768 opra speaker gain {value}");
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
        /// Writes the TPA0712 line-out gain through its named constant, on every board type.
        /// </summary>
        public Task<ErrorType> SetTpa0712LineOutGain(int? value)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // This method has no IsOpra check, unlike SetTpa0712AuxGain below.
                    if (!value.HasValue) return Task.FromResult(Exit(ErrorType.Success));
                    if (SetGain(BRIVAZO_GAIN__TPA0712_LINE_OUT, value.Value) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetTpa0712LineOutGain");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set Tpa0712 Line Out gain {value}");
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
        /// Writes the TPA0712 aux gain and is skipped on Opra boards, so its gating matches the
        /// Brivazo outputs rather than the aux LEDs.
        /// </summary>
        public Task<ErrorType> SetTpa0712AuxGain(int? value)
        {
            var lockTaken = false;
            try
            {
                Monitor.TryEnter(_lockObj, _timeout, ref lockTaken);
                if (lockTaken)
                {
                    if (!_isSdkInitialized) return Task.FromResult(Exit(ErrorType.Uninitialized));
                    // A null value or an Opra board returns Success without calling SetGain.
                    if (!value.HasValue || _boardInfo.IsOpra) return Task.FromResult(Exit(ErrorType.Success));
                    // A negative SDK return is logged at Error level and reported as
                    // VocalSdkError. Any other return is logged at Trace level and reported as
                    // Success.
                    if (SetGain(BRIVAZO_GAIN__TPA0712_AUX, value.Value) < 0)
                    {
                        AddToLog(LogLevel.Error, $"Failed to SetTpa0712AuxGain");
                        return Task.FromResult(Exit(ErrorType.VocalSdkError));
                    }
                    AddToLog(LogLevel.Trace, $"Set Tpa0712 Aux gain {value}");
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
    }
}
