// Stand-in for the Artemis management server (a server that commands devices), written from the device's calls:
// what it keeps in memory (REST calls, posted statuses, hub connections and groups, messages, uploads) for a tester to read.
using System.Text.Json.Nodes;

namespace Artemis.Stub;

public class StubState
{
    private readonly object _lock = new();
    private readonly List<object> _requests = new();
    private readonly List<object> _statuses = new();
    private readonly List<object> _groupChanges = new();
    private readonly List<object> _messages = new();
    private readonly List<object> _uploads = new();
    private readonly Dictionary<string, Connection> _connections = new();

    public class Connection
    {
        public string ConnectionId { get; set; }
        public string ClientId { get; set; }
        public string ClientIp { get; set; }
        public string ClientVersion { get; set; }
        public string OsImageVersion { get; set; }
        public HashSet<string> Groups { get; set; } = new();
        public DateTime ConnectedAt { get; set; } = DateTime.UtcNow;
        public DateTime? DisconnectedAt { get; set; }
        public Microsoft.AspNetCore.SignalR.HubCallerContext Context { get; set; }
    }

    public void AddRequest(string method, string path, int status) =>
        Add(_requests, new { time = DateTime.UtcNow, method, path, status });

    public void AddStatus(JsonNode status) => Add(_statuses, new { time = DateTime.UtcNow, status });

    public void AddUpload(object upload) => Add(_uploads, upload);

    public void Connected(Connection connection)
    {
        lock (_lock) _connections[connection.ConnectionId] = connection;
    }

    public void Disconnected(string connectionId)
    {
        lock (_lock)
            if (_connections.TryGetValue(connectionId, out Connection c)) c.DisconnectedAt = DateTime.UtcNow;
    }

    public void ChangeGroups(string connectionId, bool join, List<string> groups)
    {
        lock (_lock)
        {
            if (!_connections.TryGetValue(connectionId, out Connection c)) return;
            if (join) c.Groups.UnionWith(groups);
            else c.Groups.ExceptWith(groups);
            _groupChanges.Add(new { time = DateTime.UtcNow, connectionId, clientId = c.ClientId, action = join ? "join" : "leave", groups });
        }
    }

    // A message as it went through the hub: from a device (SendMessage) or from a tester (POST /tester/send).
    public void AddMessage(string source, string connectionId, IEnumerable<string> to, string json)
    {
        JsonNode message;
        try { message = JsonNode.Parse(json); }
        catch (Exception) { message = JsonValue.Create(json); }
        lock (_lock)
        {
            string clientId = connectionId != null && _connections.TryGetValue(connectionId, out Connection c) ? c.ClientId : null;
            _messages.Add(new { time = DateTime.UtcNow, source, connectionId, clientId, to = to.ToList(), message });
        }
    }

    // Live connections that belong to any of the groups.
    public int MembersOf(IEnumerable<string> groups)
    {
        lock (_lock)
            return _connections.Values.Count(c => c.DisconnectedAt == null && c.Groups.Overlaps(groups));
    }

    // The server closes the live connections that belong to any of the groups (their clients do not reconnect by themselves).
    public int Close(IEnumerable<string> groups)
    {
        List<Connection> closed;
        lock (_lock)
            closed = _connections.Values.Where(c => c.DisconnectedAt == null && c.Groups.Overlaps(groups)).ToList();
        closed.ForEach(c => c.Context.Abort());
        return closed.Count;
    }

    public object Snapshot()
    {
        lock (_lock)
            return new
            {
                connections = _connections.Values.Select(c => new
                {
                    c.ConnectionId, c.ClientId, c.ClientIp, c.ClientVersion, c.OsImageVersion,
                    groups = c.Groups.ToList(), c.ConnectedAt, c.DisconnectedAt
                }).ToList(),
                groupChanges = _groupChanges.ToList(),
                messages = _messages.ToList(),
                statuses = _statuses.ToList(),
                uploads = _uploads.ToList(),
                requests = _requests.ToList()
            };
    }

    private void Add(List<object> list, object entry)
    {
        lock (_lock) list.Add(entry);
    }
}
