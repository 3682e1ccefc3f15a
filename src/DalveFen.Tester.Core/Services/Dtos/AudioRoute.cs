using System.Collections.Generic;

namespace DalveFen.Tester.Core.Services.Dtos
{
    /// <summary>
    /// A class that has audio info of the board for Web
    /// </summary>
    public class AudioRouteBrivazo
    {
        public InputRouteBrivazo? Input { get; set; }
        /// <summary>
        /// Outputs starts as null rather than empty, so it must be set before enumerating.
        /// </summary>
        public IEnumerable<OutputRouteBrivazo> Outputs { get; set; }
    }

    /// <summary>
    /// A class that has audio info of the board for Web
    /// </summary>
    public class AudioRouteOpra
    {
        public InputRouteOpra? Input { get; set; }
        /// <summary>
        /// Same null default as the Brivazo route.
        /// </summary>
        public IEnumerable<OutputRouteOpra> Outputs { get; set; }
    }
}
