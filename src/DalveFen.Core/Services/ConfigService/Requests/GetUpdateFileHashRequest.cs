/*
 * Request data naming a client type and a file name, both settable strings.
 */
namespace DalveFen.Core.Services.ConfigService.Requests;

public class GetUpdateFileHashRequest
{
    public string ClientType { get; set; }
    public string FileName { get; set; }
}
