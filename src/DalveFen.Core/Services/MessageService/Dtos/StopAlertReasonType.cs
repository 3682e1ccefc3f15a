namespace DalveFen.Core.Services.MessageService.Dtos;

public enum StopAlertReasonType
{
    Undefined,
    CallHangup,
    CallAcknowledged
}
