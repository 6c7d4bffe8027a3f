// Stand-in for the SolleTec server: the routes SolleTecRestService calls, each taking the Payload the app posts
// (encrytedData = UTF-8 bytes of the request's JSON) and answering a Payload whose encrytedData is the JSON of
// the answer, or an empty body with the status code the app handles; plus the relying party's route that issues codes.
// Run: dotnet run --project stubs/SolleTecServer -- --urls http://127.0.0.1:5080
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using SharedClient;
using SolleTecServer;

var app = WebApplication.CreateBuilder(args).Build();
var state = new State();
Console.WriteLine("SolleTec server stand-in: shares in " + state.SharesDir);

IResult Answer(object answer) =>
    Results.Text(JsonConvert.SerializeObject(new SerializationService().ObjectToPayload(answer)), "application/json");
IResult Fail(int status) => Results.StatusCode(status);  // empty body: the app reads a body as a Payload
string Money(double v) => v.ToString("0.00", CultureInfo.InvariantCulture);
string Browser(HttpContext ctx)
{
    string ua = ctx.Request.Headers.UserAgent.ToString();
    return ua.Contains("MSIE") || ua.Contains("Trident") ? "internetexplorer" : ua.Contains("OPR") || ua.Contains("Opera") ? "opera"
         : ua.Contains("Firefox") ? "firefox" : ua.Contains("Chrome") ? "chrome" : ua.Contains("Safari") ? "safari" : "unknown";
}

// An app route: the request is read from the Payload (Newtonsoft reads its byte[] as base64 or as a number array),
// the handler runs under the state's lock, and any fault answers 500.
void Post<T>(string route, Func<T, HttpContext, IResult> handle) => app.MapPost(route, async (HttpContext ctx) =>
{
    try
    {
        string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        var payload = JsonConvert.DeserializeObject<Payload>(body);
        var request = JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(payload.encrytedData));
        lock (state) return handle(request, ctx);
    }
    catch (Exception e)
    {
        Console.Error.WriteLine(route + ": " + e.Message);
        return Fail(500);
    }
});

bool SecretOk(string appId, string secret)  // an application's secret is the one it first used
{
    if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(secret)) return false;
    return state.AppSecrets.TryAdd(appId, secret) || state.AppSecrets[appId] == secret;
}

const string A = "/api/authenticator/";

Post<GenerateSharesRequest>(A + "split", (r, ctx) => Answer(string.Join(",", state.Split(r.imageData))));

// The app sends a GenerateDeviceRequest; its other overload sends the share's bytes alone (a JSON string).
Post<Newtonsoft.Json.Linq.JToken>(A + "deviceid/create", (r, ctx) =>
{
    var req = r.Type == Newtonsoft.Json.Linq.JTokenType.String ? new GenerateDeviceRequest { share = r.ToObject<byte[]>() }
                                                                : r.ToObject<GenerateDeviceRequest>();
    if (req.share == null || req.share.Length == 0) return Fail(500);
    string id = State.DeviceId(req.share);
    state.Devices[id] = new Device();
    return Answer(id);
});

Post<ProcessQrRequest>(A + "solletec/validate", (r, ctx) =>
{
    if (state.Device(r.DeviceId) == null) return Fail(401);
    var c = state.Code(r.QrData);
    if (c == null || c.Status != AuthStatus.Waiting) return Fail(404);
    if (c.Level == QRSecurityLevel.PROTECTED)
    {
        if (r.QrPassword != c.Password) return Fail(401);  // "Invalid Password"
        c.Unlocked.Add(r.DeviceId);
    }
    return Answer(State.Info(c));
});

// Approve and deny: 401 for an unknown device, a PROTECTED code not unlocked by this device, or a Login, Payment or
// Transaction code of an account this device is not linked to; 404 for an unknown or answered code; 409 when this
// device already links an account of that name for the Activation code's application and user. Approving links it.
IResult Respond(ConfirmationRequest r, bool approve)
{
    if (state.Device(r.DeviceId) == null) return Fail(401);
    var c = state.Code(r.QrData);
    if (c == null || c.Status != AuthStatus.Waiting) return Fail(404);
    if (c.Level == QRSecurityLevel.PROTECTED && !c.Unlocked.Contains(r.DeviceId)) return Fail(401);
    bool linked = state.Linked(r.DeviceId, c);
    if ((c.Type is QRTypes.Login or QRTypes.Payment or QRTypes.Transaction) && !linked) return Fail(401);
    if (approve && c.Type == QRTypes.Activation)
    {
        if (state.Linked(r.DeviceId, c, r.AccountName)) return Fail(409);
        state.Links.Add(new Link { DeviceId = r.DeviceId, ApplicationId = c.Application, UserName = c.User, AccountName = r.AccountName });
    }
    c.Status = approve ? AuthStatus.Approved : AuthStatus.Denied;
    c.AccountName = r.AccountName;
    return Answer(true);
}
Post<ConfirmationRequest>(A + "solletec/approve", (r, ctx) => Respond(r, true));
Post<ConfirmationRequest>(A + "solletec/deny", (r, ctx) => Respond(r, false));

Post<DeleteAccountRequest>(A + "solletec/delete", (r, ctx) =>
{
    if (state.Device(r.DeviceId) == null) return Fail(401);
    int n = state.Links.RemoveAll(l => l.DeviceId == r.DeviceId && l.UserName == r.UserName
                                       && (string.IsNullOrEmpty(l.AccountName) || l.AccountName == r.AccountName));
    return n == 0 ? Fail(404) : Answer(true);
});

Post<string>(A + "solletec/extract", (uid, ctx) => state.Code(uid) is Code c ? Answer(State.QrText(c)) : Fail(404));
Post<string>(A + "solletec/status", (uid, ctx) =>
    Answer(new AuthenticationStatus { status = state.Code(uid)?.Status ?? AuthStatus.NotFound }));

Post<NotificationStatusInfo>(A + "solletec/notificationstatus", (r, ctx) =>
{
    var c = state.Code(r.NotificationId);
    if (c != null) c.Acknowledged = true;
    return Answer(c != null);
});

Post<APNSDetails>(A + "pushnotification/create", (r, ctx) =>
{
    var d = state.Device(r.DeviceId);
    if (d == null) return Fail(401);
    d.Push = r;
    return Answer(true);
});

Post<ActionRequest>("/api/application/actioncode/create", (r, ctx) =>
{
    if (!SecretOk(r.Appid, r.AppSecret)) return Fail(401);
    var c = state.Issue(QRTypes.Transaction, r.Appid, r.Username, QRSecurityLevel.PUBLIC, null, r.Message,
                        ctx.Connection.RemoteIpAddress?.ToString(), Browser(ctx), ctx.Connection.LocalIpAddress?.ToString());
    return Answer(State.CodeInfo(c));
});

// e-notes and wallets: a wallet's active balance is its total less what its waiting e-notes hold.
const string E = "/api/edhan/";
ENote Note(string id)
{
    if (id == null || !state.ENotes.TryGetValue(id, out var n)) return null;
    if (n.Status == ENoteStatus.Waiting && DateTime.UtcNow > n.Expires)
    {
        n.Status = ENoteStatus.Expired;
        state.Wallet(n.Owner).Active += n.Amount;
    }
    return n;
}

Post<ENoteRequest>(E + "enote/create", (r, ctx) =>
{
    if (!SecretOk(r.Appid, r.AppSecret)) return Fail(401);
    double amount = double.Parse(r.Amount, CultureInfo.InvariantCulture);
    string id = string.IsNullOrEmpty(r.EnoteId) ? Guid.NewGuid().ToString("N") : r.EnoteId;
    var w = state.Wallet(r.Username);
    if (amount <= 0 || w.Active < amount) return Fail(500);
    if (state.ENotes.ContainsKey(id)) return Fail(409);
    w.Active -= amount;
    var c = state.Issue(QRTypes.Enote, r.Appid, r.Username, r.QrSecLevel, r.ENotePassword, Money(amount),
                        r.ClientIp ?? ctx.Connection.RemoteIpAddress?.ToString(),
                        Enum.IsDefined((BrowserList)r.ClientBrowser) ? ((BrowserList)r.ClientBrowser).ToString().ToLowerInvariant() : "unknown",
                        ctx.Connection.LocalIpAddress?.ToString());
    c.EnoteId = id;
    c.Amount = Money(amount);
    state.ENotes[id] = new ENote
    {
        Owner = r.Username, Amount = amount, Password = r.ENotePassword, CodeUid = c.Uid,
        Expires = r.ExpiryTime > DateTime.Now ? r.ExpiryTime.ToUniversalTime() : DateTime.UtcNow.AddDays(1)
    };
    return Answer(State.CodeInfo(c));
});

Post<LoadEdhanRequest>(E + "LoadMoney", (r, ctx) =>
{
    if (string.IsNullOrEmpty(r.UserName) || !(r.TotalBalance > 0)) return Answer(false);
    var w = state.Wallet(r.UserName);
    w.Total += r.TotalBalance;
    w.Active += r.TotalBalance;
    return Answer(true);
});

Post<string>(E + "checkbalance", (user, ctx) =>
{
    var w = state.Wallet(user);
    return Answer(new BalanceEnquiry { Username = user, TotalBalance = Money(w.Total), ActiveBalance = Money(w.Active), status = ENoteStatus.Success });
});

// Consuming an e-note pays the consumer up to the note's amount; what is left goes back to the owner's active balance.
Post<ConsumeEdhanRequest>(E + "ConsumeEdhanAmount", (r, ctx) =>
{
    var n = Note(r.ENoteId);
    if (n == null || !string.IsNullOrEmpty(r.UserName) && r.UserName != n.Owner) return Fail(404);
    if (n.Status == ENoteStatus.Waiting && !string.IsNullOrEmpty(n.Password) && r.Password != n.Password) return Fail(401);
    var status = n.Status != ENoteStatus.Waiting ? n.Status : r.Amount <= 0 || r.Amount > n.Amount ? ENoteStatus.Insufficient : ENoteStatus.Success;
    var consumer = state.Wallet(r.ConsumerUsername);
    if (status == ENoteStatus.Success)
    {
        var owner = state.Wallet(n.Owner);
        owner.Total -= r.Amount;
        owner.Active += n.Amount - r.Amount;
        consumer.Total += r.Amount;
        consumer.Active += r.Amount;
        n.Status = ENoteStatus.Consumed;
        if (state.Code(n.CodeUid) is Code c && c.Status == AuthStatus.Waiting) c.Status = AuthStatus.Approved;
    }
    return Answer(new ConsumeResponse { ConsumerUserName = r.ConsumerUsername, TotalBalance = Money(consumer.Total), ActiveBalance = Money(consumer.Active), status = status });
});

Post<EnoteStatusRequest>(E + "GetEnoteStatus", (r, ctx) =>
{
    var n = Note(r.ENoteId);
    if (n == null) return Fail(404);
    var w = state.Wallet(string.IsNullOrEmpty(r.Username) ? n.Owner : r.Username);
    return Answer(new BalanceEnquiry { Username = r.Username ?? n.Owner, TotalBalance = Money(w.Total), ActiveBalance = Money(w.Active), status = n.Status });
});

// Share pictures and code texts, by name.
app.MapGet("/Shares/{file}", (string file) =>
{
    string name = file.EndsWith(".bmp") ? file[..^4] : "";
    string path = Path.Combine(state.SharesDir, name + ".bmp");
    return name.Length == 32 && name.All(Uri.IsHexDigit) && File.Exists(path) ? Results.File(path, "image/bmp") : Results.NotFound();
});
app.MapGet("/Codes/{uid}", (string uid) => { lock (state) return state.Code(uid) is Code c ? Results.Text(State.QrText(c)) : Results.NotFound(); });

// The relying party's side (plain JSON, not Payloads). Issuing a code answers the text its QR holds; the headers
// X-Code-Id (the uid that /solletec/status and /extract take) and X-Push (a GCM message's payload JSON, fit for the
// device's "push" command, its NotificationId/TransactionId being the uid) come with it.
app.MapPost("/api/relyingparty/code", async (HttpContext ctx) =>
{
    try
    {
        var o = JsonConvert.DeserializeObject<CodeOrder>(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
        Code c;
        lock (state)
            c = state.Issue(o.Type, o.Application, o.User, o.SecurityLevel, o.Password, o.Message,
                            ctx.Connection.RemoteIpAddress?.ToString(), Browser(ctx), ctx.Connection.LocalIpAddress?.ToString());
        ctx.Response.Headers["X-Code-Id"] = c.Uid;
        ctx.Response.Headers["X-Push"] = JsonConvert.SerializeObject(new
        {
            UserName = c.User, QrData = c.Bytes, NotificationId = c.Uid, TransactionId = c.Uid, Amount = c.Amount
        }, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });  // a header is ASCII
        return Results.Text(State.QrText(c));
    }
    catch (Exception e) when (e is ArgumentException or JsonException or NullReferenceException)
    {
        return Results.BadRequest(e.Message);
    }
});

app.Run();

class CodeOrder
{
    public QRTypes Type { get; set; }
    public QRSecurityLevel SecurityLevel { get; set; }
    public string User { get; set; }
    public string Application { get; set; }
    public string Password { get; set; }
    public string Message { get; set; }
}
