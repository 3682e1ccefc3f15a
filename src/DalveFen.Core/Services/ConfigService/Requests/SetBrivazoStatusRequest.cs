
/*
 * Status fields for one client: a numeric id, then version, IP, operating system, image and SDK
 * version strings, all settable.
 */
namespace DalveFen.Core.Services.ConfigService.Requests;

public class SetBrivazoStatusRequest
{
    public int ClientId { get; set; }
    public string ClientVersion { get; set; }
    public string ClientIp { get; set; }
    public string ClientOs { get; set; }
    public string OsImageVersion { get; set; }
    public string VocalSdkVersion { get; set; }
}
