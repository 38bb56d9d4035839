// Stand-in for the licensing service, which cannot be had here. It serves the service's API on
// https://localhost:$LICENSING_PORT from data/apps.json and the config folders under data/configs.
// As a licence server it always refuses: no app is licensed or usable, no trial is ever active or
// started, and paid apps' configs answer 403. Sign-in tokens are "mailed" by writing them to
// $LICENSING_OUTBOX/<address>.txt.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

// Keeps sign-in tokens and sessions only in memory, so a restart forgets every sign-in, and
// rereads apps.json on every request, so edits to the catalogue apply without a restart. Each new
// token request replaces that address's previous token, a successful login removes it, and a
// failed one leaves it usable. Both configs endpoints answer 401 when not signed in, then 404 for
// an unknown app, then 403 for a paid app.
var builder = WebApplication.CreateBuilder(args);
string state = Environment.GetEnvironmentVariable("LICENSING_STATE") ?? "state";
string outbox = Environment.GetEnvironmentVariable("LICENSING_OUTBOX") ?? Path.Combine(state, "outbox");
string dataDir = Path.Combine(builder.Environment.ContentRootPath, "data");
var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(state, "cert.pem"), Path.Combine(state, "key.pem"));
builder.WebHost.ConfigureKestrel(k => k.ListenLocalhost(int.Parse(Environment.GetEnvironmentVariable("LICENSING_PORT") ?? "5443"),
    l => l.UseHttps(certificate)));
var app = builder.Build();

var tokens = new ConcurrentDictionary<string, string>();
var sessions = new ConcurrentDictionary<string, string>();
JsonObject Data() => JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "apps.json")))!.AsObject();
JsonObject? FindApp(string uuid) => Data()["apps"]!.AsArray().Select(a => a!.AsObject()).FirstOrDefault(a => (string?)a["uuid"] == uuid);
bool SignedIn(HttpRequest request) => request.Headers.Authorization.ToString() is var auth
    && auth.StartsWith("Bearer ") && sessions.ContainsKey(auth["Bearer ".Length..]);
bool IsFree(JsonObject a) => (string?)a["pricing"]?["scheme"] == "free";
JsonObject WithLogo(JsonObject o)
{
    if (Data()["company_logo"] is JsonNode logo) o["company_logo"] = logo.DeepClone();
    return o;
}
// Why the user may not have the app's configs, or null when they may.
IResult? ConfigsRefused(HttpRequest request, JsonObject? a)
    => !SignedIn(request) ? Results.Unauthorized() : a == null ? Results.NotFound() : !IsFree(a) ? Results.StatusCode(403) : null;
// The configs the app offers on the request's channel.
JsonArray ConfigList(JsonObject a, HttpRequest request)
    => (a[request.Query["beta"] == "true" ? "configs_beta" : "configs"] ?? new JsonArray()).AsArray();

app.MapPost("/api/login/token", async (HttpRequest request) =>
{
    string? email = (string?)(await request.ReadFromJsonAsync<JsonObject>())?["email"];
    if (string.IsNullOrWhiteSpace(email)) return Results.BadRequest();
    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
    tokens[email] = token;
    Directory.CreateDirectory(outbox);
    File.WriteAllText(Path.Combine(outbox, email + ".txt"), token + "\n");
    Console.WriteLine($"Sign-in token for {email}: {token}");
    return Results.Json(WithLogo(new JsonObject { ["generated_token"] = true }));
});

app.MapPost("/api/login", async (HttpRequest request) =>
{
    var body = await request.ReadFromJsonAsync<JsonObject>();
    string email = (string?)body?["email"] ?? "";
    if (!tokens.TryGetValue(email, out var token) || token != (string?)body?["token"])
        return Results.Json(new JsonObject { ["invalid_token"] = true });
    tokens.TryRemove(email, out _);
    string session = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    sessions[session] = email;
    return Results.Json(WithLogo(new JsonObject { ["session"] = session }));
});

app.MapGet("/api/apps", (HttpRequest request) =>
{
    if (!SignedIn(request)) return Results.Unauthorized();
    var apps = Data()["apps"]!.AsArray();
    foreach (var a in apps.Select(n => n!.AsObject()))
    {
        a.Remove("configs");
        a.Remove("configs_beta");
        // Refused, whatever the catalogue says: never licensed or usable, no trial running.
        a["licensed"] = false;
        a["may_use"] = false;
        a["trial"] = new JsonObject { ["active"] = false, ["available"] = (bool?)a["trial"]?["available"] ?? false };
        a["subscriptions"] = new JsonObject { ["subscriptions"] = new JsonArray() };
    }
    return Results.Json(new JsonObject { ["apps"] = apps.DeepClone() });
});

app.MapPost("/api/apps/{uuid}/trial", (HttpRequest request, string uuid)
    => !SignedIn(request) ? Results.Unauthorized() : FindApp(uuid) == null ? Results.NotFound() : Results.StatusCode(403));

app.MapGet("/api/configs/{uuid}", (HttpRequest request, string uuid) =>
{
    var a = FindApp(uuid);
    return ConfigsRefused(request, a) ?? Results.Json(new JsonObject { ["configs"] = ConfigList(a!, request).DeepClone() });
});

app.MapGet("/api/configs/{uuid}/{name}", (HttpRequest request, string uuid, string name) =>
{
    var a = FindApp(uuid);
    if (ConfigsRefused(request, a) is IResult refused) return refused;
    string folder = Path.Combine(dataDir, "configs", uuid, name);
    if (!ConfigList(a!, request).Any(c => (string?)c!["name"] == name) || !Directory.Exists(folder)) return Results.NotFound();
    var zip = new MemoryStream();
    ZipFile.CreateFromDirectory(folder, zip);
    return Results.File(zip.ToArray(), "application/zip", name + ".zip");
});

app.Run();
