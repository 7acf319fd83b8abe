// Stand-in for the CysaTra hub, its Discord sign-in service and the game download, none of which
// can be had here. It serves a plain page that drives the launcher's jobs, a small game zip at
// DOWNLOAD_URL, and a sign-in that hands out tickets for the launcher's loopback callback.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

var app = WebApplication.Create(args);
var tickets = new ConcurrentDictionary<string, bool>();
var sessions = new ConcurrentDictionary<string, bool>();
const string SessionCookie = "hub_session";

static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

app.MapGet("/hub/home", (HttpRequest request) =>
{
    bool signedIn = request.Cookies.TryGetValue(SessionCookie, out string? session) && sessions.ContainsKey(session);
    return Results.Content(HomePage.Replace("{{signedIn}}", signedIn ? "Signed in" : "Not signed in"), "text/html; charset=utf-8");
});

app.MapGet("/favicon.svg", () => Results.Content(
    "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 16 16\"><rect width=\"16\" height=\"16\" fill=\"#06090d\"/></svg>",
    "image/svg+xml"));

app.MapGet("/test.zip", () =>
{
    using var buffer = new MemoryStream();
    using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
    {
        using (var writer = new StreamWriter(zip.CreateEntry("version.txt").Open()))
            writer.Write("1.0.0");
        using (var writer = new StreamWriter(zip.CreateEntry("Windows/placeholder.txt").Open()))
            writer.Write("Placeholder for the game build.");
    }
    return Results.File(buffer.ToArray(), "application/zip", "test.zip");
});

app.MapGet("/api/auth/hub/discord", (int? port, string? state) =>
{
    if (port == null || string.IsNullOrEmpty(state))
        return Results.BadRequest("port and state are required");
    string ticket = NewToken();
    tickets[ticket] = true;
    return Results.Redirect($"http://127.0.0.1:{port}/callback?ticket={ticket}&state={Uri.EscapeDataString(state)}");
});

app.MapGet("/api/auth/hub/claim", (string? ticket, HttpResponse response) =>
{
    // Each ticket is claimed once.
    if (ticket == null || !tickets.TryRemove(ticket, out _))
        return Results.BadRequest("unknown ticket");
    string session = NewToken();
    sessions[session] = true;
    response.Cookies.Append(SessionCookie, session, new CookieOptions { HttpOnly = true, Path = "/", Expires = DateTimeOffset.UtcNow.AddDays(30) });
    return Results.Redirect("/hub/home");
});

app.Run("http://localhost:3001");

partial class Program
{
    const string HomePage = """
        <!doctype html>
        <html>
        <head>
        <meta charset="utf-8">
        <title>CysaTra Hub</title>
        <link rel="icon" href="/favicon.svg" type="image/svg+xml">
        </head>
        <body>
        <h1>CysaTra Hub (stand-in)</h1>
        <p id="account">{{signedIn}}</p>
        <button onclick="chrome.webview.hostObjects.native.StartDiscordLogin()">Sign in with Discord</button>
        <button onclick="chrome.webview.hostObjects.native.CancelDiscordLogin()">Cancel sign-in</button>
        <p>
        <button onclick="chrome.webview.postMessage('file')">Choose folder</button>
        <button onclick="chrome.webview.postMessage('download')">Install</button>
        <button onclick="chrome.webview.postMessage('pause')">Pause</button>
        <button onclick="chrome.webview.postMessage('resume')">Resume</button>
        <button onclick="chrome.webview.postMessage('launch')">Launch</button>
        </p>
        <pre id="stores">{}</pre>
        <script>
        // The launcher posts {store, state}: state is merged into the store of that name.
        const stores = {};
        window.chrome?.webview?.addEventListener("message", e => {
            stores[e.data.store] = Object.assign(stores[e.data.store] || {}, e.data.state);
            document.getElementById("stores").textContent = JSON.stringify(stores, null, 2);
        });
        </script>
        </body>
        </html>
        """;
}
