namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public enum ChannelState
    {
        Invalid,
        Idle,
        Connecting,
        Connected,
        Hangup
    }
}
