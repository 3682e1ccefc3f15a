using NLog;
using DalveFen.Core.Services.MessageService.Dtos;

namespace DalveFen.Core.Services.BrivazoService
{
    public partial class BrivazoService : IBrivazoService
    {
        /// <summary>
        /// handle OP resources transitions
        /// </summary>
        private async Task HandleOpTransitions(List<Transition> transitions)
        {
            await ProcessTransitions(transitions);
        }

        /// <summary>
        /// handle OP resource volume change
        /// </summary>
        private async Task HandleOpResourceVolume(VolumeInfo volumeInfo)
        {
            var info = _initInfo?.SipServerInfos.FirstOrDefault(si => si.OpResourceId == volumeInfo.OpResourceId);
            if (info == null)
            {
                AddToLog(LogLevel.Error, $"Cannot change volume of OP resource {volumeInfo.OpResourceId}");
                return;
            }
            var isSelected = volumeInfo.TypeId == VolumeType.ResourceActive;
            await _brivazoAdapter.SetChannelRtpDecodeGain(info.ChannelId, volumeInfo.Level, volumeInfo.IsMuted, isSelected);
            AddToLog(LogLevel.Info, $"Resource volume changed [OP]. channel:{info.ChannelId}, selected:{isSelected}, volume:{volumeInfo.Level}, muted:{volumeInfo.IsMuted}");
            await _messageHubService.SendBrivazoSipChannelsInfo(await GetChannels());
        }
    }
}
