/*
 * Contract for the messaging link: initialise with a client id, connect, join or leave named
 * groups, and send typed state-change messages, each returning success. Incoming messages surface
 * as the events below. Their handlers return Task, so the raiser can await them.
 */
using DalveFen.Core.Services.Artemis.Dtos;
using DalveFen.Core.Services.BrivazoService.Dtos;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Core.Services.RemoteAlarmService.Dtos;

namespace DalveFen.Core.Services.MessageService;

/// <summary>
/// Events for received op data carry the parsed lists. Command events such as update, restart and
/// upload logs carry no payload.
/// </summary>
public delegate Task OnOpTransitionsReceivedHandler(List<Transition> transitions);
public delegate Task OnOpMasterVolumeChangedReceivedHandler(List<VolumeInfo> volumes);
public delegate Task OnUpdateConfigHandler();
public delegate Task OnUpdateAppHandler();
public delegate Task OnUpdateOsHandler();
public delegate Task OnRestartAppHandler();
public delegate Task OnRestartDeviceHandler();
public delegate Task OnUploadLogsHandler();
public delegate Task OnStartEmailAlertReceivedHandler();
public delegate Task OnStopEmailAlertReceivedHandler();
public delegate Task OnLinkedOpDisconnectedReceivedHandler(int opId, int brivazoId);
public delegate Task OnStartAlertHandler(int opResourceId, int alertId, StartAlertReasonType reason);
public delegate Task OnStopAlertHandler(int opResourceId, int alertId, StopAlertReasonType reason);
public delegate Task OnStartRemoteAlertReceivedHandler(RemoteAlert alert);
public delegate Task OnStopRemoteAlertReceivedHandler(RemoteAlert alert);
/// <summary>
/// A null relay flag means leave that relay as it is: GetRelayActionType maps null to Ignore, true
/// to Close and false to Open. opId may also be null.
/// </summary>
public delegate Task OnChangeRelayStateReceivedHandler(int? opId, bool? isRelay1Closed, bool? isRelay2Closed);
public delegate Task OnConnectedHandler();

public interface IMessageService
{
    Task<bool> Initialize(int clientId);
    Task<bool> Connect();
    Task<bool> Disconnect();
    Task<bool> JoinGroups(List<string> groupNames);
    Task<bool> LeaveGroups(List<string> groupNames);
    /// <summary>
    /// SendMessage takes raw text, while the other Send methods take typed change objects.
    /// </summary>
    Task<bool> SendMessage(string message);
    Task<bool> SendMasterSelectedVolumeChangedMessage(MasterVolumeChange change);
    Task<bool> SendMasterUnselectedVolumeChangedMessage(MasterVolumeChange change);
    Task<bool> SendPttStateChangedMessage(PttStateChange change);
    Task<bool> SendCswStateChangedMessage(CradleSwitchStateChange change);
    Task<bool> SendOpraStateChangedMessage(RemoteAlertState change);
    Task<bool> SendConfigUpdatedMessage(ConfigUpdate update);
    Task<bool> SendRestartingMessage(int clientId);
    Task<bool> SendRestartedMessage(int clientId);
    event OnConnectedHandler OnConnected;
    event OnOpTransitionsReceivedHandler OnOpTransitionsReceived;
    event OnOpMasterVolumeChangedReceivedHandler OnOpVolumeChangedReceived;
    event OnUpdateConfigHandler OnUpdateConfigReceived;
    event OnRestartAppHandler OnRestartAppReceived;
    event OnRestartDeviceHandler OnRestartDeviceReceived;
    event OnUpdateAppHandler OnUpdateAppReceived;
    event OnUpdateOsHandler OnUpdateOsReceived;
    event OnUploadLogsHandler OnUploadLogsReceived;
    event OnStartEmailAlertReceivedHandler OnStartEmailAlertReceived;
    event OnStopEmailAlertReceivedHandler OnStopEmailAlertReceived;
    event OnLinkedOpDisconnectedReceivedHandler OnLinkedOpDisconnectedReceived;
    /// <summary>
    /// OnStartAlert and OnStopAlert pass ids and a reason enum. The remote alert events pass a
    /// whole RemoteAlert.
    /// </summary>
    event OnStartAlertHandler OnStartAlert;
    event OnStopAlertHandler OnStopAlert;
    event OnStartRemoteAlertReceivedHandler OnStartRemoteAlertReceived;
    event OnStopRemoteAlertReceivedHandler OnStopRemoteAlertReceived;
    event OnChangeRelayStateReceivedHandler OnChangeRelayStateReceived;
}
