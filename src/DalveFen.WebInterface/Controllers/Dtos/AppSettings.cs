namespace DalveFen.WebInterface.Controllers.Dtos;

public class AppSettings
{
    public Artemis Artemis { get; set; }
    public Debug Debug { get; set; }
    public WebInterface WebInterface { get; set; }
    public LocalSettings LocalSettings { get; set; }
}

public class Artemis
{
    public string ServiceUrl { get; set; }
    public string ApiKey { get; set; }
}

public class Debug
{
    public string AllowedIpAddress { get; set; }
    public string LogLevel { get; set; }
}

public class WebInterface
{
    public string JwtSecret { get; set; }
    public string RsaKeyXml { get; set; }
}

public class LocalSettings
{
    public string FilePath { get; set; }
}
