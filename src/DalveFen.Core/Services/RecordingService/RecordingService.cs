/*
 * Starts and stops audio channel recordings through the Brivazo adapter. It then uploads each
 * finished file through an Artemis REST client and asks the system adapter to move it to the SD
 * card. StartChannelRecording checks the request, skips a recording that is already running, and
 * for AGC and LEC stores the start time and channel in instance fields. StopChannelRecording
 * disables the recording and makes local copies named from those fields. It then uploads and moves
 * each file in turn, so Start and Stop must run on the same instance to share that state.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using NLog;
using DalveFen.Core.Services.ConfigService.Shared;
using DalveFen.Core.Services.RecordingService.Handlers;
using DalveFen.Core.Services.RecordingService.Requests;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.Vocal;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Logger.Core.Services;

namespace DalveFen.Core.Services.RecordingService
{
    public class RecordingService : IRecordingService
    {
        private readonly IConfiguration _configuration;
        private readonly ILoggingService _loggingService;
        private readonly IBrivazoAdapter _brivazoAdapter;
        private readonly ISystemAdapter _systemAdapter;
        private readonly ArtemisRestClient _artemisRestClient;
        /// <summary>
        /// Set by StartChannelRecording for AGC and LEC and read by StopChannelRecording to name
        /// the copied files; ATA recordings never touch these, and nothing here clears them after a
        /// stop.
        /// </summary>
        private string? _agcRecordingStartTimeStamp;
        private string? _lecRecordingStartTimeStamp;
        private int _agcRecordingChannelId;
        private int _lecRecordingChannelId;

        public RecordingService(IConfiguration configuration, ILoggingService loggingService, IBrivazoAdapter brivazoAdapter, ISystemAdapter systemAdapter)
        {
            _configuration = configuration;
            _loggingService = loggingService;
            _brivazoAdapter = brivazoAdapter;
            _systemAdapter = systemAdapter;
            // One REST client is built from the configuration and reused for every upload.
            _artemisRestClient = new ArtemisRestClient(configuration);
        }

        public async Task<bool> StartChannelRecording(RecordingChannelType channelType, int firstChannel,
            int channelCount = 0, int maxSampleCount = 0)
        {
            try
            {
                _loggingService.AddToLog(this, LogLevel.Info,
                    $"Start channel {channelType} recording on channel {firstChannel} count {channelCount}");
                if (channelType == RecordingChannelType.Undefined)
                {
                    return false;
                }

                // Rejects a first channel above 1, more than two channels, or channel 1 with more
                // than one channel; e.g. (0, 2) and (1, 1) pass, while (1, 2) fails.
                if (firstChannel > 1 || channelCount > 2 || (firstChannel == 1 && channelCount > 1))
                {
                    _loggingService.AddToLog(this, LogLevel.Error,
                        $"Unsupported BRIVAZO recording channels {channelType} recording on channel {firstChannel} count {channelCount}");
                    return false;
                }

                // A failed status query aborts with false, and a recording that is already on
                // returns true without being enabled again.
                if ((await _brivazoAdapter.IsChannelRecordingEnabled(channelType, out var isEnabled)) == ErrorType.Success)
                {
                    if (isEnabled)
                    {
                        _loggingService.AddToLog(this, LogLevel.Error,
                            $"Recording is already enabled for {channelType} recording on channel {firstChannel} count {channelCount}");
                        return true;
                    }
                }
                else
                {
                    return false;
                }

                // ATA gets an explicit file path under /root built from machine name, channels and
                // UTC time, plus the caller's sample limit, and returns here without touching the
                // AGC/LEC fields.
                if (channelType == RecordingChannelType.Ata)
                {
                    var result = await _brivazoAdapter.EnableChannelRecording(channelType, firstChannel, channelCount,
                        $"/root/{Environment.MachineName}-ata-{firstChannel}-{channelCount}-{DateTime.UtcNow:yyyy-MM-dd-HH-mm-ss-fff}.pcm", maxSampleCount);
                    return result == ErrorType.Success;
                }
                else if (channelType == RecordingChannelType.Agc)
                {
                    // This stamp becomes part of the copied file's name at stop time, so it
                    // records when the recording began rather than when it ended.
                    _agcRecordingStartTimeStamp = DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                    _agcRecordingChannelId = firstChannel;
                }
                else if (channelType == RecordingChannelType.Lec)
                {
                    _lecRecordingStartTimeStamp = DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                    _lecRecordingChannelId = firstChannel;
                }
                // AGC and LEC are enabled with an empty path and a sample limit of 0; the adapter
                // reports the actual file path back when the recording is disabled.
                var res = await _brivazoAdapter.EnableChannelRecording(channelType, firstChannel, channelCount,
                    "", 0);

                return res == ErrorType.Success;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        
        public async Task<bool> StopChannelRecording(RecordingChannelType channelType)
        {
            try
            {
                _loggingService.AddToLog(this, LogLevel.Info, $"Stop channel {channelType} recording");
                if (channelType == RecordingChannelType.Undefined)
                {
                    return false;
                }

                // The returned string is the recording path; for LEC it is split on semicolons
                // into several paths.
                var result = await _brivazoAdapter.DisableChannelRecording(channelType, out string recordingFilename);
                if (result == ErrorType.Success)
                {
                    var recordingFiles = new List<string>();
                    // The ATA file already carries its final name, so it is uploaded from where it
                    // is.
                    if(channelType == RecordingChannelType.Ata)
                    {
                        recordingFiles.Add(recordingFilename);
                    }

                    if (channelType == RecordingChannelType.Agc)
                    {
                        if (File.Exists(recordingFilename))
                        {
                            // Falls back to the current time when no start was recorded on this
                            // instance.
                            if (string.IsNullOrEmpty(_agcRecordingStartTimeStamp))
                                _agcRecordingStartTimeStamp = DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                            var tempAgcFilename =
                                $"{Environment.MachineName}-agc-{_agcRecordingChannelId}-0-{_agcRecordingStartTimeStamp}.pcm";
                            // File.Copy without overwrite throws if a file of that name already
                            // exists in the base directory, which the catch below turns into
                            // false.
                            File.Copy(recordingFilename, Path.Combine(AppContext.BaseDirectory, tempAgcFilename));
                            recordingFiles.Add(Path.Combine(AppContext.BaseDirectory, tempAgcFilename));
                        }
                        else
                        {
                            // A missing file ends the stop with false before any upload happens.
                            AddToLog(LogLevel.Error, $"Call recording file:{recordingFilename} is not exist");
                            return false;
                        }

                    }
                    else if (channelType == RecordingChannelType.Lec)
                    {
                        var files = recordingFilename.Split(";");
                        foreach (var file in files)
                        {
                            if (File.Exists(file))
                            {
                                if (string.IsNullOrEmpty(_lecRecordingStartTimeStamp))
                                    _lecRecordingStartTimeStamp =
                                        DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                                // A path containing "rx" is named as rx and every other path as
                                // tx, e.g. host-lec-rx-0-<stamp>.pcm for channel 0.
                                var tempLecFilename =
                                    $"{Environment.MachineName}-lec-{(file.Contains("rx") ? "rx" : "tx")}-{_lecRecordingChannelId}-0-{_lecRecordingStartTimeStamp}.pcm";
                                File.Copy(file, Path.Combine(AppContext.BaseDirectory, tempLecFilename));
                                recordingFiles.Add(Path.Combine(AppContext.BaseDirectory, tempLecFilename));
                            }
                            else
                            {
                                AddToLog(LogLevel.Error, $"Call recording file:{file} is not exist");
                                // Copies already made for earlier LEC paths stay in the base
                                // directory, and nothing is uploaded.
                                return false;
                            }
                        }
                    }

                    foreach (var filename in recordingFiles)
                    {
                        // An upload failure is only logged; the file is still moved to the SD card
                        // and the method still returns true.
                        var res = await UploadRecordingFile(filename);
                        if (!res) AddToLog(LogLevel.Error, $"Cannot upload call recording file:{filename}");

                        await _systemAdapter.MoveLocalRecordingFileToSdCard(filename);
                    }

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                // Any exception from disabling, copying, uploading or moving makes the stop report
                // false.
                AddToLog(LogLevel.Error, $"Failed to upload logs:{e.StackTrace}");
                return false;
            }
        }

        private async Task<bool> UploadRecordingFile(string recordingFilename)
        {
            var request = new UploadCallRecordingFileRequest
            {
                Path = recordingFilename
            };
            AddToLog(LogLevel.Info, $"Uploading call recording file:{recordingFilename} ");

            // Waits one second before every upload, so stopping with two LEC files takes at least
            // two seconds.
            await Task.Delay(1000);
            AddToLog(LogLevel.Info, "Task delay ended");

            var response = await new UploadCallRecordingFileHandler(_artemisRestClient, _loggingService).Handle(request);
            // Any non-null handler response counts as success and is logged as JSON.
            if (response != null)
            {
                AddToLog(LogLevel.Info,
                    $"Call recording file:{recordingFilename} uploaded. status:{JsonConvert.SerializeObject(response)}");
                return true;
            }

            return false;
        }

        private void AddToLog(LogLevel level, string message)
        {
            _loggingService.AddToLog(this, level, message);
        }
    }
}
