#if WEB_INTERFACE_BUILDS
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using AutoMapper;
using DalveFen.Core.Services.Artemis;
using DalveFen.Core.Services.ConfigService;
using DalveFen.Core.Services.MessageService;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.Vocal;
using DalveFen.Logger.Core.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DalveFen.Tests;

/// <summary>The Artemis stand-in (stubs/artemis) run on a free loopback port for the tests of one class.</summary>
public sealed class ArtemisStandIn : IDisposable
{
    private static readonly string Root = FindRoot();
    private readonly Process _process;
    private readonly HttpClient _client;

    public string Url { get; }
    public JsonNode Brivazo { get; } = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "stubs/artemis/data/brivazo.json")));
    public JsonNode Opra { get; } = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "stubs/artemis/data/opra.json")));

    public ArtemisStandIn()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        // built with the solution; the newest build of any configuration
        var dll = Directory.GetFiles(Path.Combine(Root, "stubs/artemis/bin"), "Artemis.Stub.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        var info = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
        foreach (var arg in new[] { dll, "--Urls", Url })
            info.ArgumentList.Add(arg);
        _process = Process.Start(info)!;
        _process.OutputDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _client = new HttpClient { BaseAddress = new Uri(Url) };
        Until(async () => (await _client.GetAsync("tester/log")).IsSuccessStatusCode).Wait();
    }

    public async Task<JsonNode> Log() => JsonNode.Parse(await _client.GetStringAsync("tester/log"))!;

    public async Task Send(string group, object message) =>
        (await _client.PostAsJsonAsync($"tester/send?group={group}", message)).EnsureSuccessStatusCode();

    public static async Task Until(Func<Task<bool>> condition, int seconds = 20)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            try { if (await condition()) return; }
            catch (HttpRequestException) { }
            if (DateTime.UtcNow > end) throw new TimeoutException("condition not met in time");
            await Task.Delay(200);
        }
    }

    public void Dispose()
    {
        _process.Kill(true);
        _process.WaitForExit();
        _client.Dispose();
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir!.FullName, "DalveFen.sln"))) dir = dir.Parent;
        return dir.FullName;
    }
}

/// <summary>The core services against the Artemis stand-in: the Opra board's remote alerts and the configuration mapping.</summary>
[Collection("Board")]
public class CoreServicesTests(ProgramFixture program, ArtemisStandIn artemis) : IClassFixture<ArtemisStandIn>
{
    private class OpraProgram(string artemisUrl) : ProgramFixture
    {
        public override string ArtemisServiceUrl => artemisUrl;
    }

    [Fact]
    public async Task RemoteAlertOnOpraDrivesRelayAndSendsOpraState()
    {
        var opraId = artemis.Opra["id"]!.GetValue<int>();
        var alertId = artemis.Opra["alerts"]![0]!["id"]!.GetValue<int>();
        // one board: the shared program's failed start-up (SDK started for the error blink) is shut down first
        await program.Services.GetRequiredService<IArtemisService>().Connect();
        await program.Services.GetRequiredService<IBrivazoAdapter>().UnInitialize();
        Environment.SetEnvironmentVariable("BOARD_ID", "12");
        using var opra = new OpraProgram(artemis.Url);
        try
        {
            _ = opra.Services; // the program starts and connects to Artemis
            await ArtemisStandIn.Until(async () => (await artemis.Log())["statuses"]!.AsArray().Count > 0);
        }
        finally
        {
            Environment.SetEnvironmentVariable("BOARD_ID", null);
        }

        var instanceId = Guid.NewGuid();
        await artemis.Send($"client.id.{opraId}", new { typeId = "StartRemoteAlert", from = "client.id.9", opId = 9, alertInstanceId = instanceId, alertId, channelId = 1, isRelay1Closed = true });
        await ArtemisStandIn.Until(() => Task.FromResult(Board.Command("get-control 2071") == "1"));
        await ArtemisStandIn.Until(async () => (await OpraStates()).Any(s => s["isRelay1Closed"]!.GetValue<bool>() &&
            s["channel1Alerts"]!.AsArray().Any(a => a!["instanceId"]!.GetValue<Guid>() == instanceId && a["id"]!.GetValue<int>() == alertId)));

        await artemis.Send($"client.id.{opraId}", new { typeId = "StopRemoteAlert", from = "client.id.9", opId = 9, alertInstanceId = instanceId });
        await ArtemisStandIn.Until(() => Task.FromResult(Board.Command("get-control 2071") == "0"));
        await ArtemisStandIn.Until(async () => (await OpraStates()).Last() is var last && !last["isRelay1Closed"]!.GetValue<bool>() &&
            last["channel1Alerts"]!.AsArray().Count == 0);

        await opra.Services.GetRequiredService<IMessageService>().Disconnect();
    }

    [Fact]
    public async Task ConfigServiceMapsArtemisConfigurationIntoInitInfo()
    {
        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Artemis:ServiceUrl"] = artemis.Url,
            ["Artemis:ApiKey"] = program.ArtemisApiKey
        }).Build();
        var configService = new ConfigService(settings, program.Services.GetRequiredService<ILoggingService>(),
            program.Services.GetRequiredService<IMapper>(), program.Services.GetRequiredService<ISystemAdapter>());

        var info = await configService.GetConfig();

        var brivazo = artemis.Brivazo;
        var resources = brivazo["op"]!["resources"]!.AsArray();
        Assert.Equal(brivazo["id"]!.GetValue<int>(), info.BrivazoId);
        Assert.Equal(brivazo["op"]!["id"]!.GetValue<int>(), info.OpId);
        Assert.Equal(brivazo["op"]!["muteActiveVolumeOnHandsetOffHook"]!.GetValue<bool>(), info.HandsetInfo.MuteSelectedVolumeOnPrimaryHandsetOffHook);
        Assert.Equal(resources.Count, info.SipServerInfos.Count);
        for (var i = 0; i < resources.Count; i++)
        {
            var channel = info.SipServerInfos[i];
            var alert = resources[i]!["alert"]!;
            Assert.Equal(i, channel.ChannelId);
            Assert.Equal(resources[i]!["id"]!.GetValue<int>(), channel.OpResourceId);
            Assert.Equal(resources[i]!["sipAddress"]!.GetValue<string>(), channel.Username);
            Assert.Equal(alert["uploadedFile"]!["saveFilename"]!.GetValue<string>(), channel.Alarm.SaveFilename);
            Assert.Equal(alert["volume"]!.GetValue<int>(), channel.Alarm.SystemVolume);
            Assert.Equal(channel.OpResourceId, channel.Alarm.OpResourceId);
        }
        Assert.Equal(brivazo["op"]!["emailAlert"]!["uploadedFile"]!["id"]!.GetValue<int>(), info.EmailAlert.UploadedFileId);
    }

    private async Task<List<JsonNode>> OpraStates() =>
        (await artemis.Log())["messages"]!.AsArray()
            .Where(m => m!["source"]!.GetValue<string>() == "device")
            .Select(m => m!["message"]!)
            .Where(m => m["typeId"]!.GetValueKind() == JsonValueKind.Number && m["typeId"]!.GetValue<int>() == (int)MessageType.OpraStateChanged)
            .ToList();
}
#endif
