/*
 * Keeps a local directory of alarm audio files in step with an InitInfo configuration. Every alert
 * sound it names is fetched from the Artemis REST service by uploaded file id, and leftover files
 * carrying the current type's preamble are removed. DownloadAlarmFiles walks the email alert, then
 * each SIP server alarm, then each remote alarm, builds a preamble + SaveFilename + ".wav" name
 * for each, and hands them to DownloadFileByIdHandler one at a time. SyncAlarmFiles uses the same
 * naming to decide which files to keep, so both methods must build names the same way and read the
 * same configured directory.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using DalveFen.Core.Extensions;
using DalveFen.Core.Services.ConfigService.Shared;
using DalveFen.Core.Services.DownloadService.Dtos;
using DalveFen.Core.Services.DownloadService.Handlers;
using DalveFen.Core.Services.DownloadService.Requests;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Logger.Core.Services;
using RestSharp;
using System;
using System.IO;
using System.Threading.Tasks;
using NLog;

namespace DalveFen.Core.Services.DownloadService;

public class DownloadService : IDownloadService {
    private readonly ILoggingService _loggingService;
    /// <summary>
    /// Built once from configuration and shared by every handler this service creates; here its
    /// BaseUrl is only read for log messages.
    /// </summary>
    private readonly ArtemisRestClient _artemisRestClient;
    private readonly string _alertAudioDirectoryPath;

    #region Public Methods

    public DownloadService(IConfiguration configuration, ILoggingService loggingService) {
        _loggingService = loggingService;
        _artemisRestClient = new ArtemisRestClient(configuration);
        // Names are appended to this value by plain string concatenation, so the configured
        // directory must end with a separator for files to land inside it.
        _alertAudioDirectoryPath = configuration["System:Audio:AlertAudioDirectory"];
    }

    /// <summary>
    /// Returns true once all three sources have been walked, even if some downloads failed, since
    /// those are only logged. It returns false only for null input or an exception. Downloads run
    /// one after another, each awaited before the next starts.
    /// </summary>
    public async Task<bool> DownloadAlarmFiles(InitInfo initInfo, AudioFileType fileType) {
        if (initInfo == null) return false;
        try {
            var filePreamble = fileType.GetFilePreamble();
            if (initInfo.EmailAlert != null) {
                AddToLog(LogLevel.Info, $"Requesting email alert file id:{initInfo.EmailAlert.UploadedFileId}. Url {_artemisRestClient.Options.BaseUrl} ");
                var fileId = initInfo.EmailAlert.UploadedFileId;
                var fileName = filePreamble + initInfo.EmailAlert.SaveFilename + ".wav";
                // An id of 0 marks an entry with nothing to fetch. A name holding invalid file
                // name characters, such as a directory separator, is rejected so the path cannot
                // leave the alert directory.
                if (fileId != 0 && IsPlainFileName(fileName)) {
                    var fileRequest = new DownloadFileByIdRequest() {
                        FileId = fileId,
                        Path = _alertAudioDirectoryPath + fileName
                    };
                    // A fresh handler is made per file; it returns true without downloading when
                    // the target path already exists.
                    var success = await new DownloadFileByIdHandler(_artemisRestClient, _loggingService).Handle(fileRequest);
                    if (!success) AddToLog(LogLevel.Error, "Failed to download file:" + fileRequest.Path);
                }
            }
            // A null SipServerInfos or RemoteAlarms collection makes the foreach throw, which ends
            // in the catch and returns false.
            foreach (var sipServerInfo in initInfo.SipServerInfos) {
                if (sipServerInfo == null || sipServerInfo.Alarm == null) continue;
                AddToLog(LogLevel.Info, $"Requesting alert file id:{sipServerInfo.Alarm.UploadedFileId}. Url {_artemisRestClient.Options.BaseUrl} ");
                var fileId = sipServerInfo.Alarm.UploadedFileId;
                var fileName = filePreamble + sipServerInfo.Alarm.SaveFilename + ".wav";
                if (fileId != 0 && IsPlainFileName(fileName)) {
                    var fileRequest = new DownloadFileByIdRequest() {
                        FileId = fileId,
                        Path = _alertAudioDirectoryPath + fileName
                    };
                    var success = await new DownloadFileByIdHandler(_artemisRestClient, _loggingService).Handle(fileRequest);
                    if (!success) AddToLog(LogLevel.Error, "Failed to download file:" + fileRequest.Path);
                }
            }
            foreach (var remoteAlarm in initInfo.RemoteAlarms) {
                if (remoteAlarm == null) continue;
                AddToLog(LogLevel.Info, $"Requesting remote alert file id:{remoteAlarm.UploadedFileId}. Url {_artemisRestClient.Options.BaseUrl} ");
                var fileId = remoteAlarm.UploadedFileId;
                var fileName = filePreamble + remoteAlarm.SaveFilename + ".wav";
                if (fileId != 0 && IsPlainFileName(fileName)) {
                    var fileRequest = new DownloadFileByIdRequest() {
                        FileId = fileId,
                        Path = _alertAudioDirectoryPath + fileName
                    };
                    var success = await new DownloadFileByIdHandler(_artemisRestClient, _loggingService).Handle(fileRequest);
                    if (!success) AddToLog(LogLevel.Error, "Failed to download file:" + fileRequest.Path);
                }
            }
            return true;
        }
        catch (Exception ex) {
            AddToLog(LogLevel.Error, $"Failed to download alarm files:{ex.StackTrace}");
            return false;
        };
    }

    /// <summary>
    /// Each file in the directory is kept if its name equals, ignoring case, the expected name of
    /// any entry. Otherwise it is deleted only if it starts with the preamble, so files of other
    /// types are left alone. With preamble "A_" and an alarm SaveFilename "fire", "a_FIRE.wav" is
    /// kept, "A_old.wav" is deleted and "B_old.wav" stays. Errors from listing or deleting are not
    /// caught here and reach the caller.
    /// </summary>
    public bool SyncAlarmFiles(InitInfo initInfo, AudioFileType fileType) {
        if (initInfo == null) return false;
        var filePreamble = fileType.GetFilePreamble();
        var localFiles = Directory.GetFiles(_alertAudioDirectoryPath);
        foreach (var localFile in localFiles) {
            var fileName = Path.GetFileName(localFile);
            var fileValidated = false;
            if (initInfo.EmailAlert != null && !string.IsNullOrEmpty(initInfo.EmailAlert.SaveFilename)) {
                // A null preamble becomes the empty string, which every name starts with, so in
                // that case every unmatched file in the directory is deleted.
                if (fileName.StartsWith(filePreamble ?? "", StringComparison.OrdinalIgnoreCase)) {
                    if (string.Equals(fileName, filePreamble + initInfo.EmailAlert.SaveFilename + ".wav", StringComparison.OrdinalIgnoreCase))
                        fileValidated = true;
                }
            }
            foreach (var sipServerInfo in initInfo.SipServerInfos) {
                if (sipServerInfo == null || sipServerInfo.Alarm == null) continue;
                // Entries with an empty SaveFilename are skipped so they cannot validate a file
                // named just the preamble plus ".wav".
                if (string.IsNullOrEmpty(sipServerInfo.Alarm.SaveFilename)) continue;
                if (fileName.StartsWith(filePreamble ?? "", StringComparison.OrdinalIgnoreCase)) {
                    if (string.Equals(fileName, filePreamble + sipServerInfo.Alarm.SaveFilename + ".wav", StringComparison.OrdinalIgnoreCase))
                        fileValidated = true;
                }
            }
            foreach (var remoteAlarm in initInfo.RemoteAlarms) {
                if (remoteAlarm == null) continue;
                if (string.IsNullOrEmpty(remoteAlarm.SaveFilename)) continue;
                if (fileName.StartsWith(filePreamble ?? "", StringComparison.OrdinalIgnoreCase)) {
                    if (string.Equals(fileName, filePreamble + remoteAlarm.SaveFilename + ".wav", StringComparison.OrdinalIgnoreCase))
                        fileValidated = true;
                }
            }
            if (!fileValidated) {
                if (fileName.StartsWith(filePreamble ?? "", StringComparison.OrdinalIgnoreCase)) {
                    File.Delete(localFile);
                    AddToLog(LogLevel.Info, "Alert file:" + localFile + " deleted.");
                }
            }
        }
        return true;
    }

    #endregion

    private void AddToLog(LogLevel level, string message) {
        _loggingService.AddToLog(this, level, message);
    }

    /// <summary>
    /// Logs each rejected name itself, so callers only need to skip the entry.
    /// </summary>
    private bool IsPlainFileName(string fileName) {
        if (!string.IsNullOrEmpty(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0) return true;
        AddToLog(LogLevel.Error, "Invalid alert file name:" + fileName);
        return false;
    }
}
