namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public enum MicBiasVoltage
    {
        None,
        V1p8,
        V2p2,
        V3p0
    }
}
