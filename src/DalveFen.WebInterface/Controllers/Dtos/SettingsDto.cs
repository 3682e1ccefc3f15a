using DalveFen.Tester.Core.Services.Dtos;

namespace DalveFen.WebInterface.Controllers.Dtos;

public class SettingsDto
{
    public string ArtemisServerUrl { get; set; }
    public string ArtemisServerApiKey { get; set; }
    public string AdminIpAddress { get; set; }
    public string DebugLogLevel { get; set; }
    public AppModes AppMode { get; set; }
    public bool RegenerateJwtSecret { get; set; }
}
