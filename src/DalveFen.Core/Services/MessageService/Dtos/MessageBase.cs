/*
 * Common envelope for all messages. Subclasses fix TypeId in their constructors, and the other
 * fields carry sender, recipients, identifiers and send time.
 */
using DalveFen.Core.Services.MessageService.Dtos;
using System;
using System.Collections.Generic;

namespace DalveFen.Core.Services.MessageService.Dtos
{
    public class MessageBase
    {
        public MessageType TypeId { get; set; }
        public string From { get; set; }
        /// <summary>
        /// Starts empty, not null.
        /// </summary>
        public List<string> To { get; set; } = new List<string>();
        public int Version { get; set; }
        public string Guid { get; set; }
        public string CorrelationId { get; set; }
        public DateTime SendTime { get; set; }
    }
}
