/*
 * Describes the running app and board for the web client; MachineName defaults to the host's name
 * and AppMode to AppModes.Production unless a caller sets them.
 */
using System;

namespace DalveFen.Tester.Core.Services.Dtos
{
    public class AppVersion
    {
        public string App { get; set; }
        public string Sdk { get; set; }
        public bool IsAdmin { get; set; }
        public string Image { get; set; }
        public string BoardId { get; set; }
        public string BoardName { get; set; }
        public bool IsOpra { get; set; }
        public string MachineName { get; set; } = Environment.MachineName;
        public AppModes AppMode { get; set; } = AppModes.Production;
    }
}
