namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public enum RecordingChannelType
    {
        Undefined,
        Ata,
        Agc,
        Lec
    }
}
