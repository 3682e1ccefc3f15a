/*
 * Collects a remote alert's relay states and relay actions, both overall and per channel, along
 * with each channel's alerts, and merges the three actions for each relay into one decision.
 */
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.RemoteAlarmService.Dtos;

public class RemoteAlertState
{
    public int OpId { get; set; }
    public int OpraId { get; set; }
    public bool IsRelay1Closed { get; set; }
    public bool IsRelay2Closed { get; set; }

    public RelayActionType RelayOneAction { get; set; }
    public RelayActionType RelayTwoAction { get; set; }
    
    public RelayActionType ChannelOneRelayOneAction { get; set; }
    public RelayActionType ChannelOneRelayTwoAction { get; set; }

    public RelayActionType ChannelTwoRelayOneAction { get; set; }
    public RelayActionType ChannelTwoRelayTwoAction { get; set; }

    public List<RemoteChannelAlertInfo> Channel1Alerts { get; set; } = new List<RemoteChannelAlertInfo>();
    public List<RemoteChannelAlertInfo> Channel2Alerts { get; set; } = new List<RemoteChannelAlertInfo>();
    
    /// <summary>
    /// Returns null when all three actions are Ignore, true when any of them is Close, and false
    /// otherwise; e.g. Ignore, Close, Ignore gives true.
    /// </summary>
    public bool? GetRelayOneActionResult()
    {
        if (RelayOneAction == RelayActionType.Ignore && ChannelOneRelayOneAction == RelayActionType.Ignore &&
            ChannelTwoRelayOneAction == RelayActionType.Ignore)
            return null;
        
        return RelayOneAction == RelayActionType.Close || ChannelOneRelayOneAction == RelayActionType.Close ||
               ChannelTwoRelayOneAction == RelayActionType.Close;
    }

    /// <summary>
    /// Same merge as relay one, applied to the three relay two actions.
    /// </summary>
    public bool? GetRelayTwoActionResult()
    {
        if (RelayTwoAction == RelayActionType.Ignore && ChannelOneRelayTwoAction == RelayActionType.Ignore &&
            ChannelTwoRelayTwoAction == RelayActionType.Ignore)
            return null;
        
        return RelayTwoAction == RelayActionType.Close || ChannelOneRelayTwoAction == RelayActionType.Close ||
               ChannelTwoRelayTwoAction == RelayActionType.Close;
    }
}
