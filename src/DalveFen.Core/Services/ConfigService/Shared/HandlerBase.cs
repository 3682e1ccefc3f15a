/*
 * Holds the shared Artemis client for request handlers that derive from this class.
 */
using RestSharp;

namespace DalveFen.Core.Services.ConfigService.Shared
{
    public abstract class HandlerBase
    {
        protected readonly ArtemisRestClient _client;

        protected HandlerBase(ArtemisRestClient client)
        {
            _client = client;
        }
    }
}
