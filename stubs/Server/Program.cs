// Stand-in server for what the installer talks to and cannot be had here: the vendor's installer
// service, its settings file and downloads, the backup server's plan API and the Passaporte
// sign-in service (on the INSTALLER_SERVER port), and the customer's local Mellevia Backup (HTTP
// on 8768, progress web socket on 9257) and Updater (8766). Every answer is computed from the
// files in Data/ and the request; every download is the stand-in setup program of stubs/Setup.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

// Loads the customers, Passaporte users and local program versions from Data/ once at start-up and
// serves every route on every listening address, so a route does not depend on the port it
// imitates; only the progress web socket checks its port. Download lists carry the MD5 of the
// newest Setup.exe under stubs/Setup/bin, and that same file is served for any path ending in
// .exe. A restore request returns at once and runs Restore in the background. Restore waits up to
// 600 × 100 ms for an open socket not yet claimed, claims it with TryUpdate and streams its
// messages to that socket. Posted configs are only kept in memory, keyed by the crm header.
var builder = WebApplication.CreateBuilder(args);
var installerServer = Environment.GetEnvironmentVariable("INSTALLER_SERVER") ?? "http://127.0.0.1:5080";
builder.WebHost.UseUrls(installerServer, "http://127.0.0.1:8768", "http://127.0.0.1:8766", "http://127.0.0.1:9257");
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
app.UseWebSockets();

var dataDir = Path.Combine(app.Environment.ContentRootPath, "Data");
var jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
T Read<T>(string name) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dataDir, name)), jsonOptions)!;
var clientes = Read<List<Cliente>>("clientes.json");
var usuarios = Read<List<JsonObject>>("passaporte.json");
var locais = Read<JsonObject>("locais.json");
var configs = new ConcurrentDictionary<string, string>();
var sockets = new ConcurrentDictionary<WebSocket, bool>();

Cliente? Find(string? crm) => clientes.FirstOrDefault(c => c.codigoCRM == crm);
string Digits(string? text) => new string((text ?? "").Where(char.IsDigit).ToArray());
string SetupPath() => Directory.GetFiles(Path.Combine(app.Environment.ContentRootPath, "..", "Setup", "bin"), "Setup.exe", SearchOption.AllDirectories)
    .OrderByDescending(File.GetLastWriteTimeUtc).First();
IResult NotFound(string crm) => Results.Text($"Cliente {crm} não encontrado.", statusCode: 404);

// Installer service
app.MapGet("/api/installer/client", (string crm, string? documento) =>
{
    var c = Find(crm);
    if (c == null) return NotFound(crm);
    if (documento != null && Digits(documento) != Digits(c.cnpj))
        return Results.Text($"O documento informado não corresponde ao cliente {crm}.", statusCode: 400);
    return Results.Json(new { c.idCrm, c.codigoCRM, c.nome, c.cnpj, c.inadimplente });
});

app.MapGet("/api/installer/client/products", (string crm) =>
{
    var c = Find(crm);
    if (c == null) return NotFound(crm);
    return Results.Json(c.linhas.Select(l => new { l.linha, produtos = l.produtos.Select(p => new { p.nome, p.id_aplicativo_updc, p.id_bimer }) }));
});

app.MapPost("/api/installer/client/products/download", (HttpRequest request, DownloadRequest body) =>
{
    var c = Find(body.crm);
    if (c == null) return NotFound(body.crm);
    var checksum = Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(SetupPath())));
    var aplicativos = c.linhas.SelectMany(l => l.produtos).Where(p => body.aplicativoIds.Contains(p.id_aplicativo_updc));
    return Results.Json(aplicativos.Select(p => new
    {
        p.id_aplicativo_updc,
        p.versao,
        p.id_versao,
        url_download = $"{request.Scheme}://{request.Host}/downloads/{p.id_versao}/Setup.exe",
        checksum
    }));
});

app.MapGet("/api/installer/client/process-status", (string crm) => Results.Json(new { running = false }));

app.MapGet("/api/client/cloudfiles", (string crm) =>
{
    var c = Find(crm);
    return c == null ? NotFound(crm) : Results.Json(c.backupsNuvem.Select(b => new { b.key }));
});

// Backup server
app.MapGet("/plan/status", (string crm) =>
{
    var c = Find(crm);
    return c == null ? NotFound(crm) : Results.Json(new { active = c.planoNuvem > 0 });
});

// Passaporte
app.MapPost("/api/login", (LoginRequest login) =>
{
    var usuario = usuarios.FirstOrDefault(u => (string?)u["usuario"]?["emailUsuario"] == login.email && (string?)u["senha"] == login.senha);
    if (usuario == null) return Results.Text("E-mail ou senha inválidos.", statusCode: 401);
    return Results.Json(new { token = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(login.email + DateTime.UtcNow.Ticks))), usuario = usuario["usuario"] });
});

// Settings file and downloads: the path is kept from the vendor's address.
app.MapGet("/{**path}", (string path) =>
{
    if (path.EndsWith("settings.json")) return Results.File(Path.Combine(dataDir, "settings.json"), "application/json");
    if (path.EndsWith(".exe")) return Results.File(SetupPath(), "application/octet-stream");
    return Results.NotFound();
});

// Mellevia Backup
app.MapGet("/v1/info", () => Results.Json(new { version = (string?)locais["backup"] }));

app.MapGet("/v1/storage", (HttpRequest request) =>
{
    var crm = request.Headers["crm"].ToString();
    var c = Find(crm);
    return c == null ? NotFound(crm) : Results.Json(new { size = c.planoNuvem });
});

app.MapPost("/v1/configs", async (HttpRequest request) =>
{
    configs[request.Headers["crm"].ToString()] = await new StreamReader(request.Body).ReadToEndAsync();
    return Results.Ok();
});

app.MapPost("/v1/restore", (RestoreRequest restore) =>
{
    if (Find(restore.crm) == null) return NotFound(restore.crm);
    _ = Task.Run(() => Restore(restore.crm, restore.backup));
    return Results.Text("Restauração iniciada.");
});

// Updater
app.MapPost("/json-webscript/statusupdater", () =>
    Results.Json(new { StatusUpdaterResult = new { Configuracao = new { Versao = (string?)locais["updater"] } } }));

// Mellevia Backup's progress web socket: each client gets the messages of one restore.
app.Use(async (context, next) =>
{
    if (context.Connection.LocalPort != 9257 || !context.WebSockets.IsWebSocketRequest)
    {
        await next();
        return;
    }

    using var ws = await context.WebSockets.AcceptWebSocketAsync();
    sockets[ws] = false;
    try
    {
        var buffer = new byte[1024];
        while (ws.State == WebSocketState.Open)
        {
            var result = await ws.ReceiveAsync(buffer, CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Close)
                await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }
    }
    catch (WebSocketException) { }
    sockets.TryRemove(ws, out _);
});

async Task Restore(string crm, string backup)
{
    WebSocket? ws = null;
    for (var wait = 0; ws == null && wait < 600; wait++)
    {
        ws = sockets.FirstOrDefault(s => !s.Value && s.Key.State == WebSocketState.Open).Key;
        if (ws == null) await Task.Delay(100);
    }
    if (ws == null || !sockets.TryUpdate(ws, true, false)) return;

    Task Send(string channel, string data) => ws.SendAsync(
        Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { channel, data })), WebSocketMessageType.Text, true, CancellationToken.None);
    Task Progress(int percent) => Send("backup-restore-v2", JsonSerializer.Serialize(new { status = "CONTINUE", message = JsonSerializer.Serialize(new { percent }) }));

    try
    {
        var cloud = Find(crm)?.backupsNuvem.FirstOrDefault(b => b.key == backup);
        if (cloud != null)
        {
            var name = cloud.key.Split('/').Last();
            for (var percent = 0; percent <= 100; percent += 25)
                await Send("backup-automatic", $"{(percent == 0 ? "START" : percent == 100 ? "END" : "CONTINUE")};{name};{{\"percent\":{percent}}}");
            for (var percent = 25; percent <= 100; percent += 25)
                await Progress(percent);
        }
        else if (File.Exists(backup))
        {
            using var file = File.OpenRead(backup);
            var chunk = new byte[Math.Max(1, file.Length / 4 + 1)];
            long read = 0;
            int count;
            while ((count = await file.ReadAsync(chunk)) > 0)
                await Progress((int)((read += count) * 100 / file.Length));
        }
        else
        {
            var error = JsonSerializer.Serialize(new { status = "ERROR", message = $"O arquivo de backup {Path.GetFileName(backup)} não foi encontrado." });
            await Send("backup-restore", $"restore;{crm};ERROR;[Erro] {error}");
            return;
        }

        await Send("backup-restore-v2", JsonSerializer.Serialize(new { status = "END", message = "Restauração concluída." }));
    }
    catch (WebSocketException) { }
}

app.Run();

record Aplicativo(string nome, long id_aplicativo_updc, string id_bimer, string versao, long id_versao);
record Linha(string linha, List<Aplicativo> produtos);
record BackupNuvem(string key);
record Cliente(string codigoCRM, string idCrm, string cnpj, string nome, bool inadimplente, long planoNuvem, List<Linha> linhas, List<BackupNuvem> backupsNuvem);
record DownloadRequest(string crm, List<long> aplicativoIds);
record LoginRequest(string email, string senha);
record RestoreRequest(string crm, string backup);
