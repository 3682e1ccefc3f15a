/*
 * Describes the server's reply to a call recording upload: stored file id, type, save location,
 * names, encryption scheme and size.
 */
namespace DalveFen.Core.Services.RecordingService.Responses;

public class UploadCallRecordingFileResponse
{
    public int Id { get; set; }
    public int TypeId { get; set; }
    public string? SaveDirectory { get; set; }
    public string? SaveFilename { get; set; }
    public string? OriginalFilename { get; set; }
    public string? FormFieldName { get; set; }
    public int EncryptionScheme { get; set; }
    public long Size { get; set; }
}
