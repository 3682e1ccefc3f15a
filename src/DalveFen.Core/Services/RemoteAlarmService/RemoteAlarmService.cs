using AutoMapper;
using NLog;
using DalveFen.Core.Extensions;
using DalveFen.Core.Services.DownloadService.Dtos;
using DalveFen.Core.Services.MessageService;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Core.Services.RemoteAlarmService.Dtos;
using DalveFen.Infrastructure.Audio;
using DalveFen.Infrastructure.Audio.Dtos;
using DalveFen.Infrastructure.Vocal;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Logger.Core.Services;
using DalveFen.Tester.Core.Services.Dtos;
using DalveFen.Tester.Core.Services.MessageHubService;

namespace DalveFen.Core.Services.RemoteAlarmService;

public class RemoteAlarmService : IRemoteAlarmService
{
    #region Private Members

    private readonly string _notificationAlarmFileName = "beep.wav";
    private readonly int _notificationAlarmVolume = 15;

    private readonly IAudioAdapter _audioAdapter;
    private readonly IBrivazoAdapter _brivazoAdapter;
    private readonly IMessageService _messageService;
    private readonly IMessageHubService _messageHubService;
    private readonly ILoggingService _loggingService;
    private readonly IMapper _mapper;

    private readonly List<RemoteAlarmInfo> _alarms = new List<RemoteAlarmInfo>();
    private readonly SemaphoreSlim _stateLock = new SemaphoreSlim(1, 1);
    private List<AlarmInfo> _configuredAlerts = new List<AlarmInfo>();
    private RemoteAlertState _state = new RemoteAlertState();
    private CancellationTokenSource _alarmCancellationTokenSource;
    private TaskCompletionSource<int> _playbackFinished;
    private bool _isAlarming;

    #endregion

    #region Constructors

    public RemoteAlarmService(IAudioAdapter audioAdapter, IBrivazoAdapter brivazoAdapter, IMessageService messageService,
        IMessageHubService messageHubService, ILoggingService loggingService, IMapper mapper)
    {
        _audioAdapter = audioAdapter;
        _audioAdapter.OnPlaybackFinished += HandlePlaybackFinished;
        _brivazoAdapter = brivazoAdapter;
        _messageService = messageService;
        _messageService.OnStartRemoteAlertReceived += HandleStartRemoteAlert;
        _messageService.OnStopRemoteAlertReceived += HandleStopRemoteAlert;
        _messageService.OnChangeRelayStateReceived += HandleChangeRelayState;
        _messageHubService = messageHubService;
        _loggingService = loggingService;
        _mapper = mapper;
    }

    #endregion

    #region IRemoteAlarmService

    public void Initialize(List<AlarmInfo> configuredAlerts, int opraId)
    {
        _configuredAlerts = configuredAlerts ?? new List<AlarmInfo>();
        _state = new RemoteAlertState { OpraId = opraId };
        AddToLog(LogLevel.Info, $"Remote alarms initialized. Opra id:{opraId}, alerts:{_configuredAlerts.Count}");
    }

    public async Task<bool> PlayStartupSound()
    {
        await _audioAdapter.Play(_notificationAlarmFileName, -1, _notificationAlarmVolume);
        return true;
    }

    public async Task<bool> Reset()
    {
        lock (_alarms)
            _alarms.Clear();

        await StopAlarm();
        await UpdateState();
        return true;
    }

    public async Task OpDisconnected(int opId)
    {
        lock (_alarms)
            _alarms.RemoveAll(a => a.ChannelAlarmInfo.OpId == opId);

        // the relays the OP closed are opened again
        if (_state.OpId == opId)
        {
            _state.RelayOneAction = ReleaseRelayAction(_state.RelayOneAction);
            _state.RelayTwoAction = ReleaseRelayAction(_state.RelayTwoAction);
        }

        AddToLog(LogLevel.Info, $"Remote alarms of OP id:{opId} removed");
        await StopIfNoAlarm();
        await UpdateState();
    }

    public async Task<bool> AddAlarm(RemoteAlarmInfo alarm)
    {
        if (alarm?.ChannelAlarmInfo == null)
            return false;

        alarm.AddedTime = DateTime.Now;
        var start = false;
        lock (_alarms)
        {
            _alarms.Add(alarm);
            if (!_isAlarming)
            {
                _isAlarming = true;
                start = true;
            }
        }

        AddToLog(LogLevel.Info, $"Remote alarm added id:{alarm.ChannelAlarmInfo.Id}, instance:{alarm.AlertInstanceId}");
        if (start)
        {
            _alarmCancellationTokenSource = new CancellationTokenSource();
            var token = _alarmCancellationTokenSource.Token;
            _ = Task.Run(() => PlayAlarms(token));
        }

        await UpdateState();
        return true;
    }

    public List<AlarmFile> GetAlarmFiles()
    {
        var files = _audioAdapter.GetAudioFiles();
        var alarmFiles = files.Select((fileName, index) => new AlarmFile
        {
            FileName = Path.GetFileName(fileName),
            Id = index + 1
        });
        return alarmFiles.ToList();
    }

    #endregion

    #region Message handlers

    private async Task HandleStartRemoteAlert(RemoteAlert alert)
    {
        var alertInfo = _configuredAlerts.FirstOrDefault(a => a.Id == alert.AlertId);
        if (alertInfo == null)
        {
            AddToLog(LogLevel.Error, $"Cannot start remote alert, unknown alert id:{alert.AlertId}");
            return;
        }

        var alarm = new RemoteAlarmInfo(alert.OpId)
        {
            AlertInstanceId = alert.AlertInstanceId,
            RepeatCount = alertInfo.RepeatCount,
            ChannelAlarmInfo = new AlarmInfo
            {
                Id = alertInfo.Id,
                Name = alertInfo.Name,
                OpId = alert.OpId,
                SpeakerVolume = alertInfo.SpeakerVolume,
                SystemVolume = alertInfo.SystemVolume,
                InitialDelayInMs = alertInfo.InitialDelayInMs,
                RepeatCount = alertInfo.RepeatCount,
                RepeatDelayInMs = alertInfo.RepeatDelayInMs,
                OriginalFilename = alertInfo.OriginalFilename,
                SaveFilename = alertInfo.SaveFilename,
                UploadedFileId = alertInfo.UploadedFileId,
                UploadedFileSize = alertInfo.UploadedFileSize,
                IsAlarmOnChannelOne = alert.ChannelId == 1,
                IsAlarmOnChannelTwo = alert.ChannelId == 2
            },
            RelayOneAction = new RemoteRelayAction { OpId = alert.OpId, Type = alert.IsRelay1Closed.GetRelayActionType() },
            RelayTwoAction = new RemoteRelayAction { OpId = alert.OpId, Type = alert.IsRelay2Closed.GetRelayActionType() }
        };

        AddToLog(LogLevel.Info, $"Start remote alert id:{alert.AlertId}, instance:{alert.AlertInstanceId}, channel:{alert.ChannelId}, OP id:{alert.OpId}");
        await AddAlarm(alarm);
    }

    private async Task HandleStopRemoteAlert(RemoteAlert alert)
    {
        int removed;
        lock (_alarms)
            removed = _alarms.RemoveAll(a => a.AlertInstanceId == alert.AlertInstanceId);

        AddToLog(LogLevel.Info, $"Stop remote alert instance:{alert.AlertInstanceId}, OP id:{alert.OpId}, removed:{removed}");
        await StopIfNoAlarm();
        await UpdateState();
    }

    private async Task HandleChangeRelayState(int? opId, bool? isRelay1Closed, bool? isRelay2Closed)
    {
        AddToLog(LogLevel.Info, $"Change relay state OP id:{opId}, relay 1 closed:{isRelay1Closed}, relay 2 closed:{isRelay2Closed}");
        _state.OpId = opId ?? _state.OpId;
        _state.RelayOneAction = isRelay1Closed.GetRelayActionType();
        _state.RelayTwoAction = isRelay2Closed.GetRelayActionType();
        await UpdateState();
    }

    #endregion

    #region Private Methods

    private async Task PlayAlarms(CancellationToken token)
    {
        var index = 0;
        while (!token.IsCancellationRequested)
        {
            RemoteAlarmInfo alarm;
            lock (_alarms)
            {
                if (_alarms.Count == 0)
                {
                    _isAlarming = false;
                    return;
                }

                if (index >= _alarms.Count)
                    index = 0;
                alarm = _alarms[index];
            }

            try
            {
                if (alarm.StartTime == default)
                {
                    alarm.StartTime = DateTime.Now;
                    if (alarm.ChannelAlarmInfo.InitialDelayInMs > 0)
                        await Task.Delay(alarm.ChannelAlarmInfo.InitialDelayInMs, token);
                }
                else if (alarm.ChannelAlarmInfo.RepeatDelayInMs > 0)
                    await Task.Delay(alarm.ChannelAlarmInfo.RepeatDelayInMs, token);

                if (!IsQueued(alarm))
                    continue;

                var alarmFileName = GetAlarmWaveFile(alarm.ChannelAlarmInfo);
                AddToLog(LogLevel.Info, $"Remote alarm file start playing. filename:{alarmFileName}, instance:{alarm.AlertInstanceId}");
                _playbackFinished = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                alarm.IsPlaying = true;
                await UpdateState();
                await _audioAdapter.Play(alarmFileName, alarm.ChannelAlarmInfo.Id, alarm.ChannelAlarmInfo.SystemVolume);

                // the playback end is awaited at most the wave file duration
                await Task.WhenAny(_playbackFinished.Task, Task.Delay(alarm.GetWaveFileTimeoutDuration(), token));
            }
            catch (TaskCanceledException)
            {
                alarm.IsPlaying = false;
                return;
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, $"Failed to play remote alarm instance:{alarm.AlertInstanceId}, ex:{ex.Message}");
            }

            alarm.IsPlaying = false;
            if (token.IsCancellationRequested)
                return;

            lock (_alarms)
            {
                if (alarm.RepeatCount == 0)
                    _alarms.Remove(alarm);
                else if (_alarms.Contains(alarm))
                {
                    alarm.DecrementRepeatCount();
                    index++;
                }
            }

            AddToLog(LogLevel.Info, $"Remote alarm file finished playing. instance:{alarm.AlertInstanceId}, repeat count:{alarm.RepeatCount}");
            await UpdateState();
        }
    }

    private bool IsQueued(RemoteAlarmInfo alarm)
    {
        lock (_alarms)
            return _alarms.Contains(alarm);
    }

    private async Task StopIfNoAlarm()
    {
        lock (_alarms)
        {
            if (_alarms.Any(a => a.IsPlaying))
                return;
        }

        // the playing alarm was removed or no alarm is left
        await _audioAdapter.Stop();
        _playbackFinished?.TrySetResult(0);

        lock (_alarms)
        {
            if (_alarms.Count > 0)
                return;
        }

        await StopAlarm();
    }

    private async Task StopAlarm()
    {
        _alarmCancellationTokenSource?.Cancel();
        await _audioAdapter.Stop();
        lock (_alarms)
            _isAlarming = false;
    }

    private async Task<bool> UpdateState()
    {
        await _stateLock.WaitAsync();
        try
        {
            List<RemoteAlarmInfo> channelOne, channelTwo;
            lock (_alarms)
            {
                channelOne = _alarms.Where(a => a.ChannelAlarmInfo.IsAlarmOnChannelOne).ToList();
                channelTwo = _alarms.Where(a => a.ChannelAlarmInfo.IsAlarmOnChannelTwo).ToList();
            }

            _state.ChannelOneRelayOneAction = GetChannelRelayAction(channelOne.Select(a => a.RelayOneAction.Type), _state.ChannelOneRelayOneAction);
            _state.ChannelOneRelayTwoAction = GetChannelRelayAction(channelOne.Select(a => a.RelayTwoAction.Type), _state.ChannelOneRelayTwoAction);
            _state.ChannelTwoRelayOneAction = GetChannelRelayAction(channelTwo.Select(a => a.RelayOneAction.Type), _state.ChannelTwoRelayOneAction);
            _state.ChannelTwoRelayTwoAction = GetChannelRelayAction(channelTwo.Select(a => a.RelayTwoAction.Type), _state.ChannelTwoRelayTwoAction);
            _state.Channel1Alerts = _mapper.Map<List<RemoteChannelAlertInfo>>(channelOne);
            _state.Channel2Alerts = _mapper.Map<List<RemoteChannelAlertInfo>>(channelTwo);

            var relayOne = _state.GetRelayOneActionResult();
            if (relayOne.HasValue && await _brivazoAdapter.SetRelayOneEnable(relayOne) == ErrorType.Success)
                _state.IsRelay1Closed = relayOne.Value;

            var relayTwo = _state.GetRelayTwoActionResult();
            if (relayTwo.HasValue && await _brivazoAdapter.SetRelayTwoEnable(relayTwo) == ErrorType.Success)
                _state.IsRelay2Closed = relayTwo.Value;

            await _messageHubService.SendOpraRemoteAlarmStatus(channelOne.Concat(channelTwo).Any(a => a.IsPlaying));
            return await _messageService.SendOpraStateChangedMessage(_state);
        }
        catch (Exception ex)
        {
            AddToLog(LogLevel.Error, $"Failed to update remote alarm state:{ex.StackTrace}");
            return false;
        }
        finally
        {
            _stateLock.Release();
        }
    }

    /// <summary>
    /// a relay closed by a channel is opened again once no alarm of the channel closes it
    /// </summary>
    private static RelayActionType GetChannelRelayAction(IEnumerable<RelayActionType> actions, RelayActionType current)
    {
        var list = actions.ToList();
        if (list.Contains(RelayActionType.Close))
            return RelayActionType.Close;
        if (list.Contains(RelayActionType.Open))
            return RelayActionType.Open;

        return ReleaseRelayAction(current);
    }

    private static RelayActionType ReleaseRelayAction(RelayActionType action)
    {
        return action == RelayActionType.Close ? RelayActionType.Open : RelayActionType.Ignore;
    }

    private static string GetAlarmWaveFile(AlarmInfo info)
    {
        // files listed by the tester are played as they are, downloaded ones carry the remote alarm preamble
        if (info.UploadedFileId <= 0)
            return info.SaveFilename;

        return AudioFileType.RemoteAlarm.GetFilePreamble() + info.SaveFilename + ".wav";
    }

    private void HandlePlaybackFinished(int alarmId)
    {
        _playbackFinished?.TrySetResult(alarmId);
    }

    private void AddToLog(LogLevel level, string message)
    {
        _loggingService.AddToLog(this, level, message);
    }

    #endregion
}
