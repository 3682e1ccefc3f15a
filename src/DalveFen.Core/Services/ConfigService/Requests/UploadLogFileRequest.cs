
/*
 * Request data holding a single Path string and nothing else.
 */
namespace DalveFen.Core.Services.ConfigService.Requests
{
    public class UploadLogFileRequest
    {
        public string Path { get; set; }
    }
}
