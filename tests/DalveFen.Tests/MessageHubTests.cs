using System.Text.Json;
using DalveFen.Tester.Core.Services.Dtos;
using DalveFen.Tester.Core.Services.MessageHubService;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace DalveFen.Tests;

/// <summary>The tester page's hub: a MessageHubService call reaches a client connected to MessageHub.</summary>
[Collection("Board")]
public class MessageHubTests(ProgramFixture program)
{
    [Fact]
    public async Task StatusChangeReachesConnectedTesterPage()
    {
        await using var page = new HubConnectionBuilder()
            .WithUrl(new Uri(program.Server.BaseAddress, "message-hub"), o =>
            {
                o.HttpMessageHandlerFactory = _ => program.Server.CreateHandler();
                o.Transports = HttpTransportType.LongPolling;
            })
            .Build();
        var received = new TaskCompletionSource<JsonElement>();
        page.On<JsonElement>(nameof(HubMethodName.InputStatusChanged), status => received.TrySetResult(status));
        await page.StartAsync();

        var hubService = program.Services.GetRequiredService<IMessageHubService>();
        for (var i = 0; i < 50 && !hubService.IsAnyWebClientConnected(); i++) await Task.Delay(100); // the hub learns of it after the handshake
        Assert.True(hubService.IsAnyWebClientConnected());
        await hubService.SendBrivazoSelectedVolume(7);

        var inputStatus = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("7", inputStatus.GetProperty("selectedVolume").GetString());
    }
}
