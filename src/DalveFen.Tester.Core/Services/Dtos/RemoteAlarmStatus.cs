/*
 * One non-nullable flag, so a new instance reports IsPlaying as false.
 */
namespace DalveFen.Tester.Core.Services.Dtos;

public class RemoteAlarmStatus
{
    public bool IsPlaying { get; set; }
}
