/*
 * Batches the state transitions of an op's resources into one message.
 */
using DalveFen.Core.Services.MessageService.Dtos;
using System.Collections.Generic;

namespace DalveFen.Core.Services.MessageService.Messages
{
    public class OpResourcesTransitioned : MessageBase
    {
        public OpResourcesTransitioned()
        {
            TypeId = MessageType.OpResourcesTransitioned;
        }

        /// <summary>
        /// Not initialised, so it stays null unless the sender or the deserializer sets it.
        /// </summary>
        public List<Transition> Transitions { get; set; }
    }
}
