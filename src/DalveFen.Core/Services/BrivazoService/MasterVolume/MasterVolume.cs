/*
 * Tracks a volume driven by a rotary encoder, moving it one step per reading in the direction of
 * travel and clamping it to the current limits. Subclasses can also set it directly through
 * Update, change the limits, and compare VolumeChangeCount with FrequencyInterval to decide when
 * enough steps have passed to sync. A one-shot System.Timers.Timer serves as a debounce:
 * restarting it on each turn delays Timer_Elapsed until turning stops. Timer_Elapsed then clears
 * the step count and raises OnDebounceTimerElapsed on a thread-pool thread.
 */
using System.Timers;

namespace DalveFen.Core.Services.BrivazoService.MasterVolume;

public class MasterVolume
{
    protected int MaxVolume = 100;
    protected int MinVolume;
    protected int FrequencyInterval;
    protected int PreviousEncoderValue;
    protected int Volume;
    protected int VolumeChangeCount;
    
    protected bool isMuted;

    protected System.Timers.Timer DebounceTimer;
    public Action? OnDebounceTimerElapsed;

    /// <summary>
    /// AutoReset false makes the timer fire once per Start. Volume and MinVolume begin at 0 and
    /// MaxVolume at 100.
    /// </summary>
    public MasterVolume(int debounceIntervalInMilliseconds = 100) {
        DebounceTimer = new System.Timers.Timer();
        DebounceTimer.Elapsed += Timer_Elapsed;
        DebounceTimer.AutoReset = false;
        DebounceTimer.Enabled = false;
        DebounceTimer.Interval = debounceIntervalInMilliseconds;
    }

    /// <summary>
    /// Only the direction counts, not the size of the jump, and an equal reading counts as up.
    /// Example: with Volume 50 and previous reading 10, reading 15 gives 51, reading 15 again gives
    /// 52, and reading 12 gives 51.
    /// </summary>
    protected int Get(int? rotaryEncoderValue = null) {
        if (!rotaryEncoderValue.HasValue)
            return Volume;

        VolumeChangeCount++; 

        if (rotaryEncoderValue.Value >= PreviousEncoderValue) {
            Volume += 1;
            if (Volume > MaxVolume)
                Volume = MaxVolume;
        }
        else {
            Volume -= 1;
            if (Volume < MinVolume)
                Volume = MinVolume;
        }

        PreviousEncoderValue = rotaryEncoderValue.Value;

        return Volume;
    }

    /// <summary>
    /// Each limit is checked only against the other one; Volume is not re-clamped when a limit
    /// moves.
    /// </summary>
    protected bool SetMaxVolume(int value) {
        if (value >= MinVolume)
            MaxVolume = value;
        else
            return false;
        return true;
    }

    protected bool SetMinVolume(int value) {
        if (value <= MaxVolume)
            MinVolume = value;
        else
            return false;
        return true;
    }

    /// <summary>
    /// A positive interval also zeroes the step count so counting starts fresh. Zero or a negative
    /// value is rejected and the old interval is kept.
    /// </summary>
    protected bool SetFrequencyInterval(int value) {
        if (value > 0) {
            FrequencyInterval = value;
            VolumeChangeCount = 0;
        } else
            return false;
        return true;
    }

    /// <summary>
    /// With no interval set (0), never reports a sync. Example: interval 5 after 7 steps returns
    /// true and zeroes the count, so the next call returns false.
    /// </summary>
    protected bool CheckAndResetFrequencyInterval() {
        if (FrequencyInterval == 0)
            return false;

        var sync = VolumeChangeCount >= FrequencyInterval;

        if (sync)
            VolumeChangeCount = 0;

        return sync;
    }

    /// <summary>
    /// Bounds are inclusive: with limits 0 to 100, 100 is stored and 101 is rejected, leaving
    /// Volume unchanged.
    /// </summary>
    protected bool Update(int value) {
        if (value >= MinVolume && value <= MaxVolume)
            Volume = value;
        else
            return false;
        return true;
    }

    protected bool IsDebounceTimerEnabled()
    {
        return DebounceTimer.Enabled;
    }
    
    protected void StartDebounceTimer()
    {
        DebounceTimer.Start();
    }
    
    protected void RestartDebounceTimer()
    {
        DebounceTimer.Stop();
        DebounceTimer.Start();
    }

    protected void StopDebounceTimer()
    {
        DebounceTimer.Stop();
    }

    protected void Timer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        VolumeChangeCount = 0;
        OnDebounceTimerElapsed?.Invoke();
    }
}
