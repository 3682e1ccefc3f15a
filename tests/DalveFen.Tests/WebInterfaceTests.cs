using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using DalveFen.Core.Services.BrivazoService;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Tester.Core.Services.Dtos;
using DalveFen.WebInterface.Controllers.Dtos;
using DalveFen.WebInterface.Extensions;
using JWT.Algorithms;
using JWT.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DalveFen.Tests;

/// <summary>The local web API through the real host: login, the token check, settings, debug settings, CA certificate.</summary>
[Collection("Board")]
public class WebInterfaceTests(ProgramFixture program)
{
    private async Task<HttpResponseMessage> Login(string username, string password) =>
        await program.CreateClient().PostAsJsonAsync("api/v1/authenticate/login", new { username, password });

    private async Task<HttpClient> LoggedInClient()
    {
        var token = JsonNode.Parse(await (await Login("admin", "admin")).Content.ReadAsStringAsync())!["token"]!.GetValue<string>();
        var client = program.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    [Fact]
    public async Task LoginGivesTokenOnlyForTheRightPassword()
    {
        var ok = await Login("admin", "admin");
        Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
        Assert.StartsWith("ey", JsonNode.Parse(await ok.Content.ReadAsStringAsync())!["token"]!.GetValue<string>());
        Assert.Equal(HttpStatusCode.Unauthorized, (await Login("admin", "wrong")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Login("admin", "")).StatusCode);
    }

    [Fact]
    public async Task AuthorizedRouteNeedsAValidUnexpiredToken()
    {
        const string route = "api/v1/settings/ca-certificate";
        var client = program.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(route)).StatusCode);

        string Token(RSA key, int hours) => JwtBuilder.Create().WithAlgorithm(new RS256Algorithm(key, key))
            .AddClaim("exp", DateTimeOffset.UtcNow.AddHours(hours).ToUnixTimeSeconds()).Encode();
        var configuredKey = RSA.Create();
        configuredKey.FromXmlString(program.Services.GetRequiredService<IConfiguration>()["WebInterface:RsaKeyXml"]);
        foreach (var badToken in new[] { Token(RSA.Create(2048), 1), Token(configuredKey, -1) })
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", badToken);
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(route)).StatusCode);
        }

        Assert.Equal(HttpStatusCode.OK, (await (await LoggedInClient()).GetAsync(route)).StatusCode);

        // without a readable session timeout, a login still gives a token that is valid for a while
        var configuration = program.Services.GetRequiredService<IConfiguration>();
        configuration["WebInterface:SessionTimeoutInHours"] = "eight";
        try { Assert.Equal(HttpStatusCode.OK, (await (await LoggedInClient()).GetAsync(route)).StatusCode); }
        finally { configuration["WebInterface:SessionTimeoutInHours"] = "8"; }
    }

    [Fact]
    public async Task AppSettingsAreWrittenToTheLocalSettingsFileAndReadBack()
    {
        var client = await LoggedInClient();
        var put = await client.PutAsJsonAsync("api/v1/settings/app-settings", new SettingsDto
        {
            ArtemisServerUrl = program.ArtemisServiceUrl, ArtemisServerApiKey = program.ArtemisApiKey,
            AdminIpAddress = "127.0.0.9", DebugLogLevel = "Debug", AppMode = AppModes.Admin
        });
        Assert.Equal(HttpStatusCode.OK, put.StatusCode);
        var file = JsonNode.Parse(File.ReadAllText(program.LocalSettingsPath))!;
        Assert.Equal("127.0.0.9", file["Debug"]!["AllowedIpAddress"]!.GetValue<string>());
        Assert.StartsWith("<RSAKeyValue>", file["WebInterface"]!["RsaKeyXml"]!.GetValue<string>());

        JsonNode settings = null;
        for (var i = 0; i < 50 && settings?["debugLogLevel"]?.GetValue<string>() != "Debug"; i++, await Task.Delay(100))
            settings = JsonNode.Parse(await client.GetStringAsync("api/v1/settings/app-settings"));
        Assert.Equal("Debug", settings!["debugLogLevel"]!.GetValue<string>());
        Assert.Equal("127.0.0.9", settings["adminIpAddress"]!.GetValue<string>());
        Assert.Equal(program.ArtemisServiceUrl, settings["artemisServerUrl"]!.GetValue<string>());

        // settings that cannot be saved are refused, and the saved ones stay readable
        var badIp = await client.PutAsJsonAsync("api/v1/settings/app-settings", new SettingsDto
        {
            ArtemisServerUrl = program.ArtemisServiceUrl, ArtemisServerApiKey = program.ArtemisApiKey, AdminIpAddress = "10.0.0.300", AppMode = AppModes.Admin
        });
        Assert.Equal(HttpStatusCode.BadRequest, badIp.StatusCode);
        var noUrl = await client.PutAsJsonAsync("api/v1/settings/app-settings", new SettingsDto { ArtemisServerApiKey = "key", AppMode = AppModes.Production });
        Assert.Equal(HttpStatusCode.InternalServerError, noUrl.StatusCode);
        Assert.Equal("127.0.0.9", JsonNode.Parse(File.ReadAllText(program.LocalSettingsPath))!["Debug"]!["AllowedIpAddress"]!.GetValue<string>());
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/v1/settings/app-settings")).StatusCode);
    }

    [Fact]
    public async Task DebugSettingsSwitchTheSampleRecordingOnTheBoard()
    {
        var brivazoService = program.Services.GetRequiredService<IBrivazoService>();
        var initInfo = new InitInfo();
        Assert.True(await brivazoService.Initialize(initInfo));
        Assert.Equal("0", Board.Command("get-cfg voip_agc_sample_record_enable"));

        var client = await LoggedInClient();
        await client.PutAsJsonAsync("api/v1/settings/debug-settings", new DebugDto { IsAgcSampleRecordingEnabled = true });
        var debug = JsonNode.Parse(await client.GetStringAsync("api/v1/settings/debug-settings"))!;
        Assert.True(debug["isAgcSampleRecordingEnabled"]!.GetValue<bool>());

        // the board takes the debug settings at its next initialization
        await brivazoService.UnInitialize();
        Assert.True(await brivazoService.Initialize(initInfo));
        Assert.Equal("1", Board.Command("get-cfg voip_agc_sample_record_enable"));
        await brivazoService.UnInitialize();
    }

    [Fact]
    public async Task CaCertificateIsWrittenAndReadThenTheDeviceReboots()
    {
        var rebootsBefore = Logged("reboot");
        const string certificate = "-----BEGIN CERTIFICATE-----\nMIIBtest\n-----END CERTIFICATE-----\n";

        var client = await LoggedInClient();
        await client.PutAsJsonAsync("api/v1/settings/ca-certificate", new CaCertificateDto { CaCertificateContent = certificate });

        Assert.Equal(certificate, File.ReadAllText(program.CaCertificatePath));
        var read = JsonNode.Parse(await client.GetStringAsync("api/v1/settings/ca-certificate"))!;
        Assert.Equal(certificate, read["caCertificateContent"]!.GetValue<string>());
        Assert.Equal(rebootsBefore + 1, Logged("reboot"));

        await client.PutAsJsonAsync("api/v1/settings/ca-certificate", new CaCertificateDto { CaCertificateContent = "", DeleteCaCertificate = true });

        Assert.False(File.Exists(program.CaCertificatePath));
        read = JsonNode.Parse(await client.GetStringAsync("api/v1/settings/ca-certificate"))!;
        Assert.Equal("", read["caCertificateContent"]!.GetValue<string>());
    }

    private static int Logged(string command) =>
        File.Exists(Board.CommandsLog) ? File.ReadLines(Board.CommandsLog).Count(l => l.StartsWith(command + " ")) : 0;

    [Theory]
    [InlineData("reboot", "reboot")]
    [InlineData("shutdown", "poweroff")]
    public async Task RebootAndShutdownReleaseTheBoardAndIssueTheOsCommand(string route, string command)
    {
        var brivazoService = program.Services.GetRequiredService<IBrivazoService>();
        Assert.True(await brivazoService.Initialize(new InitInfo()));
        var before = Logged(command);

        var response = await (await LoggedInClient()).PostAsync($"api/v1/authenticate/{route}", null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.StartsWith("{\"started\":0", Board.Command("state"));
        Assert.Equal(before + 1, Logged(command));
    }

    [Fact]
    public async Task UpdateAppRunsTheUploadedPackageThenReboots()
    {
        var package = Path.Combine(RepoRoot(), "stubs", "artemis", "data", "updates", "BRIVAZO", "dalvefen.zip");
        var reboots = Logged("reboot");
        if (Directory.Exists("/tmp/dalvefen")) Directory.Delete("/tmp/dalvefen", true);

        var client = await LoggedInClient();
        var response = await client.PostAsync("api/v1/settings/update-app", new ByteArrayContent(File.ReadAllBytes(package)));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.True(File.Exists("/tmp/dalvefen/version.txt"));   // the package was unpacked for its update script
        Assert.Equal(reboots + 1, Logged("reboot"));
        Assert.Equal("true", await (await client.PutAsync("api/v1/settings/update-os", null)).Content.ReadAsStringAsync());
    }

    [Fact]
    public void AudioRoutesConvertBetweenTheWebFormAndTheBoardRoutes()
    {
        var dto = new AudioRouteDto();
        dto.AuxInput.GainAmplifierRightOut = true;
        dto.LineInLeftInput.PrimaryHandsetOut = true;
        dto.LineInLeftInput.SelectedSpeakerOut = true;
        dto.GainAmplifierRightInput.LineOut = true;

        var routes = dto.GetAudioRouteRequest();
        Assert.Equal(new InputRouteBrivazo?[] { InputRouteBrivazo.AuxInput, InputRouteBrivazo.LineInLeft, InputRouteBrivazo.GainAmplifierRight },
            routes.Select(r => r.Input));
        Assert.Equal(new[] { OutputRouteBrivazo.PrimaryHandset, OutputRouteBrivazo.SelectedSpeaker }, routes[1].Outputs);

        var back = routes.GetAudioRouteResponse();
        Assert.Equal(System.Text.Json.JsonSerializer.Serialize(dto), System.Text.Json.JsonSerializer.Serialize(back));
    }

    private static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir!.FullName, "DalveFen.sln"))) dir = dir.Parent;
        return dir.FullName;
    }
}
