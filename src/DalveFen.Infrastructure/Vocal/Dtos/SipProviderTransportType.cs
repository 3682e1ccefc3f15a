namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public enum SipProviderTransportType
    {
        Udp
    }
}
