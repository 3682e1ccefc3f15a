/*
 * Fetches the opra configuration as JSON from the fixed "opra" path through the shared REST
 * client. Any exception raised while requesting or parsing is caught and gives a null response, so
 * callers have to treat null as "no usable configuration".
 */
using System;
using System.Threading.Tasks;
using DalveFen.Core.Services.ConfigService.Requests;
using DalveFen.Core.Services.ConfigService.Responses;
using DalveFen.Core.Services.ConfigService.Shared;
using RestSharp;

namespace DalveFen.Core.Services.ConfigService.Handlers
{
    public class GetOpraConfigHandler : HandlerBase, IBaseHandler<GetOpraConfigResponse, GetOpraConfigRequest>
    {
        public GetOpraConfigHandler(ArtemisRestClient client) : base(client)
        {
        }

        /// <summary>
        /// The request argument is not read; the path is always the same.
        /// </summary>
        public async Task<GetOpraConfigResponse?> Handle(GetOpraConfigRequest request)
        {
            try
            {
                return await _client.GetJsonAsync<GetOpraConfigResponse>("opra");
            }
            catch (Exception e)
            {
                // no caso de acontecer uma exceção aqui. Significa que a leitura do arquivo de configuração está corrompida.
                return null;
            }
        }
    }
}
