/*
 * Contract for reporting tester state to connected clients. The hub calls ClientConnected and
 * ClientDisconnected for each connection, and IsAnyWebClientConnected lets callers check whether
 * anyone is listening. Each Send method takes one piece of device state and returns a Task<bool>.
 * That state may be a button, hook or PTT flag, a volume, LED or output status, a gain set, an
 * audio level, or SIP channel data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using DalveFen.Tester.Core.Services.Dtos;

namespace DalveFen.Tester.Core.Services.MessageHubService
{
    public interface IMessageHubService
    {
        /// <summary>
        /// Interface members are public by default, so the explicit public modifier on these two
        /// methods changes nothing.
        /// </summary>
        public void ClientConnected(HubCallerContext context);
        public void ClientDisconnected(HubCallerContext context);
        bool IsAnyWebClientConnected();

        Task<bool> SendBrivazoSelectedVolume(int value);
        Task<bool> SendBrivazoUnselectedVolume(int value);

        Task<bool> SendBrivazoSelectedButtonStatus(bool status);
        Task<bool> SendBrivazoUnselectedButtonStatus(bool status);
        Task<bool> SendBrivazoFootPedalStatus(bool status);
        Task<bool> SendBrivazoFootPedalPttStatus(bool status);
        Task<bool> SendBrivazoAuxPttStatus(bool status);
        Task<bool> SendBrivazoPrimaryHandsetPttStatus(bool status);
        Task<bool> SendBrivazoSecondaryHandsetPttStatus(bool status);
        Task<bool> SendBrivazoPrimaryHandsetHookStatus(bool status);
        Task<bool> SendBrivazoSecondaryHandsetHookStatus(bool status);

        Task<bool> SendBrivazoLedStatus(LedStatus status);
        Task<bool> SendBrivazoOutputStatus(OutputStatus status);

        Task<bool> SendBrivazoAudioGain(BrivazoAudioGain gain);
        Task<bool> SendOpraAudioGain(OpraAudioGain gain);

        Task<bool> SendBrivazoAudioPowerLevel(AudioLevel level);

        /// <summary>
        /// Channel status arrives as a List of SipStatus, while channel info arrives as an array of
        /// ChannelInfo.
        /// </summary>
        Task<bool> SendBrivazoSipChannelsStatus(List<SipStatus> sipChannelStatusList);
        Task<bool> SendBrivazoSipChannelsInfo(ChannelInfo[] sipChannelInfoList);

        Task<bool> SendBrivazoLcdUpButtonStatus(bool status);
        Task<bool> SendBrivazoLcdCenterButtonStatus(bool status);
        Task<bool> SendBrivazoLcdDownButtonStatus(bool status);

        Task<bool> SendOpraRemoteAlarmStatus(bool isPlaying);
        Task<bool> SendOpraAuxVolume(int value);

        /// <summary>
        /// Opra output status uses the same OutputStatus type that SendBrivazoOutputStatus takes.
        /// </summary>
        Task<bool> SendOpraOutputStatus(OutputStatus status);
        Task<bool> SendOpraAuxButtonStatus(bool status);
        Task<bool> SendOpraSwitchStatus(bool status);
        Task<bool> SendOpraInput1Status(bool status);
        Task<bool> SendOpraInput2Status(bool status);
    }
}
