namespace DalveFen.Core.Services.MessageService.Dtos;

public enum VolumeReason
{
    Knob,
    AlertStart,
    AlertStop
}
