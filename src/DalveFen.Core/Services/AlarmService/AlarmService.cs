/*
 * Plays queued alarms one after another through the audio adapter. In selected mode it swaps them
 * for a beep that repeats every ten seconds while alarms are queued. AddAlarm starts playback only
 * for the first queued alarm, and later ones just join the list. Each play runs in Alarm on a
 * background task. The adapter's OnPlaybackFinished then drives NextAlarm, which waits the repeat
 * delay, counts down or drops the alarm, and plays the next one in round-robin order. The list,
 * both cancellation sources and both flags are shared by these tasks and the public calls.
 */
using NLog;
using DalveFen.Core.Extensions;
using DalveFen.Core.Services.DownloadService.Dtos;
using DalveFen.Infrastructure.Audio;
using DalveFen.Infrastructure.Audio.Dtos;
using DalveFen.Logger.Core.Services;
using DalveFen.Tester.Core.Services.Dtos;

namespace DalveFen.Core.Services.AlarmService;

/// <summary>
/// Handlers return Task so the service can await them. Awaiting a multicast delegate's Invoke waits
/// only for the last handler's task.
/// </summary>
public delegate Task OnAlarmStartedHandler(int volume);

public delegate Task OnAlarmStoppedHandler();

public delegate Task OnAlarmCancelledHandler();

public class AlarmService : IAlarmService
{
    #region Private Members

    private readonly int _notificationDelayInMs = 10000;
    private readonly string _notificationAlarmFileName = "beep.wav";

    private readonly IAudioAdapter _audioAdapter;
    private readonly ILoggingService _loggingService;

    /// <summary>
    /// Queued alarms in play order. An alarm leaves the list when its repeat count runs out or it
    /// is removed.
    /// </summary>
    private readonly List<AlarmInfo> _alarms;
    /// <summary>
    /// The selected-mode beep is never added to _alarms. NextAlarm replays it after RepeatDelayInMs
    /// without reading its RepeatCount.
    /// </summary>
    private readonly AlarmInfo _notificationAlarm;

    /// <summary>
    /// Cancelled to stop the alarm chain. A fresh source is made before each new chain starts.
    /// </summary>
    private CancellationTokenSource _alarmCancellationTokenSource;
    /// <summary>
    /// Null when no beep loop runs. StartNotification creates it only when null, so a repeat call
    /// starts no second loop.
    /// </summary>
    private CancellationTokenSource _notifyCancellationTokenSource;
    private bool _isSelectedMode;
    private bool _isAlarming;

    #endregion

    #region Events

    public event OnAlarmStartedHandler OnAlarmStarted;
    public event OnAlarmStoppedHandler OnAlarmStopped;
    public event OnAlarmCancelledHandler OnAlarmCancelled;

    #endregion

    #region Constructors

    public AlarmService(IAudioAdapter audioAdapter, ILoggingService loggingService)
    {
        _audioAdapter = audioAdapter;
        _audioAdapter.OnPlaybackFinished += HandlePlaybackFinished;
        _loggingService = loggingService;
        _alarms = new List<AlarmInfo>();

        _notificationAlarm = new AlarmInfo
        {
            Id = -1,
            SpeakerVolume = 50,
            SystemVolume = 15,
            InitialDelayInMs = 0,
            RepeatCount = -1,
            RepeatDelayInMs = _notificationDelayInMs,
            OriginalFilename = _notificationAlarmFileName,
        };

        _isSelectedMode = false;
    }

    #endregion

    #region IAlarmService

    public bool IsAlarming()
    {
        return _isAlarming;
    }

    /// <summary>
    /// Ids are 1-based positions in the adapter's list. Files "/a/x.wav" and "/a/y.wav" become
    /// x.wav with Id 1 and y.wav with Id 2.
    /// </summary>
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

    public async Task<bool> PlayStartupSound()
    {
        await _audioAdapter.Play(_notificationAlarm.OriginalFilename, _notificationAlarm.Id, _notificationAlarm.SystemVolume);
        return true;
    }

    public async Task<bool> Reset()
    {
        await StopAlarm();
        await StopNotification();
        _alarms.Clear();
        return true;
    }

    /// <summary>
    /// Passing true stops the alarm chain and starts the beep if alarms are queued. Passing false
    /// stops the beep and restarts the queue from its first alarm. The flag is set first, so a
    /// finish callback already follows the new mode.
    /// </summary>
    public async Task<bool> SetSelectedMode(bool set)
    {
        AddToLog(LogLevel.Info, $"Alarm mode selected {set}");
        _isSelectedMode = set;
        if (set)
        {
            var stopAlarmSuccess = await StopAlarm();
            if (stopAlarmSuccess)
                stopAlarmSuccess = await StartNotification();
            return stopAlarmSuccess;
        }

        var stopNotificationSuccess = await StopNotification();
        if (stopNotificationSuccess)
            stopNotificationSuccess = await RestartAlarm();

        return stopNotificationSuccess;
    }

    public async Task<bool> AddAlarm(AlarmInfo info)
    {
        if (info == null || info.Id == 0)
            return false;

        return await StartAlarm(info);
    }

    /// <summary>
    /// info must be non-null, since its Id is read. Returns true even if no alarm had that Id.
    /// Emptying the queue cancels both chains and clears the notification source so a later beep
    /// loop can start.
    /// </summary>
    public async Task<bool> RemoveAlarm(AlarmInfo info)
    {
        var alarm = _alarms.FirstOrDefault(a => a.Id == info.Id);
        if (alarm != null)
        {
            if (!_alarms.Remove(alarm))
                AddToLog(LogLevel.Error, $"Alarm cannot be removed id:{alarm.Id}");

            if (_alarms.Count == 0)
            {
                await StopAlarm();
                _alarmCancellationTokenSource?.Cancel();
                _notifyCancellationTokenSource?.Cancel();
                _notifyCancellationTokenSource = null;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the internal list itself, so changes made by the caller change the queue.
    /// </summary>
    public List<AlarmInfo> GetAlarms()
    {
        return _alarms;
    }

    #endregion

    /// <summary>
    /// Nulling the source lets StartNotification create a new one. It also makes
    /// HandlePlaybackFinished skip NextAlarm in selected mode.
    /// </summary>
    private async Task<bool> StopNotification()
    {
        _notifyCancellationTokenSource?.Cancel();
        await _audioAdapter.Stop();
        _notifyCancellationTokenSource = null;
        _isAlarming = false;
        return true;
    }

    /// <summary>
    /// Returns false with an empty queue. The beep loop runs on an unawaited background task.
    /// </summary>
    private Task<bool> StartNotification()
    {
        var result = false;
        if (_alarms.Count == 0)
            return Task.FromResult(result);

        if (_notificationAlarm != null && _notifyCancellationTokenSource == null)
        {
            _notifyCancellationTokenSource = new CancellationTokenSource();
            Task.Run(() => Alarm(_notificationAlarm, _notifyCancellationTokenSource.Token));
        }

        result = true;
        return Task.FromResult(result);
    }

    private Task<bool> RestartAlarm()
    {
        if (_alarms.Count != 0)
        {
            var alarm = _alarms.FirstOrDefault();
            if (alarm != null)
            {
                _alarmCancellationTokenSource = new CancellationTokenSource();

                Task.Run(() => Alarm(alarm, _alarmCancellationTokenSource.Token));
            }
        }

        return Task.FromResult(true);
    }

    private async Task<bool> StopAlarm()
    {
        AddToLog(LogLevel.Info, "Stop alarm.");
        _alarmCancellationTokenSource?.Cancel();
        await _audioAdapter.Stop();
        _isAlarming = false;
        return true;
    }

    /// <summary>
    /// Only the first alarm into an empty queue starts playback; NextAlarm reaches later ones. A
    /// duplicate Id is ignored but still reports true.
    /// </summary>
    private Task<bool> StartAlarm(AlarmInfo info)
    {
        var result = false;
        if (info == null)
            return Task.FromResult(result);

        if (_alarms.Count == 0)
        {
            _alarms.Add(info);
            if (_isSelectedMode)
                StartNotification();
            else
            {
                _alarmCancellationTokenSource = new CancellationTokenSource();

                Task.Run(() => Alarm(info, _alarmCancellationTokenSource.Token));
            }

            result = true;
            return Task.FromResult(result);
        }

        var alarm = _alarms.FirstOrDefault(a => a.Id == info.Id);
        if (alarm == null)
            _alarms.Add(info);

        result = true;
        return Task.FromResult(result);
    }

    /// <summary>
    /// With SaveFilename set, the file is "alarm-" + SaveFilename + ".wav", so "17" gives
    /// "alarm-17.wav". Otherwise OriginalFilename gets a .wav extension, so "siren.mp3" gives
    /// "siren.wav".
    /// </summary>
    private async Task Alarm(AlarmInfo info, CancellationToken token)
    {
        _isAlarming = true;
        var alarmFileName = string.IsNullOrEmpty(info.SaveFilename) ? GetAlarmWaveFile(info.OriginalFilename) : AudioFileType.Alarm.GetFilePreamble() + info.SaveFilename + ".wav";
        AddToLog(LogLevel.Info, "Alarm file started to play. filename:" + alarmFileName + " original filename:" + info.OriginalFilename);

        // SuppressThrowing makes a cancelled delay end quietly, and the check below then returns
        // before anything plays.
        if (info.InitialDelayInMs > 0)
            await Task.Delay(info.InitialDelayInMs, token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);

        AddToLog(LogLevel.Info, "Alarm file initial delay ended. filename:" + alarmFileName);
        
        if (token.IsCancellationRequested)
        {
            _isAlarming = false;
            AddToLog(LogLevel.Info, "Alarm file playing cancelled. filename:" + alarmFileName);
            return;
        }

        if (!_isSelectedMode)
        {
            if (OnAlarmStarted != null)
                await OnAlarmStarted.Invoke(info.SpeakerVolume);
        }

        if (token.IsCancellationRequested)
        {
            await _audioAdapter.Stop();
            AddToLog(LogLevel.Info, "Alarm file cancelled. filename:" + alarmFileName);
            return;
        }

        AddToLog(LogLevel.Info, "Alarm file start playing. filename:" + alarmFileName);
        await _audioAdapter.Play(alarmFileName, info.Id, info.SystemVolume);

        // Only a cancellation that lands during Play raises OnAlarmCancelled; the earlier exits do
        // not.
        if (token.IsCancellationRequested)
        {
            await _audioAdapter.Stop();
            AddToLog(LogLevel.Info, "Alarm file playing cancelled. filename:" + alarmFileName);
            if (OnAlarmCancelled != null)
                await OnAlarmCancelled.Invoke();
            return;
        }

        AddToLog(LogLevel.Info, "Alarm file playing. filename:" + alarmFileName);
    }

    /// <summary>
    /// A cancellation during either Task.Delay here throws out of the task, so the chain ends
    /// without playing again.
    /// </summary>
    private async Task NextAlarm(int alarmId, CancellationToken token)
    {
        if (_isSelectedMode)
        {
            if (_notificationAlarm != null)
            {
                if (_notificationAlarm.RepeatDelayInMs > 0)
                    await Task.Delay(_notificationAlarm.RepeatDelayInMs, token);

                await Alarm(_notificationAlarm, token);
            }

            return;
        }

        var alarm = _alarms.FirstOrDefault(a => a.Id == alarmId);
        if (alarm == null)
        {
            // the alarm that played was removed: the remaining ones go on
            if (_alarms.Count > 0)
                await Alarm(_alarms.First(), token);
            return;
        }

        if (alarm.RepeatDelayInMs > 0)
            await Task.Delay(alarm.RepeatDelayInMs, token);

        AddToLog(LogLevel.Info, "Alarm file repeat delay ended. filename:" + alarm.OriginalFilename);
        
        // RepeatCount 2 gives three plays in total: 2 to 1, 1 to 0, then removal. A negative count
        // never changes and repeats until RemoveAlarm.
        if (alarm.RepeatCount > 0)
            alarm.RepeatCount--;
        else
        {
            if (alarm.RepeatCount == 0)
                _alarms.Remove(alarm);
        }

        if (_alarms.Count > 0)
        {
            // A removed alarm gives -1, so play resumes at index 0. Otherwise the index wraps:
            // with [A, B, C], A leads to B and C leads back to A, and a lone alarm replays itself.
            var nextIndex = _alarms.LastIndexOf(alarm);
            nextIndex++;
            if (nextIndex >= _alarms.Count)
                nextIndex = 0;

            var nextAlarm = _alarms.ElementAt(nextIndex);
            await Alarm(nextAlarm, token);
        }
    }
    
    private static string GetAlarmWaveFile(string originalFilename)
    {
        return Path.ChangeExtension(originalFilename, "wav");
    }

    /// <summary>
    /// Called by the adapter when a play ends. The token source is chosen by the current mode, and
    /// a null notification source means nothing follows. OnAlarmStopped's task is not awaited.
    /// </summary>
    private void HandlePlaybackFinished(int alarmId)
    {
        OnAlarmStopped?.Invoke();
        _isAlarming = false;
        AddToLog(LogLevel.Info, $"Alarm finished playing. id:{alarmId}");
        var tokenSource = _isSelectedMode ? _notifyCancellationTokenSource : _alarmCancellationTokenSource;
        if (tokenSource != null)
            Task.Run(() => NextAlarm(alarmId, tokenSource.Token));
    }

    private void AddToLog(LogLevel level, string message)
    {
        _loggingService.AddToLog(this, level, message);
    }
}
