namespace DalveFen.WebInterface.Controllers.Dtos;

public class CaCertificateDto
{
    public string CaCertificateContent { get; set; }
    public bool DeleteCaCertificate { get; set; }
}
