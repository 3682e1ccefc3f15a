using System;
using System.Security.Cryptography;

using System.Text;
using DalveFen.Core.Services.ConfigService.Requests;
using DalveFen.Core.Services.ConfigService.Shared;
using RestSharp;
using System.Threading.Tasks;

namespace DalveFen.Core.Services.ConfigService.Handlers
{
    public class GetUpdateFileHashHandler : HandlerBase, IBaseHandler<string, GetUpdateFileHashRequest>
    {
        public GetUpdateFileHashHandler(ArtemisRestClient client) : base(client)
        {
        }

        public Task<string> Handle(GetUpdateFileHashRequest fileHashRequest)
        {
            try
            {
                // caso o nome do arquivo ou tipo do cliente não sejam válidos retorna vazio.
                if (string.IsNullOrEmpty(fileHashRequest?.ClientType) || string.IsNullOrEmpty(fileHashRequest.FileName))
                    return Task.FromResult(string.Empty);

                var request =
                    new RestRequest(
                        $"updates/{fileHashRequest.ClientType}/{fileHashRequest.FileName}.sha256");

                // leitura do arquivo sendo tratado como bytes
                var hashDataBytes = _client.DownloadData(request);

                // caso o arquivo baixado esteja em 0 bytes retorna null indicando que o mesmo está inválido
                if(hashDataBytes.Length == 0)
                {
                    return Task.FromResult<string>(null);
                }

                return Task.FromResult(Encoding.UTF8.GetString(hashDataBytes).Trim());
            }
            catch (Exception)
            {
                return Task.FromResult<string>(null);
            }
        }
    }

}
