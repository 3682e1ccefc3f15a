/*
 * Holds no data; the request is only a parameterless object.
 */
namespace DalveFen.Core.Services.ConfigService.Requests
{
    public class GetBrivazoConfigRequest
    {
        public GetBrivazoConfigRequest() { }
    }
}
