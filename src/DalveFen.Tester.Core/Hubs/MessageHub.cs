/*
 * SignalR hub whose only behaviour is telling the injected message hub service when a client
 * connects or disconnects.
 */
using Microsoft.AspNetCore.SignalR;
using DalveFen.Tester.Core.Services.MessageHubService;

namespace DalveFen.Tester.Core.Hubs;

public class MessageHub : Hub
{
    private readonly IMessageHubService _messageHubService;

    public MessageHub(IMessageHubService messageHubService) =>
        _messageHubService = messageHubService;

    public override async Task OnConnectedAsync()
    {
        // The service is told before the base handler runs, and it gets this connection's Context.
        _messageHubService.ClientConnected(Context);
        await base.OnConnectedAsync();
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        _messageHubService.ClientDisconnected(Context);
        await base.OnDisconnectedAsync(exception);
    }
}
