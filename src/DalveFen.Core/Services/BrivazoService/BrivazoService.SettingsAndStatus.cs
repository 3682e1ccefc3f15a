/*
 * Applies the board's audio settings through _brivazoAdapter: codec and amplifier gains, IPBX
 * voice gains, codec audio routes, microphone bias and per-channel VoIP gains. Most setters record
 * what they applied in private fields, and the matching getters return those fields without
 * querying hardware. SetOpraAudioGain keeps _opraAudioGain as a baseline so that later calls can
 * send only the values that changed. Both route setters clear every codec route before rebuilding,
 * and then resend the cached microphone bias. The remaining methods start or reset remote alarm
 * playback and report version, channel and SIP status data.
 */
using System.Reflection;
using AutoMapper;
using Newtonsoft.Json;
using NLog;
using DalveFen.Core.Services.AlarmService;
using DalveFen.Core.Services.RemoteAlarmService;
using DalveFen.Core.Services.RemoteAlarmService.Dtos;
using DalveFen.Infrastructure.Audio.Dtos;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Infrastructure.Vocal;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Tester.Core.Services.Dtos;
using DalveFen.Tester.Core.Services.MessageHubService;
using LedStatus=DalveFen.Tester.Core.Services.Dtos.LedStatus;
using OutputStatus = DalveFen.Tester.Core.Services.Dtos.OutputStatus;

namespace DalveFen.Core.Services.BrivazoService
{
    public partial class BrivazoService : IBrivazoService
    {
        /// <summary>
        /// Compares each codec gain (level plus mute flag) and each amplifier gain with the cached
        /// _opraAudioGain, and sends only the pairs that differ. With initialize set to true, every
        /// value is sent regardless. For example, if only CodecPgaLeftMuted changes from false to
        /// true, the PgaLeft call is the only adapter call made. _opraAudioGain is dereferenced
        /// before being replaced, so it must already hold a value when this runs.
        /// </summary>
        public async Task<ErrorType> SetOpraAudioGain(OpraAudioGain gain, bool initialize = false)
        {
            // A null argument is rejected before any hardware call, so neither the cache nor the
            // message hub is touched.
            if (gain == null)
                return ErrorType.WrongParameter;

            //codec gains
            if (_opraAudioGain.CodecVolumeControlLeft != gain.CodecVolumeControlLeft
                || _opraAudioGain.CodecVolumeControlLeftMuted != gain.CodecVolumeControlLeftMuted || initialize)
            {
                // Each block passes the OpraCodecGain member cast to int as the codec gain id,
                // together with the new level and its mute flag.
                var error = await _brivazoAdapter.SetCodecGain(
                    (int) OpraCodecGain.VolumeControlLeft,
                    gain.CodecVolumeControlLeft, gain.CodecVolumeControlLeftMuted);

                // A failed gain is only logged and the method moves on to the next gain, so the
                // caller still receives Success.
                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error,
                        $"Failed to set gain:{OpraCodecGain.VolumeControlLeft} error:{error}");
            }

            if (_opraAudioGain.CodecVolumeControlRight != gain.CodecVolumeControlRight
                || _opraAudioGain.CodecVolumeControlRightMuted != gain.CodecVolumeControlRightMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain(
                    (int) OpraCodecGain.VolumeControlRight,
                    gain.CodecVolumeControlRight, gain.CodecVolumeControlRightMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error,
                        $"Failed to set gain:{OpraCodecGain.VolumeControlRight} error:{error}");
            }

            if (_opraAudioGain.CodecPgaLeft != gain.CodecPgaLeft || _opraAudioGain.CodecPgaLeftMuted != gain.CodecPgaLeftMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.PgaLeft,
                    gain.CodecPgaLeft, gain.CodecPgaLeftMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.PgaLeft} error:{error}");
            }

            if (_opraAudioGain.CodecPgaRight != gain.CodecPgaRight
                || _opraAudioGain.CodecPgaRightMuted != gain.CodecPgaRightMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.PgaRight,
                    gain.CodecPgaRight, gain.CodecPgaRightMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.PgaRight} error:{error}");
            }

            if (_opraAudioGain.CodecLineLeftIn != gain.CodecLineLeftIn
                || _opraAudioGain.CodecLineLeftInMuted != gain.CodecLineLeftInMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.LineLeftIn,
                    gain.CodecLineLeftIn, gain.CodecLineLeftInMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.LineLeftIn} error:{error}");
            }

            if (_opraAudioGain.CodecLineRightIn != gain.CodecLineRightIn
                || _opraAudioGain.CodecLineRightInMuted != gain.CodecLineRightInMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.LineRightIn,
                    gain.CodecLineRightIn, gain.CodecLineRightInMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.LineRightIn} error:{error}");
            }

            if (_opraAudioGain.CodecLdacToLineOutLeft != gain.CodecLdacToLineOutLeft
                || _opraAudioGain.CodecLdacToLineOutLeftMuted != gain.CodecLdacToLineOutLeftMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.LdacToLineOutLeft,
                    gain.CodecLdacToLineOutLeft, gain.CodecLdacToLineOutLeftMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.LdacToLineOutLeft} error:{error}");
            }

            if (_opraAudioGain.CodecLdacToAux != gain.CodecLdacToAux
                || _opraAudioGain.CodecLdacToAuxMuted != gain.CodecLdacToAuxMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.LdacToAux,
                    gain.CodecLdacToAux,
                    gain.CodecLdacToAuxMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.LdacToAux} error:{error}");
            }

            if (_opraAudioGain.CodecLdacToOpra != gain.CodecLdacToOpra
                || _opraAudioGain.CodecLdacToOpraMuted != gain.CodecLdacToOpraMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.LdacToOpra,
                    gain.CodecLdacToOpra,
                    gain.CodecLdacToOpraMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.LdacToOpra} error:{error}");
            }

            if (_opraAudioGain.CodecRdacToLineOutRight != gain.CodecRdacToLineOutRight
                || _opraAudioGain.CodecRdacToLineOutRightMuted != gain.CodecRdacToLineOutRightMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.RdacToLineOutRight,
                    gain.CodecRdacToLineOutRight,
                    gain.CodecRdacToLineOutRightMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.RdacToLineOutRight} error:{error}");
            }

            if (_opraAudioGain.CodecRdacToAux != gain.CodecRdacToAux
                || _opraAudioGain.CodecRdacToAuxMuted != gain.CodecRdacToAuxMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.RdacToAux,
                    gain.CodecRdacToAux,
                    gain.CodecRdacToAuxMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.RdacToAux} error:{error}");
            }

            if (_opraAudioGain.CodecRdacToOpra != gain.CodecRdacToOpra
                || _opraAudioGain.CodecRdacToOpraMuted != gain.CodecRdacToOpraMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.RdacToOpra,
                    gain.CodecRdacToOpra,
                    gain.CodecRdacToOpraMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.RdacToOpra} error:{error}");
            }

            if (_opraAudioGain.CodecLpgaToLineOutLeft != gain.CodecLpgaToLineOutLeft
                || _opraAudioGain.CodecLpgaToLineOutLeftMuted != gain.CodecLpgaToLineOutLeftMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.LpgaToLineOutLeft,
                    gain.CodecLpgaToLineOutLeft,
                    gain.CodecLpgaToLineOutLeftMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.LpgaToLineOutLeft} error:{error}");
            }

            if (_opraAudioGain.CodecRpgaToLineOutRight != gain.CodecRpgaToLineOutRight
                || _opraAudioGain.CodecRpgaToLineOutRightMuted != gain.CodecRpgaToLineOutRightMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.RpgaToLineOutRight,
                    gain.CodecRpgaToLineOutRight,
                    gain.CodecRpgaToLineOutRightMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.RpgaToLineOutRight} error:{error}");
            }

            if (_opraAudioGain.CodecLineOutLeft != gain.CodecLineOutLeft
                || _opraAudioGain.CodecLineOutLeftMuted != gain.CodecLineOutLeftMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.LineOutLeft,
                    gain.CodecLineOutLeft,
                    gain.CodecLineOutLeftMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.LineOutLeft} error:{error}");
            }

            if (_opraAudioGain.CodecLineOutRight != gain.CodecLineOutRight
                || _opraAudioGain.CodecLineOutRightMuted != gain.CodecLineOutRightMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.LineOutRight,
                    gain.CodecLineOutRight,
                    gain.CodecLineOutRightMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.LineOutRight} error:{error}");
            }

            if (_opraAudioGain.CodecAuxOutput != gain.CodecAuxOutput
                || _opraAudioGain.CodecAuxOutputMuted != gain.CodecAuxOutputMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.AuxOut,
                    gain.CodecAuxOutput,
                    gain.CodecAuxOutputMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.AuxOut} error:{error}");
            }

            if (_opraAudioGain.CodecOpraOutput != gain.CodecOpraOutput
                || _opraAudioGain.CodecOpraOutputMuted != gain.CodecOpraOutputMuted || initialize)
            {
                var error = await _brivazoAdapter.SetCodecGain((int) OpraCodecGain.OpraOut,
                    gain.CodecOpraOutput,
                    gain.CodecOpraOutputMuted);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{OpraCodecGain.OpraOut} error:{error}");
            }

            //amplifier gains
            if (_opraAudioGain.Max9768AuxSpeaker != gain.Max9768AuxSpeaker || initialize)
            {
                // Amplifier gains carry no mute flag, so only the level is compared and sent.
                var error = await _brivazoAdapter.SetMax9768AuxSpeakerGain(gain.Max9768AuxSpeaker);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{nameof(OpraAudioGain.Max9768AuxSpeaker)} error:{error}");
            }

            if (_opraAudioGain.Max9768OpraSpeaker != gain.Max9768OpraSpeaker || initialize)
            {
                var error = await _brivazoAdapter.SetMax9768OpraSpeakerGain(gain.Max9768OpraSpeaker);

                if (error is not ErrorType.Success)
                    AddToLog(LogLevel.Error, $"Failed to set gain:{nameof(OpraAudioGain.Max9768OpraSpeaker)} error:{error}");
            }

            // The cache takes the caller's object even if some adapter calls failed. A later call
            // compares against the requested values, so a failed gain is resent only when its
            // value changes or initialize is true.
            _opraAudioGain = gain;
            
            // The broadcast happens after the cache update, so listeners receive the same object
            // that later comparisons use.
            await _messageHubService.SendOpraAudioGain(_opraAudioGain);

            return ErrorType.Success;
        }

        /// <summary>
        /// Sends all three voice gains in a single adapter call. The cache is updated only on
        /// success, so on failure _ipbxGain keeps its previous value and the adapter's error is
        /// returned.
        /// </summary>
        public async Task<ErrorType> SetIpbxGain(IpbxGain gain, bool initialize = false)
        {
            if (gain == null)
                return ErrorType.WrongParameter;

            var error = await _brivazoAdapter.SetIpbxVoiceGains(gain.ActiveVoiceTx, gain.ActiveVoiceRx,
                gain.InactiveVoiceRx);
            if (error is not ErrorType.Success)
                return error;
            
            _ipbxGain = gain;
            
            return ErrorType.Success;
        }

        /// <summary>
        /// The requested routes are stored before anything is applied, so GetBrivazoAudioRoutes
        /// returns them even if applying them fails partway through. All codec routes are cleared
        /// and the amplifiers turned off first. Each input is then paired with each of its outputs,
        /// e.g. Input A with Outputs [X, Y] produces AddCodecAudioRoute(A, X) then (A, Y). The
        /// first failing add returns its error and leaves only the routes added before it.
        /// </summary>
        public async Task<ErrorType> SetAudioRouteBrivazo(AudioRouteBrivazo[] routes)
        {
            if (routes == null)
                return ErrorType.WrongParameter;

            _audioRouteBrivazo = routes;

            // If the clear fails, no routes are added and the microphone bias is not resent, but
            // _audioRouteBrivazo has already been replaced.
            var error = await _brivazoAdapter.ClearAllCodecAudioRoutesAndTurnOffAmplifiers();
            if (error is not ErrorType.Success)
                return error;

            foreach (var route in routes)
            {
                var inputRoute = route.Input;
                foreach (var outputRoute in route.Outputs)
                {
                    // A route whose Input is null adds nothing for any of its outputs. The check
                    // sits inside the inner loop, so it runs once per output.
                    if (inputRoute == null)
                        continue;

                    error = await _brivazoAdapter.AddCodecAudioRoute((int) inputRoute, (int) outputRoute);
                    if (error is not ErrorType.Success)
                        return error;
                }
            }

            // The cached bias is resent after rebuilding, and its result is not checked. An empty
            // routes array therefore only clears routes and resends the bias.
            await _brivazoAdapter.SetMicrophoneBiasVoltage(_micBias);

            return ErrorType.Success;
        }

        /// <summary>
        /// Same sequence as SetAudioRouteBrivazo, on the same adapter. Because both setters clear
        /// all codec routes, calling one replaces the hardware routes set by the other, while both
        /// cached route arrays stay as they were last set.
        /// </summary>
        public async Task<ErrorType> SetAudioRouteOpra(AudioRouteOpra[] routes)
        {
            if (routes == null)
                return ErrorType.WrongParameter;

            _audioRouteOpra = routes;

            // A failed clear returns before any route is added, with _audioRouteOpra already
            // updated.
            var error = await _brivazoAdapter.ClearAllCodecAudioRoutesAndTurnOffAmplifiers();
            if (error is not ErrorType.Success)
                return error;

            foreach (var route in routes)
            {
                var inputRoute = route.Input;
                foreach (var outputRoute in route.Outputs)
                {
                    if (inputRoute == null)
                        continue;

                    error = await _brivazoAdapter.AddCodecAudioRoute((int) inputRoute, (int) outputRoute);
                    if (error is not ErrorType.Success)
                        return error;
                }
            }

            // Runs only when every route was added. Its result is not checked.
            await _brivazoAdapter.SetMicrophoneBiasVoltage(_micBias);

            return ErrorType.Success;
        }

        /// <summary>
        /// The value is cached before it is sent, and no range check is made here. The adapter
        /// result is ignored and Success is always returned, and the route setters reuse this
        /// cached value.
        /// </summary>
        public async Task<ErrorType> SetMicBias(int micBiasVoltage)
        {
            _micBias = micBiasVoltage;

            await _brivazoAdapter.SetMicrophoneBiasVoltage(_micBias);

            return ErrorType.Success;
        }

        /// <summary>
        /// Each decode volume is sent only when it is non-null. The selected volume is sent with
        /// its mute flag and a final true; the unselected volume is sent with mute false and a
        /// final false. The encode call always runs with false. No adapter result is checked and
        /// Success is always returned.
        /// </summary>
        public async Task<ErrorType> SetVoipGains(VoipGain gain)
        {
            if (gain.RtpDecodeSelectedVolume != null)
                await _brivazoAdapter.SetChannelRtpDecodeGain(gain.ChannelId, gain.RtpDecodeSelectedVolume,
                    gain.RtpDecodeSelectedVolumeMuted, true);

            if (gain.RtpDecodeUnselectedVolume != null)
                await _brivazoAdapter.SetChannelRtpDecodeGain(gain.ChannelId, gain.RtpDecodeUnselectedVolume, false, false);

            await _brivazoAdapter.SetChannelRtpEncodeGain(gain.ChannelId, false);

            return ErrorType.Success;
        }

        /// <summary>
        /// These getters return the cached fields as they stand, which can be null if the matching
        /// setter was never called.
        /// </summary>
        public Task<AudioRouteBrivazo[]> GetBrivazoAudioRoutes()
        {
            return Task.FromResult(_audioRouteBrivazo);
        }

        public Task<AudioRouteOpra[]> GetOpraAudioRoutes()
        {
            return Task.FromResult(_audioRouteOpra);
        }

        /// <summary>
        /// Returns _brivazoAudioGain, which is a different field from the _opraAudioGain written by
        /// SetOpraAudioGain.
        /// </summary>
        public Task<BrivazoAudioGain> GetAudioGains()
        {
            return Task.FromResult(_brivazoAudioGain);
        }

        public Task<IpbxGain> GetIpbxGains()
        {
            return Task.FromResult(_ipbxGain);
        }

        public Task<LedStatus> GetOutputLed()
        {
            return Task.FromResult(_ledStatus);
        }

        public Task<OutputStatus> GetOutputGpio()
        {
            return Task.FromResult(_outputStatus);
        }

        public Task<int> GetMicBias()
        {
            return Task.FromResult(_micBias);
        }

        public Task<AudioLevel> GetAudioLevels()
        {
            return Task.FromResult(_audioLevel);
        }

        /// <summary>
        /// Chooses the source service by file type and copies its list into a new array. Any other
        /// type yields an empty array rather than null.
        /// </summary>
        public AlarmFile[] GetAlarmFiles(DownloadService.Dtos.AudioFileType type)
        {
            if (type == DownloadService.Dtos.AudioFileType.RemoteAlarm)
                return _remoteAlarmService.GetAlarmFiles().ToArray();

            if (type == DownloadService.Dtos.AudioFileType.Alarm)
                return _alarmService.GetAlarmFiles().ToArray();

            return Array.Empty<AlarmFile>();
        }

        /// <summary>
        /// Wraps the requested file in a new RemoteAlarmInfo and queues it with the remote alarm
        /// service. The name, volumes and uploaded-file id are fixed values, and the file's
        /// settings fill in the rest.
        /// </summary>
        public async Task<bool> PlayRemoteAlarmFile(AlarmFile alarmFile)
        {
            // The whole alarm file is written to the log as indented JSON before anything else is
            // done.
            AddToLog(LogLevel.Info, "Remote alarm File: " + JsonConvert.SerializeObject(alarmFile, Formatting.Indented));
            //get file size
            string filePath = "./Audio/Files/Alarms/" + alarmFile.FileName;
            // The relative path is resolved against the process's current working directory, so
            // the size lookup depends on where the process was started.
            var fileInfo = new FileInfo(filePath);
            // This size is used when the file is not found, so UploadedFileSize always carries a
            // value.
            long fileSizeInBytes = 3000000;
            if (fileInfo.Exists)
                fileSizeInBytes = fileInfo.Length;

            // A new Guid is created on every call, so each playback is a separate alert instance
            // even for the same file. Seconds become milliseconds, e.g. an InitialDelayInSeconds
            // of 2 becomes an InitialDelayInMs of 2000. RepeatCount is set on both the outer and
            // the inner object.
            var alarm = new RemoteAlarmInfo(_initInfo.OpId)
            {
                AlertInstanceId = Guid.NewGuid(),
                RepeatCount = alarmFile.RepeatCount,
                ChannelAlarmInfo = new AlarmInfo
                {
                    Id = alarmFile.Id,
                    Name = "Test Remote Alarm",
                    SpeakerVolume = 50,
                    SystemVolume = 50,
                    InitialDelayInMs = alarmFile.InitialDelayInSeconds * 1000,
                    RepeatCount = alarmFile.RepeatCount,
                    RepeatDelayInMs = alarmFile.RepeatDelayInSeconds * 1000,
                    OriginalFilename = alarmFile.FileName,
                    SaveFilename = alarmFile.FileName,
                    UploadedFileId = -1,
                    UploadedFileSize = fileSizeInBytes,
                    IsAlarmOnChannelOne = alarmFile.IsAlarmOnChannelOne,
                    IsAlarmOnChannelTwo = alarmFile.IsAlarmOnChannelTwo
                }
            };

            // The result is whatever the remote alarm service reports for AddAlarm.
            return await _remoteAlarmService.AddAlarm(alarm);
        }

        /// <summary>
        /// Stopping is done by resetting the remote alarm service, and its result is passed back
        /// unchanged.
        /// </summary>
        public async Task<bool> StopRemoteAlarmFile()
        {
            return await _remoteAlarmService.Reset();
        }

        /// <summary>
        /// Builds the version data from the entry assembly, the vocal SDK and the OS image. Board
        /// details are added only when _boardInfo is set; otherwise BoardId, BoardName and IsOpra
        /// keep their defaults.
        /// </summary>
        public async Task<AppVersion> GetAppVersion()
        {
            // GetEntryAssembly can return null, and in that case App stays null instead of
            // throwing.
            var assemblyVersion = Assembly.GetEntryAssembly()?.GetName().Version;

            var appVersion = new AppVersion
            {
                App = assemblyVersion?.ToString(),
                Sdk = _brivazoAdapter.GetVocalSdkVersion(),
                Image = await _systemAdapter.GetOsVersion()
            };

            if (_boardInfo != null)
            {
                appVersion.BoardId = _boardInfo.Id;
                appVersion.BoardName = _boardInfo.Name;
                appVersion.IsOpra = _boardInfo.IsOpra;
            }

            return appVersion;
        }

        /// <summary>
        /// Takes a snapshot of the adapter's SIP resources, copying each one index for index into a
        /// ChannelInfo. DisplayName becomes Name, and later changes to the resources do not affect
        /// the returned array.
        /// </summary>
        public Task<ChannelInfo[]> GetChannels()
        {
            var sipResources = _brivazoAdapter.GetSipResources();
            // The array is sized from Count read once, and the same list is indexed in the loop
            // below.
            var channelsInfo = new ChannelInfo[sipResources.Count];

            for (int i = 0; i < sipResources.Count; i++)
            {
                channelsInfo[i] = new ChannelInfo
                {
                    Id = sipResources[i].ChannelId,
                    IsSelected = sipResources[i].IsSelected,
                    SelectedVolumeLevel = sipResources[i].SelectedVolumeLevel,
                    IsSelectedVolumeMuted = sipResources[i].IsSelectedVolumeMuted,
                    UnselectedVolumeLevel = sipResources[i].UnselectedVolumeLevel,
                    IsUnselectedVolumeMuted = sipResources[i].IsUnselectedVolumeMuted,
                    ConferenceAddress = sipResources[i].ConferenceAddress,
                    IsInConference = sipResources[i].IsInConference,
                    Name = sipResources[i].DisplayName
                };
            }

            return Task.FromResult(channelsInfo);
        }

        /// <summary>
        /// If GetSipChannelsStatus returns null, this method returns null rather than an empty
        /// array.
        /// </summary>
        public SipStatus[] GetSipChannelsStatusArray()
        {
            return GetSipChannelsStatus()?.ToArray();
        }
    }
}
