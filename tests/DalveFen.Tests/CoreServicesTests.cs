using System.Text.Json;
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

namespace DalveFen.Tests;

/// <summary>The core services against the Artemis stand-in: the Opra board's remote alerts (job 24) and the configuration mapping.</summary>
[Collection("Board")]
public class CoreServicesTests(ProgramFixture program, ArtemisStandIn artemis) : IClassFixture<ArtemisStandIn>
{
    private const int OpraId = 7, RemoteAlertId = 51, Relay1Control = 2071; // stubs/artemis/data/opra.json; OPRA_REL_EN_1

    [Fact]
    public async Task RemoteAlertOnOpraDrivesRelayAndSendsOpraState()
    {
        // one board: the shared program's failed start-up (SDK started for the error blink) is shut down first
        await program.Services.GetRequiredService<IArtemisService>().Connect();
        await program.Services.GetRequiredService<IBrivazoAdapter>().UnInitialize();
        using var opra = new ArtemisProgram("12");
        try
        {
            _ = opra.Server;
            await artemis.WaitFor("statuses", s => s.GetProperty("status").GetProperty("clientId").GetInt32() == OpraId);
        }
        finally
        {
            Environment.SetEnvironmentVariable("BOARD_ID", null);
        }

        var instanceId = Guid.NewGuid();
        await artemis.Send($"client.id.{OpraId}", new { typeId = "StartRemoteAlert", opId = 9, alertInstanceId = instanceId, alertId = RemoteAlertId, channelId = 1, isRelay1Closed = true });
        await OpraState(DateTime.UtcNow.AddMinutes(-1), s => s.GetProperty("isRelay1Closed").GetBoolean() &&
            s.GetProperty("channel1Alerts").EnumerateArray().Any(a => a.GetProperty("instanceId").GetGuid() == instanceId && a.GetProperty("id").GetInt32() == RemoteAlertId));
        Assert.Equal("1", Board.Command($"get-control {Relay1Control}"));

        var stopped = DateTime.UtcNow;
        await artemis.Send($"client.id.{OpraId}", new { typeId = "StopRemoteAlert", opId = 9, alertInstanceId = instanceId });
        await OpraState(stopped, s => !s.GetProperty("isRelay1Closed").GetBoolean() && s.GetProperty("channel1Alerts").GetArrayLength() == 0);
        Assert.Equal("0", Board.Command($"get-control {Relay1Control}"));

        await opra.Services.GetRequiredService<IMessageService>().Disconnect();
    }

    [Fact]
    public async Task ConfigServiceMapsArtemisConfigurationIntoInitInfo()
    {
        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Artemis:ServiceUrl"] = ArtemisStandIn.Url,
            ["Artemis:ApiKey"] = program.ArtemisApiKey
        }).Build();
        var configService = new ConfigService(settings, program.Services.GetRequiredService<ILoggingService>(),
            program.Services.GetRequiredService<IMapper>(), program.Services.GetRequiredService<ISystemAdapter>());

        var info = await configService.GetConfig(); // stubs/artemis/data/brivazo.json

        Assert.Equal((5, 9), (info.BrivazoId, info.OpId));
        Assert.False(info.HandsetInfo.CanMuteSelectedVolumeWhenPrimaryHandsetOnHook);
        Assert.Equal(new[] { (0, 21, "1001"), (1, 22, "1002") }, info.SipServerInfos.Select(c => (c.ChannelId, c.OpResourceId, c.Username)));
        var alarm = info.SipServerInfos[0].Alarm;
        Assert.Equal(("101-sip1-alert", 101, 60, 21), (alarm.SaveFilename, alarm.UploadedFileId, alarm.SystemVolume, alarm.OpResourceId));
        Assert.Equal(103, info.EmailAlert.UploadedFileId);
    }

    private Task<JsonElement> OpraState(DateTime after, Func<JsonElement, bool> predicate) =>
        artemis.WaitFor("messages", m => m.GetProperty("source").GetString() == "device" && m.GetProperty("time").GetDateTime() > after &&
            m.GetProperty("message") is var message && message.GetProperty("typeId").ValueKind == JsonValueKind.Number &&
            message.GetProperty("typeId").GetInt32() == (int)MessageType.OpraStateChanged && predicate(message));
}
