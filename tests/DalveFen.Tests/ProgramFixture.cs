using DalveFen.Infrastructure.Vocal;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace DalveFen.Tests;

/// <summary>
/// The program as it starts (Program.cs: its DI, appsettings.json, Artemis Connect() after start) on an in-process test server,
/// shared by the "Board" collection. Started on first use of Services, Server or CreateClient().
/// Settings over appsettings.json: Artemis at a closed loopback port (Connect() fails cleanly, no restart timer), the local settings,
/// variables and CA certificate files and the alert audio folder in a temp dir, ALSA device "null".
/// For other settings (e.g. the Artemis stand-in), derive and override ArtemisServiceUrl or Settings().
/// </summary>
public class ProgramFixture : WebApplicationFactory<Program>
{
    public string TempDir { get; } = Directory.CreateTempSubdirectory("dalvefen-tests-").FullName;
    public string LocalSettingsPath => Path.Combine(TempDir, "appsettings.local.json");
    public string VariablesPath => Path.Combine(TempDir, "variables.json");
    public string CaCertificatePath => Path.Combine(TempDir, "customer-ca.crt");
    public string AudioDirectory => TempDir + "/";

    private static readonly List<ProgramFixture> Running = new();

    /// <summary>
    /// The running programs release the board (un-initialized, as on stopping) before another program or adapter takes it
    /// in this process: their timers would otherwise go on driving its LEDs, and a new VocalWrapper clears the static
    /// callback that a running SDK calls.
    /// </summary>
    public static void ReleaseBoard()
    {
        lock (Running)
            Board.Release(() => Running.ForEach(p => p.Services.GetRequiredService<IBrivazoAdapter>().UnInitialize().Wait()));
    }

    public virtual string ArtemisServiceUrl => "http://127.0.0.1:5999";
    public virtual string ArtemisApiKey => "artemis-stub-key";

    protected virtual Dictionary<string, string> Settings() => new()
    {
        ["LocalSettings:FilePath"] = LocalSettingsPath,
        ["LocalSettings:VariablesPath"] = VariablesPath,
        ["System:CustomerCaCertificateFilePath"] = CaCertificatePath,
        ["System:Audio:AlertAudioDirectory"] = AudioDirectory,
        ["System:Audio:AlsaDevice"] = "null",
        ["System:MaxRestartCount"] = "0",
        ["System:EnableNetworkInterfaceResetOnFailure"] = "false",
        ["Debug:RecordingFileTempDirectory"] = Path.Combine(TempDir, "recordings") + "/",
    };

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // the Artemis section lives in the local settings file, as the web interface writes it there
        File.WriteAllText(LocalSettingsPath, $"{{\"Artemis\":{{\"ServiceUrl\":\"{ArtemisServiceUrl}\",\"ApiKey\":\"{ArtemisApiKey}\"}}}}");
        ReleaseBoard();
        lock (Running) Running.Add(this);
        builder.UseEnvironment("Production");
        foreach (var (key, value) in Settings())
            builder.UseSetting(key, value);
    }

    protected override void Dispose(bool disposing)
    {
        lock (Running) Running.Remove(this);
        base.Dispose(disposing);
        try { Directory.Delete(TempDir, true); } catch (IOException) { }
    }
}
