/*
 * Reads the published version text for a client type from updates/{clientType}/version.txt and
 * returns it trimmed. It has three outcomes: an empty string when the client type is null or empty
 * or the body is empty, null when the download throws, and the trimmed text otherwise.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using DalveFen.Core.Services.ConfigService.Requests;
using DalveFen.Core.Services.ConfigService.Shared;
using RestSharp;
using System.Threading.Tasks;
using DalveFen.Core.Services.ConfigService.Responses;

namespace DalveFen.Core.Services.ConfigService.Handlers
{
    public class GetUpdateVersionHandler : HandlerBase, IBaseHandler<string, string>
    {
        public GetUpdateVersionHandler(ArtemisRestClient client) : base(client)
        {
        }

        /// <summary>
        /// The download is a blocking call, so the task returned is already complete.
        /// </summary>
        public Task<string> Handle(string clientType)
        {
            try
            {
                // Returns before building a request, so no call is made for null or empty input.
                if(string.IsNullOrEmpty(clientType))
                    return Task.FromResult(string.Empty);

                var request = new RestRequest($"updates/{clientType}/version.txt");

                // leitura do arquivo sendo tratado como bytes e depois transformado em string , e mais tratado para retirar os caracteres especiais.
                var versionDataBytes = _client.DownloadData(request);
                
                // An empty body gives an empty string, not null, unlike the exception path below.
                if(versionDataBytes.Length == 0)
                    return Task.FromResult(string.Empty);

                // Decoded as UTF-8 and trimmed, so a body of "1.2.3\n" returns "1.2.3".
                return Task.FromResult(Encoding.UTF8.GetString(versionDataBytes).Trim());
            }
            catch (Exception)
            {
                return Task.FromResult<string>(null);
            }
        }
    }

}
