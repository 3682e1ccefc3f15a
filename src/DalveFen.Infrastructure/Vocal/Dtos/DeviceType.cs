namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public enum DeviceType
    {
        Audio
    }
}
