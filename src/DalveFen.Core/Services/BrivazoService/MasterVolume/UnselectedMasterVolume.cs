/*
 * Adapts MasterVolume for the unselected channel and logs rejected updates through the injected
 * logging service. Brivazo encoder turns move the volume one step at a time and keep the debounce
 * timer running. Direct updates replace the volume within the current limits. Limit and interval
 * changes are accepted only when they keep the minimum at or below the maximum and the interval
 * positive.
 */
using NLog;
using DalveFen.Logger.Core.Services;

namespace DalveFen.Core.Services.BrivazoService.MasterVolume;

public class UnselectedMasterVolume : MasterVolume
{
    private readonly ILoggingService _loggingService;

    public UnselectedMasterVolume(ILoggingService loggingService) : base(100){
        _loggingService = loggingService;
    }

    /// <summary>
    /// A first turn starts the 100 ms timer and later turns restart it, so the elapsed callback
    /// waits for a pause in turning.
    /// </summary>
    public void VolumeOnBrivazoChange(int rotaryEncoderValue)
    {
        Get(rotaryEncoderValue);
        if (!IsDebounceTimerEnabled())
            StartDebounceTimer();
        else
            RestartDebounceTimer();
    }

    /// <summary>
    /// An out-of-range value leaves the volume as it was and is only logged.
    /// </summary>
    public void VolumeOnOpChange(int volume) {
        if (!Update(volume)) AddToLog(LogLevel.Error, $"Cannot update VolumeOnOpChange volume:{volume}");
    }

    /* Remote / Config updates */
    public void VolumeUpdate(int volume)
    {
        if (!Update(volume)) AddToLog(LogLevel.Error, $"Cannot update VolumeUpdate volume:{volume}");
    }

    public void UpdateVolumeMax(int volume)
    {
        if (!SetMaxVolume(volume)) AddToLog(LogLevel.Error, $"Cannot update UpdateVolumeMax volume:{volume}");
    }

    public void UpdateVolumeMin(int volume)
    {
        // can't throw
        if (!SetMinVolume(volume)) AddToLog(LogLevel.Error, $"Cannot update UpdateVolumeMin volume:{volume}");
    }

    public void UpdateFrequencyInterval(int value)
    {
        if (!SetFrequencyInterval(value)) AddToLog(LogLevel.Error, $"Cannot set SetFrequencyInterval volume:{value}");
    }
    
    /// <summary>
    /// Returns false while no interval is set. Otherwise it returns true once enough steps have
    /// accumulated, and resets the count when it does.
    /// </summary>
    public bool IsFrequencyIntervalExpired() {
        return CheckAndResetFrequencyInterval();
    }

    public int CurrentVolume()
    {
        return Get();
    }

    /// <summary>
    /// Only stores the flag; Volume itself is left unchanged.
    /// </summary>
    public void SetMute(bool mute)
    {
        isMuted = mute;
    }

    public bool IsMuted() {
        return isMuted;
    }
    private void AddToLog(LogLevel level, string message) {
        _loggingService.AddToLog(this, level, message);
    }
}
