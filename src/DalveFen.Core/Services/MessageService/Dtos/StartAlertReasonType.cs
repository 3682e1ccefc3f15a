namespace DalveFen.Core.Services.MessageService.Dtos;

public enum StartAlertReasonType
{
    Undefined,
    DtmfSequenceDetected
}
