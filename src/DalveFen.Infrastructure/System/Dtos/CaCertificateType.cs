namespace DalveFen.Infrastructure.System.Dtos
{
    public enum CaCertificateType
    {
        NonGdCertificate,
        CustomerCaCertificate
    }
}
