namespace DalveFen.Core.Services.MessageService.Dtos;

public enum MessageType
{
    OpResourcesTransitioned,
    VolumeChanged,
    StartAlert,
    StopAlert,
    UpdateConfig,
    Restart,
    UpdateApp,
    UpdateOs,
    UploadLogs,
    StartEmailAlert,
    StopEmailAlert,
    StartRemoteAlert,
    StopRemoteAlert,
    ChangeRelayState,
    LinkedOpDisconnected,
    ConfigUpdated,
    CswStateChanged,
    PttStateChanged,
    OpraStateChanged,
    Restarted,
    Restarting
}
