namespace DalveFen.Core.Services.RecordingService.Requests;

public class UploadCallRecordingFileRequest
{
    public string Path { get; set; }
}
