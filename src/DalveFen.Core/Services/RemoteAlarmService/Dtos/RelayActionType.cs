namespace DalveFen.Core.Services.RemoteAlarmService.Dtos;

public enum RelayActionType
{
    Ignore,
    Open,
    Close
}
