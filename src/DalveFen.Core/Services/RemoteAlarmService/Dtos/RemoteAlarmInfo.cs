/*
 * Holds one remote alarm, with its channel alarm, two relay actions, flag, timing and play state,
 * and derives a wave file timeout from the uploaded size.
 */
using DalveFen.Infrastructure.Audio.Dtos;

namespace DalveFen.Core.Services.RemoteAlarmService.Dtos;

public class RemoteAlarmInfo
{
    /// <summary>
    /// Static, so shared by all instances: each constructor overwrites it, and the next instance's
    /// initializers read that previous id.
    /// </summary>
    private static int _opId = 0;
    public AlarmInfo ChannelAlarmInfo { get; set; } = new AlarmInfo(){OpId = _opId};
    public RemoteRelayAction RelayOneAction { get; set; } = new RemoteRelayAction(){OpId = _opId};
    public RemoteRelayAction RelayTwoAction { get; set; } = new RemoteRelayAction(){OpId = _opId};
    public RemoteAlarmItemFlagType Flag { get; set; } = RemoteAlarmItemFlagType.Invalid;
    public DateTime StartTime;
    public DateTime AddedTime;
    private readonly int _waveFileProcessTimeInSeconds = 3;
    public RemoteAlarmInfo(int opId)
    {
        _opId = opId;
        // the initializers above ran before the op id was set
        ChannelAlarmInfo.OpId = RelayOneAction.OpId = RelayTwoAction.OpId = opId;
    }

    public bool IsPlaying { get; set; }
    public Guid AlertInstanceId { get; set; }
    public int RepeatCount { get; set; }
    
    public TimeSpan GetWaveFileTimeoutDuration()
    {
        return TimeSpan.FromSeconds(
            CalculateDsZeroWaveFileDurationTimeoutInSeconds(ChannelAlarmInfo.UploadedFileSize));
    }
    
    private int CalculateDsZeroWaveFileDurationTimeoutInSeconds(long size)
    {
        // Under 8000 bytes gives the base 3 seconds; otherwise one second per 8000 bytes is added,
        // e.g. 20000 bytes gives 2 + 3 = 5.
        return size < 8000 ? _waveFileProcessTimeInSeconds : (int)(size / 8000) + _waveFileProcessTimeInSeconds;
    }
}
