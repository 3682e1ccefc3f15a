/*
 * Fetches the brivazo configuration as JSON from the fixed "brivazo" path through the REST client
 * held by HandlerBase. Any exception thrown by the request or by JSON parsing is caught and turned
 * into a null result, so every caller must check for null before using the response.
 */
using DalveFen.Core.Services.ConfigService.Responses;
using DalveFen.Core.Services.ConfigService.Shared;
using DalveFen.Core.Services.ConfigService.Requests;
using RestSharp;
using System;
using System.Threading.Tasks;

namespace DalveFen.Core.Services.ConfigService.Handlers
{
    public class GetBrivazoConfigHandler : HandlerBase, IBaseHandler<GetBrivazoConfigResponse, GetBrivazoConfigRequest>
    {
        public GetBrivazoConfigHandler( ArtemisRestClient client) : base(client)
        {
        }

        /// <summary>
        /// The request argument is not read; the path is always the same.
        /// </summary>
        public  async  Task<GetBrivazoConfigResponse?> Handle(GetBrivazoConfigRequest request)
        {
            try
            {
                return await _client.GetJsonAsync<GetBrivazoConfigResponse>("brivazo");
            }
            catch (Exception e)
            {
                // no caso de acontecer uma exceção aqui. Significa que a leitura do arquivo de configuração está corrompida.
                return null;
            }
        }
    }
}
