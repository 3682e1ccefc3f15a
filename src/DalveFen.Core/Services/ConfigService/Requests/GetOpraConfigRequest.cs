/*
 * Carries no fields; the request declares only a parameterless constructor.
 */
namespace DalveFen.Core.Services.ConfigService.Requests
{
    public class GetOpraConfigRequest
    {
        public GetOpraConfigRequest() { }
    }
}
