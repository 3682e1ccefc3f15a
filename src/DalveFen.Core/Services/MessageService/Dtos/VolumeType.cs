namespace DalveFen.Core.Services.MessageService.Dtos;

public enum VolumeType
{
    MasterActive,
    MasterInactive,
    ResourceActive,
    ResourceInactive
}
