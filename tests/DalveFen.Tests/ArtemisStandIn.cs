using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;

namespace DalveFen.Tests;

/// <summary>The Artemis stand-in (stubs/artemis, built with the solution) started on a loopback port; read back through its tester calls.</summary>
public sealed class ArtemisStandIn : IDisposable
{
    /// <summary>A new port for each stand-in: the hub connection of an earlier test's program, which retries for ever, never joins this one.</summary>
    public static string Url { get; private set; }
    private readonly Process _process;
    private readonly HttpClient _client;

    public ArtemisStandIn()
    {
        Url = $"http://127.0.0.1:{FreePort()}";
        _client = new() { BaseAddress = new Uri(Url) };
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "DalveFen.sln"))) root = Path.GetDirectoryName(root);
        var dll = Directory.GetFiles(Path.Combine(root, "stubs/artemis/bin"), "Artemis.Stub.dll", SearchOption.AllDirectories).First();
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url}") { RedirectStandardOutput = true });
        _process.OutputDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        for (var i = 0; i < 100 && !Responds(); i++) Thread.Sleep(100);
    }

    private static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private bool Responds()
    {
        try { return _client.GetAsync("/tester/log").Result.IsSuccessStatusCode; }
        catch (AggregateException) { return false; }
    }

    public async Task<JsonElement> Log() => await _client.GetFromJsonAsync<JsonElement>("/tester/log");

    /// <summary>Waits until the tester log holds an entry of the given list that the predicate accepts.</summary>
    public async Task<JsonElement> WaitFor(string list, Func<JsonElement, bool> predicate)
    {
        for (var i = 0; i < 150; i++)
        {
            var found = (await Log()).GetProperty(list).EnumerateArray().Where(predicate).ToArray();
            if (found.Length > 0) return found[^1];
            await Task.Delay(100);
        }
        throw new TimeoutException($"no matching {list} at the Artemis stand-in");
    }

    public Task Send(string group, object message) => _client.PostAsJsonAsync($"/tester/send?group={group}", message);

    /// <summary>The server closes the hub connections of the group's devices.</summary>
    public Task Close(string group) => _client.PostAsync($"/tester/close?group={group}", null);

    public void Dispose()
    {
        _process.Kill(true);
        _process.WaitForExit();
    }
}

/// <summary>The program started against the Artemis stand-in, on the board that BOARD_ID names.</summary>
public class ArtemisProgram(string boardId) : ProgramFixture
{
    public override string ArtemisServiceUrl => ArtemisStandIn.Url;

    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        Environment.SetEnvironmentVariable("BOARD_ID", boardId);
        base.ConfigureWebHost(builder);
    }
}
