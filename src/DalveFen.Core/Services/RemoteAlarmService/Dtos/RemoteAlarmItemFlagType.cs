namespace DalveFen.Core.Services.RemoteAlarmService.Dtos;

public enum RemoteAlarmItemFlagType
{
    Invalid
}
