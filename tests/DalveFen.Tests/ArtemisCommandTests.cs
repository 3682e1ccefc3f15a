using System.Diagnostics;
using System.Text;
using System.Text.Json;
using DalveFen.Core.Services.AlarmService;
using DalveFen.Core.Services.BrivazoService;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Infrastructure.Vocal.Dtos;
using Microsoft.Extensions.DependencyInjection;

namespace DalveFen.Tests;

/// <summary>
/// Jobs 16, 18-20, 23 and 28: Artemis's and the OP's commands, sent from the Artemis stand-in to the running Brivazo program,
/// and its hub connection when Artemis closes it
/// (brivazo.json: Brivazo 5 of OP 9, OP resources 21/22 on channels 0/1, conferences 3001/3002, email alert 33).
/// VolumeChanged and StartAlert/StopAlert are in BrivazoServiceArtemisTests, the Opra remote alerts in CoreServicesTests.
/// </summary>
[Collection("Board")]
public class ArtemisCommandTests(BrivazoArtemisFixture brivazo) : IClassFixture<BrivazoArtemisFixture>
{
    private const int DialString = 3, DeviceState = 29, OffHook = 0x10; // VocalWrapper.Symlist, the hook bit of the device state

    private AlarmService Alarms => (AlarmService)brivazo.Program.Services.GetRequiredService<IAlarmService>();

    private Task Send(object message) => brivazo.Artemis.Send("client.id.5", message);

    private Task Transition(int opResourceId, string previous, string current) => Send(new
    {
        typeId = "OpResourcesTransitioned",
        transitions = new[] { new { opId = 9, opResourceId, previousState = previous, currentState = current } }
    });

    private static int HookState(int channel) => int.Parse(Board.Command($"get-param {DeviceState} {channel}")) & OffHook;

    private static Task Until(Func<bool> condition, int seconds = 10) => BrivazoArtemisFixture.Until(() => Task.FromResult(condition()), seconds);

    [Fact]
    public async Task OpResourcesTransitioned_RingsThenDialsAndHangsUpTheConference()
    {
        await Transition(22, "Idle", "RingingIn");
        await Until(() => Alarms.GetAlarms().Any(a => a.Id == 32)); // SIP 2's alert rings

        await Transition(22, "RingingIn", "Answering");
        await Until(() => HookState(1) == OffHook && Board.Command($"get-param {DialString} 1") == "3002");
        Assert.DoesNotContain(Alarms.GetAlarms(), a => a.Id == 32);

        await Transition(22, "Answering", "Idle");
        await Until(() => HookState(1) == 0);
    }

    [Fact]
    public async Task OpResourcesTransitioned_CallHeldThenTakenElsewhere_StaysInTheConference()
    {
        await Transition(21, "Idle", "OnCall");
        await Until(() => HookState(0) == OffHook);
        await Transition(21, "OnCall", "OnCallHold");
        await Transition(21, "OnCallHold", "OnCallElsewhere");
        await Transition(21, "OnCallElsewhere", "Idle");
        await Until(() => HookState(0) == 0);

        // channel 0's commands since its previous hang-up: dialled once (3: off hook), then hung up (4: on hook)
        var events = JsonDocument.Parse(Board.Command("state")).RootElement.GetProperty("events").EnumerateArray()
            .Where(e => e[1].GetInt32() == 0).Select(e => e[0].GetInt32()).ToList();
        var hungUp = events.LastIndexOf(4);
        var before = events.LastIndexOf(4, hungUp - 1);
        Assert.Equal(1, events.Skip(before + 1).Take(hungUp - before - 1).Count(e => e == 3));
    }

    [Fact]
    public async Task CallRecording_FollowsTheCallAndIsUploadedAsType6()
    {
        var service = brivazo.Program.Services.GetRequiredService<IBrivazoService>();
        await service.UpdateDebugInfo(new DebugInfo { IsAtaSampleRecordingEnabled = true, IsLecSampleRecordingEnabled = true }); // as PUT settings/debug-settings
        var installFolder = Environment.CurrentDirectory;
        Environment.CurrentDirectory = brivazo.Program.TempDir; // a working folder other than the install folder: the SDK writes its LEC samples there
        try
        {
            await Transition(21, "PickingUp", "OnCall");
            await Until(() => HookState(0) == OffHook);
            Board.Command("connect 0 0"); // the conference call is up
            await Until(() => Board.Command("get-cfg ata_record_sample_enable") == "1" && Board.Command("get-cfg voip_lec_sample_record_enable") == "1");

            await Transition(21, "OnCall", "Idle");
            Board.Command("disconnect 0 0");
            foreach (var kind in new[] { "-ata-0-2-", "-lec-rx-0-0-", "-lec-tx-0-0-" })
            {
                var uploaded = (await brivazo.Artemis.WaitFor("uploads", u => u.GetProperty("uploaded").GetProperty("typeId").GetInt32() == 6
                    && u.GetProperty("uploaded").GetProperty("originalFilename").GetString().Contains(kind))).GetProperty("uploaded");
                var name = uploaded.GetProperty("originalFilename").GetString();
                var time = DateTime.ParseExact(name[^27..^4], "yyyy-MM-dd-HH-mm-ss-fff", null);
                Assert.True((DateTime.UtcNow - time).Duration() < TimeSpan.FromMinutes(1), name); // on the 24-hour clock
                Assert.True(uploaded.GetProperty("size").GetInt64() > 0);
                await Until(() => File.Exists(Path.Combine(brivazo.Program.TempDir, "recordings", name))); // kept on the board's SD card folder (moved after the upload)
            }
            Assert.Equal("0-1", Board.Command("get-cfg ata_record_sample_channel_list")); // the two channels the debug settings ask for
        }
        finally
        {
            Environment.CurrentDirectory = installFolder;
            await service.UpdateDebugInfo(new DebugInfo());
        }
    }

    [Fact]
    public async Task EmailAlert_PlaysAtItsVolumeAndStops()
    {
        var sent = DateTime.UtcNow;
        await Send(new { typeId = "StartEmailAlert" });
        await Until(() => Alarms.GetAlarms().Any(a => a.Id == 33));
        var volume = (await DeviceMessage(sent, MessageType.VolumeChanged, m => m.GetProperty("volumes")[0].GetProperty("reason").GetInt32() == (int)VolumeReason.AlertStart))
            .GetProperty("volumes")[0];
        Assert.Equal(60, volume.GetProperty("level").GetInt32()); // the selected speaker follows the alert's volume

        await Send(new { typeId = "StopEmailAlert" });
        await Until(() => Alarms.GetAlarms().Count == 0, 2); // it repeats 10 times, 0.5 s apart, unless stopped
    }

    [Fact]
    public async Task LinkedOpDisconnected_ResetsTheOpsAlarms()
    {
        await Send(new { typeId = "StartEmailAlert" });
        await Until(() => Alarms.GetAlarms().Any(a => a.Id == 33));

        await Send(new { typeId = "LinkedOpDisconnected", opId = 9, brivazoId = 5 });
        await Until(() => Alarms.GetAlarms().Count == 0 && !Alarms.IsAlarming(), 2);
    }

    [Fact]
    public async Task UpdateConfig_ReinitializesTheBoardAndReports()
    {
        await Until(() => !Alarms.IsAlarming());
        var configured = Board.Command("get-gain 539"); // selected speaker gain of the configured volume
        await Send(new { typeId = "VolumeChanged", volumes = new[] { new { typeId = "MasterActive", level = 95, isMuted = false } } });
        await Until(() => Board.Command("get-gain 539") != configured);

        var sent = DateTime.UtcNow;
        await Send(new { typeId = "UpdateConfig" });
        await DeviceMessage(sent, MessageType.ConfigUpdated);
        await brivazo.Artemis.WaitFor("statuses", s => s.GetProperty("time").GetDateTime() > sent);
        Assert.Contains((await brivazo.Artemis.Log()).GetProperty("requests").EnumerateArray(),
            r => r.GetProperty("path").GetString() == "/api/brivazo" && r.GetProperty("time").GetDateTime() > sent);
        Assert.Equal(configured, Board.Command("get-gain 539"));
    }

    [Fact]
    public async Task HubConnectionClosedByArtemis_IsStartedAgainAndRejoinsTheGroups()
    {
        var closed = DateTime.UtcNow;
        await brivazo.Artemis.Close("client.id.5");

        var join = await brivazo.Artemis.WaitFor("groupChanges", g => g.GetProperty("time").GetDateTime() > closed && g.GetProperty("clientId").GetString() == "5");
        Assert.Contains("client.id.5", join.GetProperty("groups").EnumerateArray().Select(g => g.GetString()));
        Assert.Equal("1", Board.Command("get-led 4102 -1")); // the front panel shows Artemis joined
    }

    [Fact]
    public async Task UploadLogs_UploadsTheLogArchive()
    {
        await Send(new { typeId = "UploadLogs" });
        var uploaded = (await brivazo.Artemis.WaitFor("uploads", u => u.GetProperty("uploaded").GetProperty("typeId").GetInt32() == 4)).GetProperty("uploaded");
        Assert.Equal("brivazo-logs.tar.gz", uploaded.GetProperty("originalFilename").GetString());
    }

    private Task<JsonElement> DeviceMessage(DateTime after, MessageType type, Func<JsonElement, bool> predicate = null) =>
        DeviceMessage(brivazo.Artemis, after, type, predicate);

    internal static async Task<JsonElement> DeviceMessage(ArtemisStandIn artemis, DateTime after, MessageType type, Func<JsonElement, bool> predicate = null) =>
        (await artemis.WaitFor("messages", m => m.GetProperty("source").GetString() == "device" && m.GetProperty("time").GetDateTime() > after &&
            m.GetProperty("message").GetProperty("typeId").GetInt32() == (int)type && (predicate == null || predicate(m.GetProperty("message"))))).GetProperty("message");
}

/// <summary>
/// Jobs 21-22: the commands that end the program, sent to the program running as its own process (Environment.Exit would end a test host):
/// it exits with its restart code for its supervisor, or has the OS reboot (stubs/bin logs it).
/// </summary>
[Collection("Board")]
public class ArtemisCommandTestsOfTheProcess(ArtemisStandIn artemis) : IClassFixture<ArtemisStandIn>
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Restart_SendsRestartingThenRestartsTheAppOrRebootsTheDevice(bool restartDevice)
    {
        using var program = await ProgramProcess.Start(artemis);

        await artemis.Send("client.id.5", new { typeId = "Restart", restartApp = !restartDevice, restartDevice });
        await ArtemisCommandTests.DeviceMessage(artemis, program.Started, MessageType.Restarting);
        if (restartDevice)
        {
            await BrivazoArtemisFixture.Until(() => Task.FromResult(File.ReadAllLines(program.CommandsLog).Any(l => l.Trim() == "reboot")), 5);
        }
        else Assert.Equal(1, program.ExitCode());
        Assert.True(JsonDocument.Parse(File.ReadAllText(program.VariablesPath)).RootElement.GetProperty("IsResetting").GetBoolean());
    }

    [Fact]
    public async Task UpdateApp_DownloadsChecksAndRunsThePackageThenRestarts()
    {
        using var program = await ProgramProcess.Start(artemis);

        await artemis.Send("client.id.5", new { typeId = "UpdateApp" });

        Assert.Equal(1, program.ExitCode());
        var paths = (await artemis.Log()).GetProperty("requests").EnumerateArray()
            .Where(r => r.GetProperty("time").GetDateTime() > program.Started).Select(r => r.GetProperty("path").GetString()).ToList();
        Assert.Contains("/api/updates/BRIVAZO/dalvefen.zip.sha256", paths);
        Assert.Contains("/api/updates/BRIVAZO/dalvefen.zip", paths);
        Assert.Contains("dalvefen stand-in package 1.0.1.0: nothing to install", program.Output); // the package's update script ran
    }

    [Fact]
    public async Task UpdateOs_StopsTheAppAndRestartsWhereTheBoardsOsIsAbsent()
    {
        using var program = await ProgramProcess.Start(artemis);

        await artemis.Send("client.id.5", new { typeId = "UpdateOs" });

        Assert.Equal(1, program.ExitCode()); // /etc/init.d/S94mount-sd-card (the OS version) does not exist here
        Assert.Contains("S94mount-sd-card", program.Output);
    }

    /// <summary>The built program (DalveFen.WebInterface's bin) started as a Brivazo against the Artemis stand-in, with its files and board socket in a temp dir.</summary>
    private sealed class ProgramProcess : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("dalvefen-process-").FullName;
        private readonly StringBuilder _output = new();
        private Process _process;
        public DateTime Started { get; } = DateTime.UtcNow;
        public string VariablesPath => Path.Combine(_dir, "variables.json");
        public string CommandsLog => Path.Combine(_dir, "commands.log");
        public string Output { get { lock (_output) return _output.ToString(); } }

        public static async Task<ProgramProcess> Start(ArtemisStandIn artemis)
        {
            var program = new ProgramProcess();
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "DalveFen.sln"))) root = Path.GetDirectoryName(root);
            var dll = Directory.GetFiles(Path.Combine(root, "src/DalveFen.WebInterface/bin"), "DalveFen.WebInterface.dll", SearchOption.AllDirectories).First();
            var localSettings = Path.Combine(program._dir, "appsettings.local.json");
            File.WriteAllText(localSettings, $"{{\"Artemis\":{{\"ServiceUrl\":\"{ArtemisStandIn.Url}\",\"ApiKey\":\"artemis-stub-key\"}}}}");
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:0 --LocalSettings:FilePath={localSettings} " +
                $"--LocalSettings:VariablesPath={program.VariablesPath} --System:Audio:AlertAudioDirectory={program._dir}/ --System:Audio:AlsaDevice=null")
            {
                WorkingDirectory = Path.GetDirectoryName(dll), RedirectStandardOutput = true
            };
            info.Environment["VOCAL_STUB_SOCKET"] = Path.Combine(program._dir, "vocal.sock");
            info.Environment["STUBS_BIN_LOG"] = program.CommandsLog;
            info.Environment.Remove("BOARD_ID");
            program._process = Process.Start(info);
            program._process.OutputDataReceived += (_, e) => { lock (program._output) program._output.AppendLine(e.Data); };
            program._process.BeginOutputReadLine();
            await artemis.WaitFor("statuses", s => s.GetProperty("time").GetDateTime() > program.Started && s.GetProperty("status").GetProperty("clientId").GetInt32() == 5);
            return program;
        }

        public int ExitCode()
        {
            Assert.True(_process.WaitForExit(30000), "the program did not exit");
            _process.WaitForExit(); // and its output is read to the end
            return _process.ExitCode;
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill(true);
            _process.WaitForExit();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }
}

/// <summary>Job 24's ChangeRelayState on the Opra board (Opra 7, relays closed neither in opra.json); its remote alerts are in CoreServicesTests.</summary>
[Collection("Board")]
public class ArtemisCommandTestsOnOpra(ArtemisStandIn artemis) : IClassFixture<ArtemisStandIn>
{
    [Fact]
    public async Task ChangeRelayState_DrivesTheRelaysAndSendsOpraState()
    {
        using var opra = new ArtemisProgram("12");
        try
        {
            _ = opra.Server;
            await artemis.WaitFor("statuses", s => s.GetProperty("status").GetProperty("clientId").GetInt32() == 7);
        }
        finally
        {
            Environment.SetEnvironmentVariable("BOARD_ID", null);
        }

        var sent = DateTime.UtcNow;
        await artemis.Send("client.id.7", new { typeId = "ChangeRelayState", opId = 9, isRelay1Closed = true, isRelay2Closed = true });
        var state = await ArtemisCommandTests.DeviceMessage(artemis, sent, MessageType.OpraStateChanged);
        Assert.True(state.GetProperty("isRelay1Closed").GetBoolean() && state.GetProperty("isRelay2Closed").GetBoolean());
        Assert.Equal(("1", "1"), (Board.Command("get-control 2071"), Board.Command("get-control 2072"))); // OPRA_REL_EN_1, _2

        await opra.Services.GetRequiredService<DalveFen.Core.Services.MessageService.IMessageService>().Disconnect();
    }
}
