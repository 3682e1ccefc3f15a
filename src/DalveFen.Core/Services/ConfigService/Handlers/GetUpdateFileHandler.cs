using System;
using System.IO;
using System.Security.Cryptography;

using System.Text;
using DalveFen.Core.Services.ConfigService.Requests;
using DalveFen.Core.Services.ConfigService.Shared;
using RestSharp;
using System.Threading.Tasks;
using Method = RestSharp.Method;

namespace DalveFen.Core.Services.ConfigService.Handlers
{
    public class GetUpdateFileHandler : HandlerBase, IBaseHandler<string, GetUpdateFileRequest>
    {
        public GetUpdateFileHandler(ArtemisRestClient client) : base(client)
        {
        }

        public Task<string> Handle(GetUpdateFileRequest fileRequest)
        {
            try
            {
                // caso o nome do arquivo ou tipo do cliente não sejam válidos ou o hash selecionado foi invalido , retorna vazio.
                if (string.IsNullOrEmpty(fileRequest?.ClientType) || string.IsNullOrEmpty(fileRequest.FileName) ||
                    string.IsNullOrEmpty(fileRequest.Hash))
                    return Task.FromResult(string.Empty);

                var request = new RestRequest($"updates/{fileRequest.ClientType}/{fileRequest.FileName}",Method.Get);
                var downloadFilePath = $"{fileRequest.PackageDownloadDirectory}/{fileRequest.FileName}";

                // deleta o arquivo já existente com o mesmo nome
                if (File.Exists(downloadFilePath))
                    File.Delete(downloadFilePath);

                using var streamResponse = _client.DownloadStream(request);

                // cria o arquivo na pasta definida e copia o conteúdo do stream para salvar no arquivo atual.
                if (streamResponse is not null)
                {
                    using (var fileStream = File.Create(downloadFilePath))
                        streamResponse.CopyTo(fileStream);
                }

                using var file = File.OpenRead(downloadFilePath);

                // caso o arquivo baixado esteja em 0 bytes retorna null indicando que o mesmo está inválido.
                if (file.Length <= 0)
                {
                    return Task.FromResult<string>(null);
                }

                var platformImageHash = Sha256Hash(file);

                // caso o hash do arquivo baixado não confira com o hash do pacote retorna null indicando que o arquivo está inválido para atualização
                if (platformImageHash != fileRequest.Hash)
                {
                    return Task.FromResult<string>(null);
                }

                return Task.FromResult(downloadFilePath);

            }
            catch (Exception)
            {
                return Task.FromResult<string>(null);
            }
        }

        private static string Sha256Hash(FileStream stream)
        {
            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Create a new instance of the hash crypto service provider.
            using (SHA256 hashAlg = SHA256.Create())
            {
                // Now calculate the hash of the file
                // and retrieve the bytes into a byte array.
                byte[] hash = hashAlg.ComputeHash(stream);


                // Loop through each byte of the hashed data 
                // and format each one as a hexadecimal string.
                for (int i = 0; i < hash.Length; i++)
                    sBuilder.Append(hash[i].ToString("x2"));

            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
    }
}
