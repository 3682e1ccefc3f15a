/*
 * Lists the group names to leave. It starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace DalveFen.Core.Services.MessageService.Requests
{
    public class LeaveGroupRequest
    {
        public List<string> GroupNames { get; set; } = new List<string>();
    }
}
