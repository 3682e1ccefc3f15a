/*
 * Lists the group names to join. It starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace DalveFen.Core.Services.MessageService.Requests
{
    public class JoinGroupRequest
    {
        public List<string> GroupNames { get; set; } = new List<string>();
    }
}
