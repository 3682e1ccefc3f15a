using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DalveFen.Core.Services.ConfigService.Shared;
using DalveFen.Core.Services.RecordingService.Requests;
using DalveFen.Core.Services.RecordingService.Responses;
using DalveFen.Logger.Core.Services;
using RestSharp;

namespace DalveFen.Core.Services.RecordingService.Handlers;

public class UploadCallRecordingFileHandler : HandlerBase, IBaseHandler<UploadCallRecordingFileResponse, UploadCallRecordingFileRequest>
{
    private readonly ILoggingService _loggingService;

    public UploadCallRecordingFileHandler(ArtemisRestClient client, ILoggingService loggingService) : base(client)
    {
        _loggingService = loggingService;
    }

    public async Task<UploadCallRecordingFileResponse> Handle(UploadCallRecordingFileRequest callRecordingFileRequest)
    {
        try
        {
            string fileName = callRecordingFileRequest.Path;
            if (!File.Exists(fileName))
            {
                AddToLog(NLog.LogLevel.Info, $"Call recording file does not exist {fileName}");
                return null;
            }
            RestRequest request = new RestRequest("files/upload", Method.Post)
                .AddFile("file", fileName, "application/octet-stream")
                .AddOrUpdateParameter("typeId", 6);
            AddToLog(NLog.LogLevel.Info, $"Uploading call recording file {fileName} request");
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            RestResponse<UploadCallRecordingFileResponse> response = await _client.ExecuteAsync<UploadCallRecordingFileResponse>(request, tokenSource.Token);
            if (response is { StatusCode: System.Net.HttpStatusCode.OK })
            {
                AddToLog(NLog.LogLevel.Info, $"Upload call recording file response {response}");
                return response.Data;
            }
            AddToLog(NLog.LogLevel.Error, $"Failed to upload call recording file response {response?.StatusCode}");
            return null;
        }
        catch (Exception exception)
        {
            AddToLog(NLog.LogLevel.Error, $"Failed to upload call recording file:{exception.StackTrace}");
        }
        return null;
    }

    private void AddToLog(NLog.LogLevel level, string message) =>
        _loggingService.AddToLog(this, level, message);
}
