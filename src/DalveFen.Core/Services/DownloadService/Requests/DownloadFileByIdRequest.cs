/*
 * Carries the server file id and the full local path a download writes to.
 */
namespace DalveFen.Core.Services.DownloadService.Requests;

public class DownloadFileByIdRequest {
    public int FileId { get; set; }
    public string Path { get; set; }
}
