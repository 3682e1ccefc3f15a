// Stand-in for the Artemis management server (a server that commands devices), written from the device's calls
// (ArtemisRestClient and its handlers, DownloadService, RecordingService, MessageService). On loopback only:
// - REST under /api/ (header X-Api-Key must equal the setting ApiKey, else 401): configurations, status, files, updates,
//   served from the data folder; uploads saved to the upload folder;
// - the SignalR hub /message-hub (MessageHub.cs);
// - for a tester: POST /tester/send (a message to device groups), POST /tester/close (the server closes the groups'
//   hub connections) and GET /tester/log (what devices did).
// State is kept in memory (uploads on disk). Settings: appsettings.json, overridable with --Name value.
using System.Reflection;
using System.Text.Json.Nodes;
using Artemis.Stub;
using Microsoft.AspNetCore.SignalR;

string projectDirectory = typeof(StubState).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
    .First(a => a.Key == "ProjectDirectory").Value;
WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = projectDirectory });
builder.Services.AddSignalR();
builder.Services.AddSingleton<StubState>();
WebApplication app = builder.Build();

string apiKey = app.Configuration["ApiKey"];
string dataDirectory = Path.Combine(projectDirectory, app.Configuration["DataDirectory"] ?? "data");
string uploadDirectory = Path.Combine(projectDirectory, app.Configuration["UploadDirectory"] ?? "uploads");
StubState state = app.Services.GetRequiredService<StubState>();
object fileIdLock = new();

app.Use(async (context, next) =>
{
    if (!context.Request.Path.StartsWithSegments("/api"))
    {
        await next();
        return;
    }
    if (context.Request.Headers["X-Api-Key"] == apiKey) await next();
    else context.Response.StatusCode = StatusCodes.Status401Unauthorized;
    state.AddRequest(context.Request.Method, context.Request.Path + context.Request.QueryString, context.Response.StatusCode);
});

app.MapGet("/api/brivazo", () => DataFile(Path.Combine(dataDirectory, "brivazo.json"), "application/json"));
app.MapGet("/api/opra", () => DataFile(Path.Combine(dataDirectory, "opra.json"), "application/json"));

app.MapPost("/api/service/status", async (HttpRequest request) =>
{
    JsonNode status;
    try { status = await JsonNode.ParseAsync(request.Body); }
    catch (Exception) { return Results.BadRequest(); }
    state.AddStatus(status);
    return Results.Json(true);
});

app.MapGet("/api/files/download", (int? fileId) => DataFile(FindFile(fileId), "application/octet-stream"));

app.MapPost("/api/files/upload", async (HttpRequest request) =>
{
    if (!request.HasFormContentType) return Results.BadRequest();
    IFormCollection form = await request.ReadFormAsync();
    IFormFile file = form.Files.FirstOrDefault();
    if (file == null) return Results.BadRequest();
    int.TryParse(form["typeId"].FirstOrDefault() ?? request.Query["typeId"].FirstOrDefault(), out int typeId);

    string originalFilename = Path.GetFileName(file.FileName);
    int id;
    string saveFilename;
    lock (fileIdLock)
    {
        id = FileIds().DefaultIfEmpty(0).Max() + 1;
        saveFilename = $"{id}-{originalFilename}";
        Directory.CreateDirectory(uploadDirectory);
        File.Create(Path.Combine(uploadDirectory, saveFilename)).Dispose();
    }
    await using (FileStream saved = File.Create(Path.Combine(uploadDirectory, saveFilename)))
        await file.CopyToAsync(saved);

    var uploaded = new
    {
        id, typeId, saveDirectory = uploadDirectory, saveFilename, originalFilename, formFieldName = file.Name,
        encryptionScheme = 0, size = file.Length
    };
    state.AddUpload(new { time = DateTime.UtcNow, uploaded });
    return Results.Json(uploaded);
});

app.MapGet("/api/updates/{clientType}/{file}", (string clientType, string file) =>
    DataFile(Path.Combine(dataDirectory, "updates", Path.GetFileName(clientType), Path.GetFileName(file)),
        file.EndsWith(".txt") || file.EndsWith(".sha256") ? "text/plain" : "application/octet-stream"));

app.MapHub<MessageHub>("/message-hub");

// Tester: sends the body (a message's JSON) as ReceiveMessage to each ?group= (or, without one, to the groups in its "to").
app.MapPost("/tester/send", async (HttpRequest request, IHubContext<MessageHub> hub) =>
{
    string json = await new StreamReader(request.Body).ReadToEndAsync();
    try { JsonNode.Parse(json); }
    catch (Exception) { return Results.BadRequest("The body is not JSON."); }
    List<string> groups = request.Query["group"].Where(g => !string.IsNullOrEmpty(g)).ToList();
    if (groups.Count == 0) groups = MessageHub.ReadTo(json);
    if (groups.Count == 0) return Results.BadRequest("No group: give ?group= or a \"to\" in the message.");

    state.AddMessage("tester", null, groups, json);
    await hub.Clients.Groups(groups).SendAsync("ReceiveMessage", json);
    return Results.Json(new { groups, connections = state.MembersOf(groups) });
});

// Tester: the server closes the hub connections of each ?group= (as a server that drops a device); the device starts it again.
app.MapPost("/tester/close", (HttpRequest request) => Results.Json(new { closed = state.Close(request.Query["group"].ToList()) }));

app.MapGet("/tester/log", () => Results.Json(state.Snapshot()));

app.Run();

IResult DataFile(string path, string contentType) =>
    path != null && File.Exists(path) ? Results.File(path, contentType) : Results.NotFound();

// Files are named "{id}-{name}", in data/files (served in the configurations) and in the upload folder.
IEnumerable<string> StoredFiles() =>
    new[] { Path.Combine(dataDirectory, "files"), uploadDirectory }.Where(Directory.Exists).SelectMany(Directory.GetFiles);

IEnumerable<int> FileIds() =>
    StoredFiles().Select(f => int.TryParse(Path.GetFileName(f).Split('-')[0], out int id) ? id : 0);

string FindFile(int? fileId) =>
    fileId == null ? null : StoredFiles().FirstOrDefault(f => Path.GetFileName(f).StartsWith($"{fileId}-"));
