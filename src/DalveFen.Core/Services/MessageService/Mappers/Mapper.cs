/*
 * AutoMapper profile that copies the remote-alert messages into RemoteAlert. Only OpId is
 * configured here; the other members are matched by name.
 */
using AutoMapper;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Core.Services.MessageService.Messages;

namespace DalveFen.Core.Services.MessageService.Mappers
{
    public class Mapper : Profile
    {
        public Mapper()
        {
            CreateMap<StartRemoteAlert, RemoteAlert>()
                .ForMember(dto => dto.OpId, opt =>
                {
                    // When OpId is null the member is skipped, so the destination keeps its
                    // current value, which is 0 on a fresh RemoteAlert.
                    opt.Condition(msg => msg.OpId.HasValue);
                    opt.MapFrom(msg => msg.OpId);
                })
                .IgnoreAllPropertiesWithAnInaccessibleSetter();

            CreateMap<StopRemoteAlert, RemoteAlert>()
                .ForMember(dto => dto.OpId, opt =>
                {
                    // Here OpId is copied only when From is non-null, and the OpId value itself is
                    // not checked.
                    opt.Condition(msg => msg.From != null);
                    opt.MapFrom(msg => msg.OpId);
                })
                .IgnoreAllPropertiesWithAnInaccessibleSetter();
        }
    }
}
