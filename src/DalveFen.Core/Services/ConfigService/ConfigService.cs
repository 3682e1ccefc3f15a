/*
 * Fetches the device's start-up configuration and update packages from the Artemis REST service,
 * or builds a debug configuration from local settings. One ArtemisRestClient is created per
 * service and shared by short-lived handler objects, one new handler per call. Board info is read
 * once in the constructor and picks the Opra or Brivazo branch wherever the two differ. GetConfig
 * returns either the debug InitInfo or the mapped server response with alarm volumes copied over.
 * GetUpdatePackage chains three requests: server version, then file hash, then file download, each
 * gated on the previous result. Most failures surface as null, false or an UpdatePackageError
 * value rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Newtonsoft.Json;
using NLog;
using DalveFen.Core.Services.ConfigService.Dtos;
using DalveFen.Core.Services.ConfigService.Handlers;
using DalveFen.Core.Services.ConfigService.Responses;
using DalveFen.Core.Services.ConfigService.Requests;
using DalveFen.Infrastructure.Audio.Dtos;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Logger.Core.Services;
using DalveFen.Tester.Core.Services.Dtos;
using DalveFen.Core.Services.ConfigService.Shared;
using Microsoft.Extensions.Configuration;

namespace DalveFen.Core.Services.ConfigService
{
    public class ConfigService : IConfigService
    {
        private readonly IConfiguration _configuration;
        private readonly ILoggingService _loggingService;
        private readonly ISystemAdapter _systemAdapter;
        private readonly IMapper _mapper;
        /// <summary>
        /// Built from the same configuration as this service; every handler created below sends its
        /// requests through this one instance.
        /// </summary>
        private readonly ArtemisRestClient _artemisRestClient;
        /// <summary>
        /// Captured once at construction, so a change of board type is not seen until a new service
        /// is created.
        /// </summary>
        private readonly BoardInfo _boardInfo;

        /// <summary>
        /// GetBoardInfo runs here rather than lazily, so the system adapter must be usable by the
        /// time this service is constructed.
        /// </summary>
        public ConfigService(
            IConfiguration configuration,
            ILoggingService loggingService,
            IMapper mapper,
            ISystemAdapter systemAdapter)
        {
            _configuration = configuration;
            _loggingService = loggingService;
            _systemAdapter = systemAdapter;
            _mapper = mapper;
            _artemisRestClient = new ArtemisRestClient(configuration);
            _boardInfo = systemAdapter.GetBoardInfo();
        }

        public async Task<InitInfo> GetConfig()
        {
            // A missing or unparsable flag counts as false and falls through to the server
            // request.
            if (bool.TryParse(_configuration["Debug:IsDebugResourcesEnabled"], out bool isDebugResourcesEnabled))
            {
                // The debug path runs outside the try block below, so an exception thrown while
                // building the debug info reaches the caller instead of becoming null.
                if (isDebugResourcesEnabled) return await GetDebugInitInfo();
            }

            try
            {
                AddToLog(LogLevel.Info, $"Requesting configuration. Url {_artemisRestClient.Options.BaseUrl} ");

                InitInfo info;
                // Opra and Brivazo boards use different endpoints and response types, but both are
                // mapped to the same InitInfo.
                if (_boardInfo.IsOpra)
                {
                    GetOpraConfigResponse opraResponse =
                        await new GetOpraConfigHandler(_artemisRestClient).Handle(new GetOpraConfigRequest());

                    // The response is logged before the null check, so an empty reply still
                    // appears in the log as a serialized null.
                    AddToLog(LogLevel.Info, "Config: " + JsonConvert.SerializeObject(opraResponse, Formatting.Indented));
                    if (opraResponse == null)
                    {
                        return null;
                    }

                    info = _mapper.Map<InitInfo>(opraResponse);
                }
                else
                {
                    GetBrivazoConfigResponse response =
                        await new GetBrivazoConfigHandler(_artemisRestClient).Handle(new GetBrivazoConfigRequest());

                    AddToLog(LogLevel.Info, "Config: " + JsonConvert.SerializeObject(response, Formatting.Indented));
                    if (response == null)
                    {
                        return null;
                    }

                    info = _mapper.Map<InitInfo>(response);
                }

                if (info == null) return null;

                // Set from local configuration after mapping, so any value mapped from the server
                // is replaced.
                info.IsAudioPowerMeasurementEnabled = IsAudioPowerMeasurementEnabled();

                // Overrides the mapped value only when the key parses as a bool; otherwise the
                // server's value stays.
                if (bool.TryParse(_configuration["Debug:EnableVocalLogging"], out bool enableVocalLogging))
                    info.IsVocalLogEnabled = enableVocalLogging;


                // For each resource, the alarm and the DTMF alarm are created when absent,
                // SystemVolume is set equal to SpeakerVolume, and the resource's OpResourceId is
                // copied into both, so each alarm carries the id of the resource it belongs to.
                // Null entries are skipped.
                foreach (SipResourceInfo sipResource in info.SipServerInfos)
                {
                    if (sipResource == null) continue;
                    sipResource.Alarm ??= new AlarmInfo();
                    sipResource.Alarm.SystemVolume = sipResource.Alarm.SpeakerVolume;
                    sipResource.Alarm.OpResourceId = sipResource.OpResourceId;

                    sipResource.DtmfAlarm ??= new AlarmInfo();
                    sipResource.DtmfAlarm.SystemVolume = sipResource.DtmfAlarm.SpeakerVolume;
                    sipResource.DtmfAlarm.OpResourceId = sipResource.OpResourceId;
                }

                // Remote alarms get the same SpeakerVolume-to-SystemVolume copy; they have no
                // owning resource id to set.
                foreach (AlarmInfo alarm in info.RemoteAlarms)
                {
                    if (alarm == null) continue;
                    alarm.SystemVolume = alarm.SpeakerVolume;
                }

                if (info.EmailAlert != null)
                    info.EmailAlert.SystemVolume = info.EmailAlert.SpeakerVolume;

                return info;
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged and null is returned, so callers cannot tell a
                // failed request from an empty response.
                AddToLog(LogLevel.Error, "Failed to update brivazo config:" + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// The OS package reports the caller-supplied version, and the application package reports
        /// this assembly's version. The result carries an error code for each stage that fails;
        /// null means the type was Invalid or an exception was thrown.
        /// </summary>
        public async Task<UpdatePackageResult> GetUpdatePackage(UpdatePackageType type,
            string currentVersion = "")
        {
            try
            {
                if (type == UpdatePackageType.Invalid) return null;

                UpdatePackage package;
                // OS images use fixed names and a persistent download directory. An empty
                // currentVersion becomes null, which never compares equal to the server version
                // below.
                if (type == UpdatePackageType.Os)
                {
                    AddToLog(LogLevel.Info, $"Brivazo OS version {currentVersion} ");
                    package = new UpdatePackage
                    {
                        ClientType = "EmbeddedOsImage",
                        FileName = "cp3-embedded-os-image.zip",
                        PackageDownloadDirectory = "/mnt/data",
                        CurrentVersion = string.IsNullOrEmpty(currentVersion) ? null : currentVersion
                    };
                }
                else
                {
                    package = new UpdatePackage
                    {
                        ClientType = _boardInfo.IsOpra ? "OPRA" : "BRIVAZO",
                        FileName = "dalvefen.zip",
                        PackageDownloadDirectory = "/tmp",
                        CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString()
                    };
                }

                var result = new UpdatePackageResult();
                AddToLog(LogLevel.Info,
                    $"Brivazo update.Request base url {_artemisRestClient.Options.BaseUrl}, current version {package.CurrentVersion},  client type {package.ClientType}");
                // The server's current version is looked up by client type alone.
                string serverClientVersion = await new GetUpdateVersionHandler(_artemisRestClient).Handle(package.ClientType);

                if (string.IsNullOrEmpty(serverClientVersion))
                {
                    AddToLog(LogLevel.Error, "Cannot get update package server version");
                    result.Error = UpdatePackageError.InvalidServerVersion;
                    return result;
                }

                AddToLog(LogLevel.Info,
                    $"Server version for client type {package.ClientType} is {serverClientVersion} and brivazo version {package.CurrentVersion}");

                if (String.Compare(serverClientVersion, package.CurrentVersion, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    AddToLog(LogLevel.Error, "Current version is same as server version");
                    result.Error = UpdatePackageError.SameRevision;
                    return result;
                }

                result.Version = serverClientVersion;

                AddToLog(LogLevel.Info,
                    $"Requesting update file hash {package.FileName} for client type {package.ClientType}");
                // The same package is mapped into both the hash request and the file request, so
                // both target the same client type and file name.
                var fileHashRequest = _mapper.Map<GetUpdateFileHashRequest>(package);
                string fileHash = await new GetUpdateFileHashHandler(_artemisRestClient).Handle(fileHashRequest);

                if (string.IsNullOrEmpty(fileHash))
                {
                    AddToLog(LogLevel.Error, "Cannot get update file hash");
                    result.Error = UpdatePackageError.InvalidFileHash;
                    return result;
                }

                AddToLog(LogLevel.Info,
                    $"Requesting update file {fileHashRequest.FileName} for client type {package.ClientType}. Hash;{fileHash}");
                var fileRequest = _mapper.Map<GetUpdateFileRequest>(package);
                // The hash returned by the previous call travels with the file request.
                fileRequest.Hash = fileHash;
                string filePath = await new GetUpdateFileHandler(_artemisRestClient).Handle(fileRequest);

                if (string.IsNullOrEmpty(filePath))
                {
                    AddToLog(LogLevel.Error, "Cannot get update file hash");
                    result.Error = UpdatePackageError.Download;
                    return result;
                }

                AddToLog(LogLevel.Info, $"Update file downloaded to {filePath}");
                // Success is set only after all three calls have returned non-empty values.
                result.Error = UpdatePackageError.Success;
                result.FilePath = filePath;


                return result;
            }
            catch (Exception ex)
            {
                // An exception yields null rather than a result object, so callers must handle
                // both null and non-Success errors.
                AddToLog(LogLevel.Error, $"Failed to update package:{ex.StackTrace}");
                return null;
            }
        }

        /// <summary>
        /// This method has no try/catch, so request or mapping exceptions propagate to the caller,
        /// unlike the other public methods here.
        /// </summary>
        public async Task<bool> UpdateStatus(BrivazoStatus status)
        {
            var request = _mapper.Map<SetBrivazoStatusRequest>(status);
            AddToLog(LogLevel.Info,
                $"Setting Brivazo status. Url {_artemisRestClient.Options.BaseUrl}, status {JsonConvert.SerializeObject(request, Formatting.Indented)} ");
            bool response = await new SetBrivazoStatusHandler(_artemisRestClient).Handle(request);
            AddToLog(LogLevel.Info, $"Set Brivazo status {response}");
            return response;
        }

        public async Task<bool> UploadLogFile(string compressLogFilesPath)
        {
            try
            {
                var request = new UploadLogFileRequest
                {
                    Path = compressLogFilesPath
                };

                AddToLog(LogLevel.Info, "Uploading log file:" + compressLogFilesPath + " ");
                UploadLogFileResponse response =
                    await new UploadLogFileHandler(_artemisRestClient).Handle(request);


                // Any non-null response counts as success; a null response returns false without a
                // log entry.
                if (response != null)
                {
                    AddToLog(LogLevel.Info, "Log file:" + compressLogFilesPath + " uploaded. status:" +
                                            JsonConvert.SerializeObject(response));
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                AddToLog(LogLevel.Error, "Failed to upload logs:" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Every int or bool key is assigned only when it parses, so missing keys leave InitInfo's
        /// own defaults in place.
        /// </summary>
        private async Task<InitInfo> GetDebugInitInfo()
        {
            var debugInitInfo = new InitInfo();
            if (int.TryParse(_configuration["Debug:SipServer:Port:Local"], out int localSipPort))
                debugInitInfo.LocalSipPort = localSipPort;

            if (int.TryParse(_configuration["Debug:SipServer:Port:Remote"], out int remoteSipPort))
                debugInitInfo.RemoteSipPort = remoteSipPort;

            // In production mode the SIP address is derived from the Artemis service URL; in other
            // modes it comes straight from configuration.
            if (_systemAdapter.GetAppMode() == (int)AppModes.Production)
            {
                debugInitInfo.SipServerUrl = GetAteSipServiceUrlFromArtemisServerUrl();
            }
            else
            {
                debugInitInfo.SipServerUrl = _configuration["Debug:SipServer:Address"];
            }

            debugInitInfo.SipPassword = _configuration["Debug:SipServer:GlobalPassword"];

            if (int.TryParse(_configuration["Debug:SelectedVolumeLevel"], out int selectedVolumeLevel))
                debugInitInfo.SelectedVolumeLevel = selectedVolumeLevel;

            if (bool.TryParse(_configuration["Debug:IsSelectedVolumeMuted"], out bool isSelectedVolumeMuted))
                debugInitInfo.IsSelectedVolumeMuted = isSelectedVolumeMuted;

            if (int.TryParse(_configuration["Debug:UnselectedVolumeLevel"], out int unselectedVolumeLevel))
                debugInitInfo.UnselectedVolumeLevel = unselectedVolumeLevel;

            if (bool.TryParse(_configuration["Debug:IsUnselectedVolumeMuted"], out bool isUnselectedVolumeMuted))
                debugInitInfo.IsUnselectedVolumeMuted = isUnselectedVolumeMuted;

            if (int.TryParse(_configuration["Debug:MinSelectedVolumeLevel"], out int minSelectedVolumeLevel))
                debugInitInfo.MinSelectedVolumeLevel = minSelectedVolumeLevel;

            if (int.TryParse(_configuration["Debug:MinUnselectedVolumeLevel"], out int minUnselectedVolumeLevel))
                debugInitInfo.MinUnselectedVolumeLevel = minUnselectedVolumeLevel;

            // Even in debug mode, production boards ask the server for their id; GetOpraId and
            // GetBrivazoId fall back to configuration or 0.
            if (_systemAdapter.GetAppMode() == (int)AppModes.Production)
            {
                if (_boardInfo.IsOpra)
                    debugInitInfo.OpraId = await GetOpraId();
                else
                    debugInitInfo.BrivazoId = await GetBrivazoId();
            }
            else
            {
                if (_boardInfo.IsOpra)
                {
                    if (int.TryParse(_configuration["Debug:OpraId"], out int opraId))
                        debugInitInfo.OpraId = opraId;
                }
                else
                {
                    if (int.TryParse(_configuration["Debug:BrivazoId"], out int brivazoId))
                        debugInitInfo.BrivazoId = brivazoId;
                }
            }

            if (int.TryParse(_configuration["Debug:OpId"], out int opId))
                debugInitInfo.OpId = opId;

            IEnumerable<SipResourceInfo> debugResources = GetDebugResources();

            // Cleared first so that only the configured debug channels remain, whatever InitInfo
            // starts with.
            debugInitInfo.SipServerInfos.Clear();
            debugInitInfo.SipServerInfos.AddRange(debugResources);

            // Shared prefix for the audio recording keys, e.g.
            // "Debug:AudioRecording:ChannelCount".
            string configString = "Debug:AudioRecording";
            if (bool.TryParse(_configuration[$"{configString}:Enable"], out bool enable))
                debugInitInfo.IsVoipAgcSampleRecordingEnabled = enable;

            if (int.TryParse(_configuration[$"{configString}:FirstChannelNumber"], out int firstChannelNumber))
                debugInitInfo.AtaSampleRecordingFirstChannel = firstChannelNumber;

            if (int.TryParse(_configuration[$"{configString}:ChannelCount"], out int channelCount))
                debugInitInfo.AtaSampleRecordingChannelCount = channelCount;

            if (int.TryParse(_configuration[$"{configString}:SampleLimit"], out int sampleLimit))
                debugInitInfo.AtaSampleRecordingMaxSampleCount = sampleLimit;

            debugInitInfo.IsAudioPowerMeasurementEnabled = IsAudioPowerMeasurementEnabled();
            return debugInitInfo;
        }

        /// <summary>
        /// Requests the Brivazo config only for its Id. A null response falls back to
        /// Debug:BrivazoId, then to 0. Exceptions are not caught here.
        /// </summary>
        private async Task<int> GetBrivazoId()
        {
            AddToLog(LogLevel.Info, $"Requesting Brivazo configuration. Url {_artemisRestClient.Options.BaseUrl} ");
            GetBrivazoConfigResponse brivazoResponse =
                await new GetBrivazoConfigHandler(_artemisRestClient).Handle(new GetBrivazoConfigRequest());
            AddToLog(LogLevel.Info, $"Brivazo id: {brivazoResponse?.Id}");

            if (brivazoResponse == null)
            {
                if (int.TryParse(_configuration["Debug:BrivazoId"], out int brivazoId))
                    return brivazoId;

                return 0;
            }

            return brivazoResponse.Id;
        }

        /// <summary>
        /// Requests the Opra config only for its Id, with the same fallback order as GetBrivazoId:
        /// the server Id, then Debug:OpraId, then 0.
        /// </summary>
        private async Task<int> GetOpraId()
        {
            AddToLog(LogLevel.Info, $"Requesting Opra configuration. Url {_artemisRestClient.Options.BaseUrl} ");
            GetOpraConfigResponse opraResponse =
                await new GetOpraConfigHandler(_artemisRestClient).Handle(new GetOpraConfigRequest());
            AddToLog(LogLevel.Info, $"Opra id: {opraResponse?.Id}");

            if (opraResponse == null)
            {
                if (int.TryParse(_configuration["Debug:OpraId"], out int opraId))
                    return opraId;

                return 0;
            }

            return opraResponse.Id;
        }

        private string GetAteSipServiceUrlFromArtemisServerUrl()
        {
            string artemisServiceUrl = _configuration["Artemis:ServiceUrl"];
            // Without an Artemis URL, the debug SIP address is used unchanged.
            if (artemisServiceUrl == null) return _configuration["Debug:SipServer:Address"];

            // Matches "service" only when a hyphen comes before it and a dot after it, so the word
            // elsewhere in the URL is left as is; only the matched word becomes "sip".
            string pattern = @"(?<=-)(service)(?=\.)";
            string replacement = "sip";
            string sipServiceUrl = Regex.Replace(artemisServiceUrl, pattern, replacement);
            // The scheme is stripped so that a bare host string is returned, in the same form as
            // the configured Debug:SipServer:Address.
            sipServiceUrl = sipServiceUrl.Replace("https://", "").Replace("http://", "");
            AddToLog(LogLevel.Info, "Sip service Url:" + sipServiceUrl + " from artemis service Url:" +
                                     artemisServiceUrl);
            return sipServiceUrl;
        }

        private IEnumerable<SipResourceInfo> GetDebugResources()
        {
            var resources = new List<SipResourceInfo>();
            // Channel sections Debug:Ch0 through Debug:Ch15 are probed; with gaps, e.g. only Ch2
            // and Ch5 enabled, the list holds two resources in that order.
            for (int i = 0; i < 16; i++)
            {
                SipResourceInfo sipResourceInfo = GetDebugResource($"Debug:Ch{i}");
                if (sipResourceInfo != null)
                    resources.Add(sipResourceInfo);
            }

            return resources;
        }

        private SipResourceInfo GetDebugResource(string configString)
        {
            var debugResource = new SipResourceInfo();

            // A channel is included only when its Enabled key parses as true; a missing, false or
            // unparsable value skips it.
            if (bool.TryParse(_configuration[configString + ":Enabled"], out bool enabled))
            {
                if (!enabled) return null;
            }
            else
            {
                return null;
            }

            // One configured address serves as the SIP server, domain, proxy domain and register
            // domain.
            string val = _configuration["Debug:SipServer:Address"];
            debugResource.SipServer = val;
            debugResource.Domain = val;

            debugResource.ProxyDomain = val;
            debugResource.RegisterDomain = val;

            if (int.TryParse(_configuration[configString + ":OpResourceId"], out int resourceId))
                debugResource.OpResourceId = resourceId;

            if (int.TryParse(_configuration[configString + ":ChannelId"], out int channelId))
                debugResource.ChannelId = channelId;

            debugResource.DisplayName = _configuration[configString + ":DisplayName"];
            debugResource.Username = _configuration[configString + ":Username"];
            debugResource.Password = _configuration[configString + ":Password"];
            debugResource.AuthenticationName = _configuration[configString + ":AuthenticationName"];
            debugResource.ConferenceAddress = _configuration[configString + ":ConferenceAddress"];

            if (int.TryParse(_configuration[configString + ":MinSelectedVolumeLevel"], out int minSelectedVolumeLevel))
                debugResource.MinSelectedVolumeLevel = minSelectedVolumeLevel;

            if (int.TryParse(_configuration[configString + ":MinUnselectedVolumeLevel"], out int minUnselectedVolumeLevel))
                debugResource.MinUnselectedVolumeLevel = minUnselectedVolumeLevel;

            if (int.TryParse(_configuration[configString + ":Alarm:Id"], out int alarmId))
                debugResource.Alarm.Id = alarmId;

            debugResource.Alarm.Name = _configuration[configString + ":Alarm:Name"];

            if (int.TryParse(_configuration[configString + ":Alarm:SpeakerVolume"], out int alarmSpeakervol))
                debugResource.Alarm.SpeakerVolume = alarmSpeakervol;

            // Reads the SpeakerVolume key again, matching the SpeakerVolume-to-SystemVolume copy
            // that GetConfig applies to server alarms.
            if (int.TryParse(_configuration[configString + ":Alarm:SpeakerVolume"], out int alarmSystemvol))
                debugResource.Alarm.SystemVolume = alarmSystemvol;

            if (int.TryParse(_configuration[configString + ":Alarm:InitialDelayInMs"], out int alarmInitialDelay))
                debugResource.Alarm.InitialDelayInMs = alarmInitialDelay;

            if (int.TryParse(_configuration[configString + ":Alarm:RepeatCount"], out int alarmRepeatCount))
                debugResource.Alarm.RepeatCount = alarmRepeatCount;

            if (int.TryParse(_configuration[configString + ":Alarm:RepeatDelayInMs"], out int alarmRepeatDelay))
                debugResource.Alarm.RepeatDelayInMs = alarmRepeatDelay;

            debugResource.Alarm.OriginalFilename = _configuration[configString + ":Alarm:OriginalFilename"];

            return debugResource;
        }

        /// <summary>
        /// A missing or unparsable setting disables measurement.
        /// </summary>
        private bool IsAudioPowerMeasurementEnabled()
        {
            if (bool.TryParse(_configuration["Debug:IsAudioPowerMeasurementEnabled"], out bool value)) return value;
            return false;
        }

        private void AddToLog(LogLevel level, string message)
        {
            // Passes this service as the log source.
            _loggingService.AddToLog(this, level, message);
        }
    }
}
