/*
 * Contract for the alarm player. Queue changes and mode switches return success as Task<bool>, and
 * three events report when alarm sound starts, stops and is cancelled.
 */
using DalveFen.Infrastructure.Audio.Dtos;
using DalveFen.Tester.Core.Services.Dtos;

namespace DalveFen.Core.Services.AlarmService;

public interface IAlarmService
{
    Task<bool> PlayStartupSound();
    Task<bool> Reset();

    Task<bool> AddAlarm(AlarmInfo info);
    Task<bool> RemoveAlarm(AlarmInfo info);
    Task<bool> SetSelectedMode(bool set);
    bool IsAlarming();
    List<AlarmFile> GetAlarmFiles();
    event OnAlarmStartedHandler OnAlarmStarted;
    event OnAlarmStoppedHandler OnAlarmStopped;
    event OnAlarmCancelledHandler OnAlarmCancelled;
}
