/*
 * AutoMapper profile turning a RemoteAlarmInfo into a RemoteChannelAlertInfo. Instance id and
 * playing flag are copied directly. Id and Name are copied only when the channel alarm and that
 * value aren't null; otherwise the destination keeps its own value.
 */
using AutoMapper;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Core.Services.RemoteAlarmService.Dtos;

namespace DalveFen.Core.Services.RemoteAlarmService.Mappers
{
    public class Mapper : Profile
    {
        public Mapper()
        {
            CreateMap<RemoteAlarmInfo, RemoteChannelAlertInfo>()
                .ForMember(dto => dto.Id, opt =>
                {
                    opt.Condition(info => info.ChannelAlarmInfo?.Id != null);
                    opt.MapFrom(info => info.ChannelAlarmInfo.Id);
                })
                .ForMember(dto => dto.InstanceId, opt => opt.MapFrom(info => info.AlertInstanceId))
                .ForMember(dto => dto.IsPlaying, opt => opt.MapFrom(info => info.IsPlaying))
                .ForMember(dto => dto.Name, opt =>
                {
                    opt.Condition(info => info.ChannelAlarmInfo?.Name != null);
                    opt.MapFrom(info => info.ChannelAlarmInfo.Name);
                })
                .IgnoreAllPropertiesWithAnInaccessibleSetter();

        }
    }
}
