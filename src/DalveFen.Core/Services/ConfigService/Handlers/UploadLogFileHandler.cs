/*
 * Uploads a log file from disk to files/upload as a multipart POST and returns the parsed
 * response. A missing file, a non-200 reply and any exception all return null, so a caller cannot
 * tell these cases apart.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DalveFen.Core.Services.ConfigService.Requests;
using DalveFen.Core.Services.ConfigService.Responses;
using DalveFen.Core.Services.ConfigService.Shared;
using RestSharp;

namespace DalveFen.Core.Services.ConfigService.Handlers
{
    public class UploadLogFileHandler : HandlerBase, IBaseHandler<UploadLogFileResponse, UploadLogFileRequest>
    {
        public UploadLogFileHandler( ArtemisRestClient client) : base(client)
        {
        }

        public async Task<UploadLogFileResponse?> Handle(UploadLogFileRequest logFileRequest)
        {
            try
            {
                var filePath = logFileRequest.Path;

                // Checked first, so no request is sent for a path that does not exist; a null
                // request throws on .Path and is caught, giving null as well.
                if (!File.Exists(filePath))
                    return null;

                var cancellationTokenSource = new CancellationTokenSource();

                var uploadLogFileRequest = new RestRequest("files/upload", Method.Post)
                    .AddFile("file", filePath, "application/octet-stream")
                    .AddOrUpdateParameter("typeId", 4);

                var response = await _client.ExecuteAsync<UploadLogFileResponse>(uploadLogFileRequest, cancellationTokenSource.Token);

                // Only 200 OK returns Data; any other code, even another success code such as 201,
                // gives null.
                if (response.StatusCode == HttpStatusCode.OK)
                    return response.Data;

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
