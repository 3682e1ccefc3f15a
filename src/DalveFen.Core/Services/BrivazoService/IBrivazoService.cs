using DalveFen.Core.Services.DownloadService.Dtos;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Tester.Core.Services.Dtos;

namespace DalveFen.Core.Services.BrivazoService;

public interface IBrivazoService
{
    Task<bool> Initialize(InitInfo info);
    Task<bool> UnInitialize();
    Task<AppVersion> GetAppVersion();
    Task<DebugInfo> GetDebugInfo();
    Task<bool> UpdateDebugInfo(DebugInfo info);
    Task<ErrorType> SetBrivazoAudioGain(BrivazoAudioGain gain, bool initialize = false);
    Task<ErrorType> SetOpraAudioGain(OpraAudioGain gain, bool initialize = false);
    Task<ErrorType> SetIpbxGain(IpbxGain gain, bool initialize = false);
    Task<ErrorType> SetAudioRouteBrivazo(AudioRouteBrivazo[] routes);
    Task<ErrorType> SetAudioRouteOpra(AudioRouteOpra[] routes);
    Task<ErrorType> SetMicBias(int micBiasVoltage);
    Task<ErrorType> SetVoipGains(VoipGain gain);
    Task<ErrorType> SetOutputGpio(OutputStatus status);
    Task<ErrorType> SetOutputLed(LedStatus status);
    Task<AudioRouteBrivazo[]> GetBrivazoAudioRoutes();
    Task<AudioRouteOpra[]> GetOpraAudioRoutes();
    Task<BrivazoAudioGain> GetAudioGains();
    Task<IpbxGain> GetIpbxGains();
    Task<LedStatus> GetOutputLed();
    Task<OutputStatus> GetOutputGpio();
    Task<int> GetMicBias();
    Task<AudioLevel> GetAudioLevels();
    AlarmFile[] GetAlarmFiles(AudioFileType type);
    Task<bool> PlayRemoteAlarmFile(AlarmFile alarmFile);
    Task<bool> StopRemoteAlarmFile();
    Task<ChannelInfo[]> GetChannels();
    SipStatus[] GetSipChannelsStatusArray();
    Task<ErrorType> DialConference(int channelId);
    Task<ErrorType> HangupConference(int channelId);
    Task<ErrorType> SetChannelSelected(int channelId);
    Task<ErrorType> SetChannelUnselected(int channelId);
    void StartDebugTimer(int intervalInSeconds);
    void StopDebugTimer();
}
