using System.Text.Json;
using DalveFen.Core.Services.Artemis;
using DalveFen.Core.Services.MessageService;
using Microsoft.Extensions.DependencyInjection;

namespace DalveFen.Tests;

/// <summary>Jobs 1-3: the program starts, gets its configuration from Artemis and sets up the board, or shows the failure.</summary>
[Collection("Board")]
public class StartupTests(ArtemisStandIn artemis) : IClassFixture<ArtemisStandIn>
{
    [Theory]
    [InlineData("0", 5, "client.type.brivazo")]
    [InlineData("12", 7, "client.type.opra")]
    public async Task StartsUpAgainstArtemis(string boardId, int clientId, string typeGroup)
    {
        try
        {
            using var program = new ArtemisProgram(boardId);
            _ = program.Server;

            var status = await artemis.WaitFor("statuses", s => s.GetProperty("status").GetProperty("clientId").GetInt32() == clientId);
            Assert.False(string.IsNullOrEmpty(status.GetProperty("status").GetProperty("vocalSdkVersion").GetString()));
            var join = await artemis.WaitFor("groupChanges", g => g.GetProperty("clientId").GetString() == clientId.ToString());
            Assert.Contains(typeGroup, join.GetProperty("groups").EnumerateArray().Select(g => g.GetString()));
            var log = await artemis.Log();
            Assert.Contains(log.GetProperty("requests").EnumerateArray(), r => r.GetProperty("path").GetString().StartsWith("/api/files/download"));
            Assert.Contains(Directory.GetFiles(program.TempDir, "*.wav"), f => Path.GetFileName(f).StartsWith(boardId == "12" ? "remote" : "alarm"));
            Assert.Equal("1", Board.Command($"get-led {(boardId == "12" ? 4100 : 4102)} -1"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("BOARD_ID", null);
        }
    }

    [Fact]
    public async Task ArtemisUnreachableShowsErrorAndCountsRestart()
    {
        using var program = new FailingStart();
        await File.WriteAllTextAsync(program.VariablesPath, """{"IsResetting":false,"RestartCount":0}""");
        var artemisService = program.Services.GetRequiredService<IArtemisService>();

        // the program's own start-up fails and counts the restart it arms
        for (var i = 0; i < 100 && RestartCount(program) != 1; i++) await Task.Delay(100);
        Assert.Equal(1, RestartCount(program));
        await Task.Delay(700); // the error blink's first tick
        Assert.Equal("1", Board.Command("get-led 4101 -1"));
        Assert.NotEqual("", Board.Command("lcd").Replace("|", "").Trim());

        // the budget is used up: a second failure keeps the count and arms no restart
        Assert.False(await artemisService.Connect());
        Assert.Equal(1, RestartCount(program));
        Assert.False(await program.Services.GetRequiredService<IMessageService>().Connect()); // the hub was never set up
    }

    private static int RestartCount(ProgramFixture program)
    {
        try { return JsonDocument.Parse(File.ReadAllText(program.VariablesPath)).RootElement.GetProperty("RestartCount").GetInt32(); }
        catch (JsonException) { return -1; } // being written
    }

    private class FailingStart : ProgramFixture
    {
        protected override Dictionary<string, string> Settings()
        {
            var settings = base.Settings();
            settings["System:MaxRestartCount"] = "1";
            return settings;
        }
    }
}
