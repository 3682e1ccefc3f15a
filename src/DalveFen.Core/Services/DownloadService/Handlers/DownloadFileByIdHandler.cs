/*
 * Downloads one file by id from the REST service's files/download endpoint into a given local
 * path, and treats an existing file at that path as already downloaded. The result is a plain
 * success flag: failures are logged through the logging service, not thrown.
 */
using DalveFen.Core.Services.ConfigService.Shared;
using DalveFen.Core.Services.DownloadService.Requests;
using DalveFen.Logger.Core.Services;
using RestSharp;
using System.IO;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalveFen.Core.Services.DownloadService.Handlers;

public class DownloadFileByIdHandler : HandlerBase, IBaseHandler<bool, DownloadFileByIdRequest> {
    private readonly ILoggingService _loggingService;

    public DownloadFileByIdHandler(ArtemisRestClient client, ILoggingService loggingService)
        : base(client) {
        _loggingService = loggingService;
    }

    public async Task<bool> Handle(DownloadFileByIdRequest fileRequest) {
        try {
            if (string.IsNullOrEmpty(fileRequest.Path)) return false;
            var filePath = fileRequest.Path;
            // Only existence is checked, not size or content, which is why a failed write must not
            // leave a file behind.
            if (File.Exists(filePath)) {
                AddToLog(NLog.LogLevel.Info, "Requested download file exists " + filePath);
                return true;
            }
            var downloadFileRequest = new RestRequest 
                ("files/download")
                .AddQueryParameter("fileId", fileRequest.FileId);
            AddToLog(NLog.LogLevel.Info, $"Downloading file id:{fileRequest.FileId} request");
            var cancellationTokenSource = new CancellationTokenSource();
            // A null stream counts as a failed download and nothing is written.
            await using var stream = await _client.DownloadStreamAsync(downloadFileRequest, cancellationTokenSource.Token);
            if (stream != null) {
                // File.Create creates or overwrites the target. The file appears only once a
                // stream was obtained, so a failed request leaves no file.
                await using FileStream writer = File.Create(filePath);
                await stream.CopyToAsync(writer, cancellationTokenSource.Token);
                return true;
            }
            AddToLog(NLog.LogLevel.Error, $"Failed to download file by id:{fileRequest.FileId}");
            return false;
        }
        catch (Exception ex) {
            AddToLog(NLog.LogLevel.Error, $"Failed to download file by id:{fileRequest.FileId} ex:{ex.StackTrace}");
            // a partly written file would pass for the downloaded one on the next request
            if (File.Exists(fileRequest.Path)) File.Delete(fileRequest.Path);
            return false;
        }
    }

    #region Private Methods

    private void AddToLog(NLog.LogLevel level, string message) {
        _loggingService.AddToLog(this, level, message);
    }

    #endregion
}
