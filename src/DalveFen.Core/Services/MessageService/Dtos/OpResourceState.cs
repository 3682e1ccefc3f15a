namespace DalveFen.Core.Services.MessageService.Dtos;

public enum OpResourceState
{
    Undefined,
    Idle,
    Unavailable,
    RingingIn,
    Answering,
    AnsweringElsewhere,
    AnsweringOnHold,
    PickingUp,
    PickingUpElsewhere,
    PickingUpOnHold,
    OnCall,
    OnCallElsewhere,
    OnCallHold,
    OnCallDropped,
    OnCallDroppedElsewhere,
    HangingUp
}
