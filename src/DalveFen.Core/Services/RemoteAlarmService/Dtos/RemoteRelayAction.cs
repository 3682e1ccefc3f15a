/*
 * Pairs an op id with a relay action that defaults to Ignore.
 */
namespace DalveFen.Core.Services.RemoteAlarmService.Dtos;

public class RemoteRelayAction
{
    public int OpId { get; set; }
    public RelayActionType Type { get; set; } = RelayActionType.Ignore;
}
