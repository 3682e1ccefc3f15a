namespace DalveFen.Core.Services.MessageService.Dtos;

public enum Trigger
{
}
