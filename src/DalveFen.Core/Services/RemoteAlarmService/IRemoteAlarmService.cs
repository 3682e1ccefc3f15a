using DalveFen.Core.Services.RemoteAlarmService.Dtos;
using DalveFen.Infrastructure.Audio.Dtos;
using DalveFen.Tester.Core.Services.Dtos;

namespace DalveFen.Core.Services.RemoteAlarmService;

public interface IRemoteAlarmService
{
    void Initialize(List<AlarmInfo> configuredAlerts, int opraId);
    Task<bool> PlayStartupSound();
    Task<bool> Reset();
    Task OpDisconnected(int opId);
    Task<bool> AddAlarm(RemoteAlarmInfo alarm);
    List<AlarmFile> GetAlarmFiles();
}
