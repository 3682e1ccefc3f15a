/*
 * Reduces the many OpResourceState values to the few CallType categories through one extension
 * method. Undefined, idle, unavailable, hanging-up and dropped states count as Idle. PickingUp is
 * Outgoing, and ringing or answering states, including AnsweringElsewhere, are Incoming. Held
 * states and PickingUpElsewhere are OnHold, while OnCallElsewhere keeps its own category. Any
 * value not listed falls through to CallType.Undefined.
 */
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Core.Services.BrivazoService.Dtos;

namespace DalveFen.Core.Services.BrivazoService.Extensions;

public static class CallState
{
    public static CallType GetCallType(this OpResourceState state) {
        return state switch {
            OpResourceState.Undefined or OpResourceState.Idle or OpResourceState.Unavailable or OpResourceState.HangingUp
                or OpResourceState.OnCallDropped
                or OpResourceState.OnCallDroppedElsewhere
                => CallType.Idle,
            OpResourceState.PickingUp => CallType.Outgoing,
            OpResourceState.RingingIn or OpResourceState.Answering or OpResourceState.AnsweringElsewhere or OpResourceState.AnsweringOnHold
                => CallType.Incoming,
            OpResourceState.OnCall => CallType.OnCall,
            OpResourceState.PickingUpElsewhere or OpResourceState.PickingUpOnHold or OpResourceState.OnCallHold
                => CallType.OnHold,
            OpResourceState.OnCallElsewhere => CallType.OnCallElsewhere,
            _ => CallType.Undefined
        };
    }
}
