namespace DalveFen.WebInterface.Controllers.Dtos;

public class DebugDto
{
    public bool IsAgcSampleRecordingEnabled { get; set; }
    public bool IsAtaSampleRecordingEnabled { get; set; }
    public bool IsLecSampleRecordingEnabled { get; set; }
}
