namespace DalveFen.Core.Services.MessageService.Dtos;

public enum PttType
{
    Handset,
    Headset,
    AuxAudio,
    External
}
