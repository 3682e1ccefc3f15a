
/*
 * Request data giving client type, file name and hash, plus a download directory that is /tmp
 * unless assigned.
 */
namespace DalveFen.Core.Services.ConfigService.Requests;

public class GetUpdateFileRequest
{
    public string PackageDownloadDirectory { get; set; } = "/tmp";
    public string ClientType { get; set; }
    public string FileName { get; set; }
    public string Hash { get; set; }
}
