// Stand-in for the Artemis management server (a server that commands devices), written from the device's calls:
// its SignalR hub /message-hub. Devices join groups and send messages (one JSON string each); the hub relays a message
// to the groups named in its "to" as ReceiveMessage(string), and keeps what it saw for the tester log.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace Artemis.Stub;

public class GroupsRequest
{
    public List<string> GroupNames { get; set; } = new();
}

public class MessageHub : Hub
{
    private readonly StubState _state;

    public MessageHub(StubState state)
    {
        _state = state;
    }

    public override Task OnConnectedAsync()
    {
        IHeaderDictionary headers = Context.GetHttpContext()?.Request.Headers;
        _state.Connected(new StubState.Connection
        {
            ConnectionId = Context.ConnectionId,
            ClientId = headers?["X-Client-Id"].ToString(),
            ClientIp = headers?["X-Client-Ip"].ToString(),
            ClientVersion = headers?["X-Client-Version"].ToString(),
            OsImageVersion = headers?["X-Os-Image-Version"].ToString(),
            Context = Context
        });
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        _state.Disconnected(Context.ConnectionId);
        return base.OnDisconnectedAsync(exception);
    }

    public async Task JoinGroups(GroupsRequest request)
    {
        foreach (string group in request.GroupNames)
            await Groups.AddToGroupAsync(Context.ConnectionId, group);
        _state.ChangeGroups(Context.ConnectionId, true, request.GroupNames);
    }

    public async Task LeaveGroups(GroupsRequest request)
    {
        foreach (string group in request.GroupNames)
            await Groups.RemoveFromGroupAsync(Context.ConnectionId, group);
        _state.ChangeGroups(Context.ConnectionId, false, request.GroupNames);
    }

    public async Task SendMessage(string jsonMessage)
    {
        List<string> to = ReadTo(jsonMessage);
        _state.AddMessage("device", Context.ConnectionId, to, jsonMessage);
        if (to.Count > 0)
            await Clients.Groups(to).SendAsync("ReceiveMessage", jsonMessage);
    }

    // The groups in a message's "to" (empty when the text is not a JSON object or has none).
    public static List<string> ReadTo(string jsonMessage)
    {
        try
        {
            JsonNode message = JsonNode.Parse(jsonMessage);
            return (message?["to"] ?? message?["To"]) is JsonArray groups ? groups.Select(g => g?.ToString()).Where(g => !string.IsNullOrEmpty(g)).ToList() : new List<string>();
        }
        catch (Exception)
        {
            return new List<string>();
        }
    }
}
