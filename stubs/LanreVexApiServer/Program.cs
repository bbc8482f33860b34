// Stand-in for the LanreVex web API server, which cannot be had: a small working replacement written from
// the calls of the client (LanreVex.CommonLibrary.WebAPI). It holds the users of data/users.json, serves the
// surfaces of data/, accepts models and gives their view path, and stands in for the social sign-in providers
// and the site pages the add-in links to. It binds to 127.0.0.1 (http://127.0.0.1:5080 unless --urls says else).
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

string dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
string modelsFolder = Directory.CreateTempSubdirectory("lanrevex-models-").FullName;
var users = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "users.json")))!["Users"]!.AsArray()
    .ToDictionary(user => (string)user!["Email"]!, user => user!, StringComparer.OrdinalIgnoreCase);
var tokens = new ConcurrentDictionary<string, string>();
var socialSessions = new ConcurrentDictionary<string, string>();
var models = new ConcurrentDictionary<string, JsonObject>();

IResult Error(int status, string error) => Results.Json(new { Error = error }, statusCode: status);

object SignIn(string email)
{
    string token = Guid.NewGuid().ToString("N");
    tokens[token] = email;
    return new { Email = email, AccessToken = token };
}

JsonNode UserOf(HttpRequest request)
{
    string header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && tokens.TryGetValue(header.Substring(7), out string email) ? users[email] : null;
}

app.MapPost("/api/auth/login", (JsonObject credentials) =>
{
    string email = (string)credentials["Email"] ?? string.Empty;
    if (!users.TryGetValue(email, out JsonNode user))
        return Error(404, "UserNotFound");
    if ((bool?)user["OldSite"] == true)
        return Error(409, "OldSiteUser");
    if ((string)user["Password"] != (string)credentials["Password"])
        return Error(401, "InvalidPassword");
    return Results.Json(SignIn((string)user["Email"]));
});

app.MapPost("/api/auth/social/{provider}", (string provider, HttpRequest request) =>
{
    string session = Guid.NewGuid().ToString("N");
    socialSessions[session] = null;
    string signInUrl = $"{request.Scheme}://{request.Host}/social/{Uri.EscapeDataString(provider)}/authorize?session={session}";
    return Results.Json(new { Session = session, SignInUrl = signInUrl });
});

// The social sign-in providers' stand-in: the user's browser lands here and is signed in at once.
app.MapGet("/social/{provider}/authorize", (string provider, string session) =>
{
    if (!socialSessions.ContainsKey(session))
        return Results.NotFound("Unknown sign-in session.");
    string email = $"{provider.ToLowerInvariant()}.user@social.example";
    users.TryAdd(email, new JsonObject { ["Email"] = email, ["SelectedSurface"] = "sample-surface" });
    socialSessions[session] = email;
    return Results.Content($"Signed in with {provider} (stand-in). You can close this window.", "text/plain");
});

app.MapGet("/api/auth/social/sessions/{session}", (string session) =>
{
    if (!socialSessions.TryGetValue(session, out string email))
        return Error(404, "UnknownSession");
    if (email == null)
        return Results.Json(new { });
    socialSessions.TryRemove(session, out _);
    return Results.Json(SignIn(email));
});

app.MapGet("/api/surfaces/selected", (HttpRequest request) =>
{
    JsonNode user = UserOf(request);
    if (user == null)
        return Error(401, "Unauthorized");
    string surface = Path.Combine(dataFolder, Path.GetFileName((string)user["SelectedSurface"] ?? string.Empty) + ".json");
    return File.Exists(surface) ? Results.Content(File.ReadAllText(surface), "application/json") : Error(404, "NoSelectedSurface");
});

app.MapPost("/api/models", async (HttpRequest request) =>
{
    JsonNode user = UserOf(request);
    if (user == null)
        return Error(401, "Unauthorized");
    IFormCollection form = await request.ReadFormAsync();
    IFormFile file = form.Files["File"];
    if (file == null || string.IsNullOrWhiteSpace(form["Name"]))
        return Error(400, "ModelMissing");
    string id = Guid.NewGuid().ToString("N");
    using (FileStream stored = File.Create(Path.Combine(modelsFolder, id + Path.GetExtension(file.FileName))))
        await file.CopyToAsync(stored);
    models[id] = new JsonObject
    {
        ["Name"] = form["Name"].ToString(), ["Latitude"] = form["Latitude"].ToString(),
        ["Longitude"] = form["Longitude"].ToString(), ["Owner"] = (string)user["Email"], ["Size"] = file.Length
    };
    return Results.Json(new { ViewPath = $"view/{id}" });
});

app.MapGet("/view/{id}", (string id) => models.TryGetValue(id, out JsonObject model)
    ? Results.Content($"LanreVex model view (stand-in): {model.ToJsonString()}", "text/plain")
    : Results.NotFound());

// The pages of the site that the add-in opens (account, privacy, register, ...).
app.MapGet("/{page?}", (string page) => Results.Content($"LanreVex site (stand-in): {page ?? "home"}", "text/plain"));

app.Run();
