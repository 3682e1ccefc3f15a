namespace DalveFen.Core.Services.MessageService.Dtos;

public enum CallType
{
    Undefined,
    Idle,
    Outgoing,
    Incoming,
    OnCall,
    OnHold,
    OnCallElsewhere
}
