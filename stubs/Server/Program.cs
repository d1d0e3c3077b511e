// Stand-in for the ZenraTix backend API: serves every route the player's DataProvider calls and the
// media files. Channels, schedules, presentations, dev data, users and commands are read from the
// data folder on each request, so they can be edited while players run; devices, assignments, logs
// and answers are written there. Tokens live in memory: a restart forgets them.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

var data = Path.GetFullPath(args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault() ?? "server-data");
if (!Directory.Exists(data))
{
    var seed = Path.Combine(AppContext.BaseDirectory, "seed");
    foreach (var file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
    {
        var target = Path.Combine(data, Path.GetRelativePath(seed, file));
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.Copy(file, target);
    }
}

var app = WebApplication.CreateBuilder(args).Build();
var tokens = new ConcurrentDictionary<string, string>();
var gate = new object();
var indented = new JsonSerializerOptions { WriteIndented = true };

string PathOf(string name) => Path.Combine(data, name);
JsonNode Read(string name) => File.Exists(PathOf(name)) ? JsonNode.Parse(File.ReadAllText(PathOf(name))) : new JsonArray();
void Write(string name, JsonNode node) => File.WriteAllText(PathOf(name), node.ToJsonString(indented));
string Media(HttpRequest request, string name) => name == null || name.StartsWith("http") ? name : $"{request.Scheme}://{request.Host}/media/{name}";
async Task<JsonNode> Body(HttpRequest request) => JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
string Text(JsonNode node, string name) => node?[name]?.GetValue<string>();

void Append(string name, object entry)
{
    lock (gate) File.AppendAllText(PathOf(name), JsonSerializer.Serialize(entry) + "\n");
}

JsonArray Array(string name) => Read(name).AsArray();
JsonNode ById(string name, int id) => Array(name).FirstOrDefault(x => (int)x["id"] == id);

// A presentation's meta as the player reads it: JSON text with absolute image addresses.
string Meta(HttpRequest request, JsonNode meta)
{
    meta = meta?.DeepClone() ?? new JsonObject();
    foreach (var o in meta["objects"]?.AsArray() ?? new JsonArray())
        if (Text(o, "type") == "image") o["src"] = Media(request, Text(o, "src"));
    if (meta["backgroundImage"] is JsonObject background) background["src"] = Media(request, Text(background, "src"));
    return meta.ToJsonString();
}

app.Use(async (context, next) =>
{
    var path = context.Request.Path;
    var auth = context.Request.Headers.Authorization.ToString();
    if (path.StartsWithSegments("/api") && path != "/api/token" && !(auth.StartsWith("Bearer ") && tokens.ContainsKey(auth.Substring(7))))
    {
        context.Response.StatusCode = 401;
        return;
    }
    await next();
});

app.MapPost("/api/token", (HttpRequest request) =>
{
    var user = request.Form["username"].ToString();
    if (Text(Read("users.json"), user) is not { } password || password != request.Form["password"])
        return Results.BadRequest(new { error = "invalid_grant" });
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = user;
    return Results.Ok(new { access_token = token, expires_in = 86400 });
});

app.MapGet("/api/channels/all", () => Array("channels.json").Select(c => new { id = (int)c["id"], name = Text(c, "name"), schedulesCount = c["schedules"]?.AsArray().Count ?? 0 }));

app.MapPost("/api/devices/register", async (HttpRequest request) =>
{
    var body = await Body(request);
    lock (gate)
    {
        var devices = Array("devices.json");
        var device = devices.FirstOrDefault(d => Text(d, "uid") == Text(body, "Uid"));
        if (device == null)
        {
            device = new JsonObject { ["id"] = devices.Select(d => (int)d["id"]).DefaultIfEmpty(0).Max() + 1, ["uid"] = Text(body, "Uid"), ["channelId"] = 0 };
            devices.Add(device);
        }
        device["name"] = Text(body, "Name");
        device["playerVersion"] = Text(body, "PlayerVersion");
        device["platform"] = (int)body["Platform"];
        Write("devices.json", devices);
        return new { id = (int)device["id"] };
    }
});

app.MapPost("/api/player/channel/{channel}/assign/{uid}", (int channel, string uid) =>
{
    lock (gate)
    {
        var devices = Array("devices.json");
        var device = devices.FirstOrDefault(d => Text(d, "uid") == uid);
        if (device == null) return 0;
        device["channelId"] = channel;
        Write("devices.json", devices);
        return (int)device["id"];
    }
});

app.MapGet("/api/schedules/channel/{channel}", (int channel, HttpRequest request) =>
{
    var modified = File.GetLastWriteTimeUtc(PathOf("channels.json"));
    var presentations = Array("presentations.json");
    JsonNode PresentationOf(JsonNode item) => presentations.FirstOrDefault(p => (int)p["id"] == (int?)item["presentation"]);
    var schedules = ById("channels.json", channel)?["schedules"]?.AsArray() ?? new JsonArray();
    return new
    {
        items = schedules.Select(s => new
        {
            id = (int)s["id"],
            lastModifiedOn = modified,
            playlistCacheModifiedOn = modified,
            playlistCacheVersion = (int)s["playlist"]["version"],
            playlistCacheData = new
            {
                id = (int)s["playlist"]["id"],
                name = Text(s["playlist"], "name"),
                duration = s["playlist"]["items"].AsArray().Sum(i => (double)i["duration"]),
                items = s["playlist"]["items"].AsArray().Select((i, order) => new
                {
                    order,
                    type = (int)i["type"],
                    duration = (double)i["duration"],
                    name = Text(i, "media") ?? Text(PresentationOf(i), "name"),
                    mediaUri = Media(request, Text(i, "media")),
                    size = Text(i, "media") is { } media && File.Exists(PathOf("media/" + media)) ? new FileInfo(PathOf("media/" + media)).Length : 0,
                    width = (int?)i["width"] ?? 0,
                    height = (int?)i["height"] ?? 0,
                    meta = PresentationOf(i) is { } presentation ? Meta(request, presentation["meta"]) : null,
                }),
            },
        }),
    };
});

app.MapGet("/api/dsplayer/{device}/channel/{channel}", (int device, int channel) => new
{
    playlistVersions = (ById("channels.json", channel)?["schedules"]?.AsArray() ?? new JsonArray())
        .Select(s => new { cacheId = (int)s["playlist"]["id"], playlistVersion = (int)s["playlist"]["version"], scheduleLastModifier = File.GetLastWriteTimeUtc(PathOf("channels.json")) }),
    commands = Array("commands.json").Where(c => (int)c["deviceId"] == device && c["answer"] == null),
});

app.MapPost("/api/player/commands/{device}/command/{id}", async (int device, int id, HttpRequest request) =>
{
    var body = await Body(request);
    lock (gate)
    {
        var commands = Array("commands.json");
        var command = commands.FirstOrDefault(c => (int)c["id"] == id && (int)c["deviceId"] == device);
        if (command == null) return false;
        command["answer"] = Text(body, "Response");
        Write("commands.json", commands);
        return true;
    }
});

app.MapDelete("/api/player/commands/{device}/command/{id}", (int device, int id) =>
{
    lock (gate)
    {
        var commands = Array("commands.json");
        foreach (var command in commands.Where(c => (int)c["id"] == id && (int)c["deviceId"] == device).ToList())
            commands.Remove(command);
        Write("commands.json", commands);
    }
});

app.MapPost("/api/devicelog/log", async (HttpRequest request) =>
{
    Append("devicelog.jsonl", await Body(request));
    return 1;
});

app.MapPost("/api/devicelog/device/{device}/playlist/{playlist}", (int device, int playlist) =>
{
    Append("playlistlog.jsonl", new { device, playlist, on = DateTime.UtcNow });
    return true;
});

app.MapPost("/api/videoerrorlog", async (HttpRequest request) =>
{
    Append("videoerrors.jsonl", await Body(request));
    return true;
});

app.MapGet("/api/presentations/all", () => Array("presentations.json").Select(p => new { id = (int)p["id"], name = Text(p, "name") }));

app.MapGet("/api/presentations/{id}", (int id, HttpRequest request) => ById("presentations.json", id) is not { } p ? Results.NotFound() : Results.Ok(new
{
    id,
    name = Text(p, "name"),
    mediaItemType = 1,
    duration = (double)p["duration"],
    width = 1920,
    height = 1080,
    meta = Meta(request, p["meta"]),
    lastModifiedOn = File.GetLastWriteTimeUtc(PathOf("presentations.json")),
}));

app.MapGet("/api/devplayer/data", (HttpRequest request) =>
{
    var dev = Read("devdata.json");
    return new { version = (int)dev["version"], data = Meta(request, dev["data"]) };
});

app.MapGet("/media/{name}", (string name) => File.Exists(PathOf("media/" + name)) ? Results.File(PathOf("media/" + name)) : Results.NotFound());

app.Run();
