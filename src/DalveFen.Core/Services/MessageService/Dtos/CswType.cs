namespace DalveFen.Core.Services.MessageService.Dtos;

public enum CswType
{
    Handset,
    Headset
}
