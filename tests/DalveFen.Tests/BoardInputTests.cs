using System.Text.Json;
using System.Text.Json.Nodes;
using DalveFen.Core.Services.BrivazoService;
using DalveFen.Core.Services.BrivazoService.MasterGain;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Tester.Core.Services.Dtos;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Symlist = vocal_tellaro_gateway.VocalWrapper.Symlist;

namespace DalveFen.Tests;

/// <summary>
/// A Brivazo program against the Artemis stand-in (Brivazo 5 for OP 9), its LCD backlight timing out after 1.5 s and
/// audio power measured, with a tester page connected to its hub that keeps what it was pushed.
/// </summary>
public sealed class BoardInputFixture : IDisposable
{
    public ArtemisStandIn Artemis { get; } = new();
    public InputProgram Program { get; } = new();
    private readonly HubConnection _page;
    private readonly List<(string Method, JsonElement Body)> _pushed = new();

    public BoardInputFixture()
    {
        _ = Program.Services;
        Artemis.WaitFor("statuses", s => s.GetProperty("status").GetProperty("clientId").GetInt32() == 5).Wait();
        _page = new HubConnectionBuilder()
            .WithUrl(new Uri(Program.Server.BaseAddress, "message-hub"), o =>
            {
                o.HttpMessageHandlerFactory = _ => Program.Server.CreateHandler();
                o.Transports = HttpTransportType.LongPolling;
            })
            .Build();
        foreach (var method in Enum.GetNames<HubMethodName>())
            _page.On<JsonElement>(method, body => { lock (_pushed) _pushed.Add((method, body)); });
        _page.StartAsync().Wait();
    }

    public int PushCount { get { lock (_pushed) return _pushed.Count; } }

    /// <summary>Waits for a hub push of the method, after the first <paramref name="after"/> ones, that the predicate accepts.</summary>
    public async Task<JsonElement> Pushed(int after, HubMethodName method, Func<JsonElement, bool> predicate)
    {
        JsonElement? found = null;
        await BrivazoArtemisFixture.Until(() =>
        {
            lock (_pushed) found = _pushed.Skip(after).Where(p => p.Method == method.ToString() && predicate(p.Body)).Select(p => (JsonElement?)p.Body).LastOrDefault();
            return Task.FromResult(found != null);
        });
        return found!.Value;
    }

    /// <summary>What the device sent to Artemis (the messages' JSON).</summary>
    public async Task<List<JsonNode>> Sent() =>
        (await Artemis.Log()).GetProperty("messages").EnumerateArray().Where(m => m.GetProperty("source").GetString() == "device")
            .Select(m => JsonNode.Parse(m.GetProperty("message").GetRawText())).ToList();

    /// <summary>Waits for a message sent after the first <paramref name="after"/> ones that the predicate accepts.</summary>
    public async Task<JsonNode> Sent(int after, Func<JsonNode, bool> predicate)
    {
        JsonNode found = null;
        await BrivazoArtemisFixture.Until(async () => (found = (await Sent()).Skip(after).LastOrDefault(predicate)) != null);
        return found;
    }

    public void Dispose()
    {
        _page.DisposeAsync().AsTask().Wait();
        Program.Dispose();
        Artemis.Dispose();
        Environment.SetEnvironmentVariable("BOARD_ID", null);
    }

    public class InputProgram() : ArtemisProgram("0")
    {
        protected override Dictionary<string, string> Settings()
        {
            var settings = base.Settings();
            settings["System:LCD:LcdScreenTimeoutInMilliseconds"] = "1500";
            settings["Debug:IsAudioPowerMeasurementEnabled"] = "true";
            return settings;
        }
    }
}

/// <summary>Jobs 10-15: the operator's inputs and the channels' events at the board reach the board, the OP and the tester page.</summary>
[Collection("Board")]
public class BoardInputTests(BoardInputFixture board) : IClassFixture<BoardInputFixture>
{
    private static int? Volume(JsonNode message, VolumeType type) =>
        (int?)message["volumes"]?[0]?["typeId"] == (int)type ? (int?)message["volumes"][0]["level"] : null;

    [Fact]
    public async Task UnselectedKnob_SetsGainSendsVolumeChangedAndPushesInputStatus()
    {
        var (before, pushed) = ((await board.Sent()).Count, board.PushCount);
        Board.Command($"control 1026 {Random.Shared.Next(100, 1000)}");

        var level = Volume(await board.Sent(before, m => Volume(m, VolumeType.MasterInactive) != null), VolumeType.MasterInactive)!.Value;
        await board.Pushed(pushed, HubMethodName.InputStatusChanged, s => s.GetProperty("unselectedVolume").GetString() == level.ToString());
        var gain = new UnselectedMasterGain().GainOnBrivazoChange(level).ToString();
        await BrivazoArtemisFixture.Until(() => Task.FromResult(Board.Command("get-gain 540") == gain));
    }

    [Fact]
    public async Task UnselectedButtonTogglesMuteAndLeds_PttsReachOpAndHub()
    {
        var muted = Board.Command("get-control 2050") == "1";
        var before = (await board.Sent()).Count;
        Board.Command("control 1028 1");
        Board.Command("control 1028 0");

        var sent = await board.Sent(before, m => Volume(m, VolumeType.MasterInactive) != null);
        Assert.Equal(!muted, (bool)sent["volumes"]![0]!["isMuted"]!);
        Assert.Equal(!muted ? "1" : "0", Board.Command("get-control 2050"));
        Assert.Equal(!muted ? "1" : "0", Board.Command("get-led 4099 -1"));   // red when muted
        Assert.Equal(!muted ? "0" : "1", Board.Command("get-led 4100 -1"));   // green when not

        foreach (var (id, type, input) in new[] { (1030, PttType.External, "footPedalPtt"), (1031, PttType.AuxAudio, "auxPtt"),
                     (1032, PttType.Handset, "primaryHandsetPtt"), (1033, PttType.Headset, "secondaryHandsetPtt") })
        {
            var pushed = board.PushCount;
            Board.Command($"control {id} 1");
            await board.Sent(before, m => (int?)m["pttTypeId"] == (int)type && (bool?)m["isPressed"] == true);
            await board.Pushed(pushed, HubMethodName.InputStatusChanged, s => s.GetProperty(input).GetBoolean());
            Board.Command($"control {id} 0");
        }
    }

    [Fact]
    public async Task HandsetHook_SendsCswStateAndAppliesTheMuteRules()
    {
        var before = (await board.Sent()).Count;
        Board.Command("control 1034 1");
        await board.Sent(before, m => (int?)m["cswTypeId"] == (int)CswType.Handset && (bool?)m["isOffHook"] == true);
        Assert.Equal("0", Board.Command("get-gain 530"));                        // the handset is heard
        await PressSelectedButton();
        Assert.Equal("1", Board.Command("get-control 2049"));                    // off hook: the selected speaker stays muted
        await PressSelectedButton();

        Board.Command("control 1034 0");
        await board.Sent(before, m => (int?)m["cswTypeId"] == (int)CswType.Handset && (bool?)m["isOffHook"] == false);
        Assert.Equal("-100", Board.Command("get-gain 530"));                     // the handset is muted
        await PressSelectedButton();
        Assert.Equal("0", Board.Command("get-control 2049"));                    // all on hook: it cannot stay muted
    }

    private async Task PressSelectedButton()
    {
        var pushed = board.PushCount;
        Board.Command("control 1027 1");
        await board.Pushed(pushed, HubMethodName.InputStatusChanged, s => s.GetProperty("selectedButton").GetBoolean());
        pushed = board.PushCount;
        Board.Command("control 1027 0");
        await board.Pushed(pushed, HubMethodName.InputStatusChanged, s => !s.GetProperty("selectedButton").GetBoolean());
    }

    [Fact]
    public async Task LcdButton_ShowsTheAddressAndLightsTheBacklightUntilItTimesOut()
    {
        await BrivazoArtemisFixture.Until(() => Task.FromResult(Board.Command("get-led 4105 0") == "0"));   // the start-up's light timed out
        var pushed = board.PushCount;
        Board.Command("control 1037 1");   // up

        await board.Pushed(pushed, HubMethodName.InputStatusChanged, s => s.GetProperty("lcdUpButton").GetBoolean());
        Board.Command("control 1037 0");
        await BrivazoArtemisFixture.Until(() => Task.FromResult(Board.Command("get-led 4105 0") == "1"));
        Assert.Contains(board.Program.Services.GetRequiredService<ISystemAdapter>().GetIpAddress(), Board.Command("lcd"));
        await BrivazoArtemisFixture.Until(() => Task.FromResult(Board.Command("get-led 4105 0") == "0"), 5);
        await board.Pushed(pushed, HubMethodName.LedStatusChanged, s => !s.GetProperty("lcdBackLight").GetBoolean());
    }

    [Fact]
    public async Task SipChannel_StatusOnHubAndSampleRecordingsFollowTheCall()
    {
        var brivazo = board.Program.Services.GetRequiredService<IBrivazoService>();
        await brivazo.UpdateDebugInfo(new DebugInfo { IsAtaSampleRecordingEnabled = true, IsAgcSampleRecordingEnabled = true });
        Func<string, Task<bool>> recording = value => Task.FromResult(
            Board.Command("get-cfg ata_record_sample_enable") == value && Board.Command("get-cfg voip_agc_sample_record_enable") == value);
        var pushed = board.PushCount;
        try
        {
            Board.Command("register 0 2248");   // provider 1, status 200
            await board.Pushed(pushed, HubMethodName.SipChannelsStatusChanged,
                s => s[0].GetProperty("sipRegistrationStatus").GetInt32() == (int)SipRegistrationEventType.Registered);

            Board.Command("connect 0 0");
            await board.Pushed(pushed, HubMethodName.SipChannelsInfoChanged, s => s[0].GetProperty("isInConference").GetBoolean());
            await BrivazoArtemisFixture.Until(() => recording("1"));

            Board.Command("disconnect 0 0");
            await BrivazoArtemisFixture.Until(() => recording("0"));
        }
        finally
        {
            await brivazo.UpdateDebugInfo(new DebugInfo());
        }
    }

    [Fact]
    public async Task AudioPowerLevels_ArePushedToTheHub()
    {
        Board.Command($"set-param {(int)Symlist.stat__tx_level_dbm} 0 -5248");   // selected: high byte -21, low byte 128
        Board.Command($"set-param {(int)Symlist.stat__rx_level_dbm} 1 2624");    // unselected: high byte 10, low byte 64

        var level = await board.Pushed(0, HubMethodName.AudioLevelChanged, s => s.GetProperty("selectedTxDbm").GetSingle() == -21.5f);
        Assert.Equal(10.75f, level.GetProperty("unselectedRxDbm").GetSingle());

        var (pushed, selectedRx) = (board.PushCount, level.GetProperty("selectedRxDbm").GetSingle());
        Board.Command($"set-param {(int)Symlist.stat__rx_level_dbm} 1 2560");    // high byte 10, low byte 0
        Board.Command($"set-param {(int)Symlist.stat__tx_level_dbm} 1 -5136");   // high byte -21, low byte 240: 7 hundredths
        Board.Command($"set-param {(int)Symlist.stat__rx_level_dbm} 0 -5120");   // high byte -20, low byte 0: a whole step (set last, read first)
        level = await board.Pushed(pushed, HubMethodName.AudioLevelChanged, s => s.GetProperty("selectedRxDbm").GetSingle() != selectedRx);
        Assert.Equal(new[] { -21f, -21.07f, 11f }, new[] { "selectedRxDbm", "unselectedTxDbm", "unselectedRxDbm" }.Select(p => level.GetProperty(p).GetSingle()));
    }

    /// <summary>Job 14 on a board whose radio channels stay conferenced (System:IsRadioSipConferencingForever).</summary>
    [Collection("Board")]
    public class RadioChannels(RadioChannels.RadioProgram program) : IClassFixture<RadioChannels.RadioProgram>
    {
        public class RadioProgram : ProgramFixture
        {
            protected override Dictionary<string, string> Settings()
            {
                var settings = base.Settings();
                settings["System:IsRadioSipConferencingForever"] = "true";
                return settings;
            }
        }

        private static string DeviceState() => Board.Command($"get-param {(int)Symlist.stat__ipbx_device_state} 1");   // 16: off hook

        private static int Dials() => JsonDocument.Parse(Board.Command("state")).RootElement.GetProperty("events").EnumerateArray()
            .Count(e => e[0].GetInt32() == 3 && e[1].GetInt32() == 1);   // off-hook commands on channel 1

        [Fact]
        public async Task RadioChannel_RedialledWhenRegisteredOrDisconnected_HungUpWhenUnregistered()
        {
            var brivazo = program.Services.GetRequiredService<IBrivazoService>();
            await BrivazoArtemisFixture.Until(() => Task.FromResult(Board.Command("state").StartsWith("{\"started\":1")));
            await Task.Delay(300);   // its start-up failed (Artemis unreachable): the SDK runs for the error blink, which Initialize ends
            Board.Command("reset");
            Assert.True(await brivazo.Initialize(new InitInfo
            {
                BrivazoId = 5, OpId = 9, SipServerInfos = { new SipResourceInfo { ChannelId = 1, OpResourceId = 22, ConferenceAddress = "3002", CimResourceTypeId = 2 } }
            }));

            Board.Command("register 1 2248");   // registered: dialled
            await BrivazoArtemisFixture.Until(() => Task.FromResult(
                DeviceState() == "16" && Board.Command($"get-param {(int)Symlist.parm__api_dial_string} 1") == "3002"));

            Board.Command($"register 1 {0x8000 | 0x800 | 200}");   // unregistered: hung up
            await BrivazoArtemisFixture.Until(() => Task.FromResult(DeviceState() == "0"));

            Board.Command("register 1 2248");
            await BrivazoArtemisFixture.Until(() => Task.FromResult(DeviceState() == "16"));
            var dials = Dials();
            Board.Command("connect 1 0");
            Board.Command("disconnect 1 0");   // the far end left: dialled again
            await BrivazoArtemisFixture.Until(() => Task.FromResult(Dials() > dials && DeviceState() == "16"));
        }
    }

    /// <summary>Jobs 10-11 on an Opra board: the aux volume knob and the aux button.</summary>
    [Collection("Board")]
    public class OpraBoard(OpraBoard.OpraProgram program) : IClassFixture<OpraBoard.OpraProgram>
    {
        public class OpraProgram : ProgramFixture
        {
            protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
            {
                Environment.SetEnvironmentVariable("BOARD_ID", "12");
                base.ConfigureWebHost(builder);
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                Environment.SetEnvironmentVariable("BOARD_ID", null);
            }
        }

        [Fact]
        public async Task AuxKnobSetsTheAuxSpeakerGain_AuxButtonMutesIt()
        {
            var brivazo = program.Services.GetRequiredService<IBrivazoService>();
            await BrivazoArtemisFixture.Until(() => Task.FromResult(Board.Command("state").StartsWith("{\"started\":1")));
            await Task.Delay(300);   // its start-up failed (Artemis unreachable): the SDK runs for the error blink, which Initialize ends
            Board.Command("reset");
            Assert.True(await brivazo.Initialize(new InitInfo { OpraId = 7 }));

            for (var value = 1; value <= 10; value++, await Task.Delay(20))   // ten steps up from 0, one by one (each raised on its own task)
                Board.Command($"control 1039 {value}");
            var gain = new AuxMasterGain().GainOnOpraChange(10).ToString();
            await BrivazoArtemisFixture.Until(() => Task.FromResult(Board.Command("get-gain 531") == gain));

            Board.Command("control 1040 1");
            await BrivazoArtemisFixture.Until(() => Task.FromResult(Board.Command("get-control 2065") == "1"));   // aux output muted
            Assert.Equal("1", Board.Command("get-led 4097 -1"));   // aux red
            Assert.Equal("0", Board.Command("get-led 4098 -1"));
        }
    }
}
