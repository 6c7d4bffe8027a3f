using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SolleTec.Tests;

// Scanning a code, linking an account, login, payment and transfer approval, the PIN.
public class ScanConfirmTests
{

    // A command, then time for the server's answer (the HUD shows while the app waits for it; a busy machine
    // may start the request after Run has settled).
    static string Do(Phone p, string command)
    {
        string s = p.Run(command);
        // At most 200 polls of 100 ms (20 s) for the HUD to close, then up to 20 s more for the
        // device to settle.
        for (int i = 0; i < 200 && p.Device.Hud != null; i++) Thread.Sleep(100);
        p.Device.Settle(20000);
        // Run's output holds the toasts shown during the command; the screen after it holds the
        // result.
        return s + "\n" + p.Screen();
    }
    static string Scan(Phone p, string code)
    {
        // The scan is sent once the scanner is on top, or after 10 s.
        for (int i = 0; i < 100 && p.Top != "ScannerActivity"; i++) Thread.Sleep(100);
        return Do(p, "scan " + code);
    }
    /// <summary>
    /// A fresh user per test keeps links on the shared server apart.
    /// </summary>
    static string User() => "u" + Guid.NewGuid().ToString("N")[..8];
    static string Id(Phone p) => (string)p.Static("SharedPrefs", "DeviceID");
    static SolleTecServer.State State => SolleTecServer.State.Current;
    /// <summary>
    /// Statuses come back in the order of the codes given.
    /// </summary>
    static string[] Status(params string[] qr) => qr.Select(q => { lock (State) return State.Code(new Guid(Server.QrData(q)).ToString()).Status.ToString(); }).ToArray();
    /// <summary>
    /// The app's transaction log, as "account: message".
    /// </summary>
    static List<string> Log(Phone p) => ((IEnumerable<dynamic>)p.Resolve("SharedClient.DataLayer").TransactionList)
        .Select(t => (string)t.AccountName + ": " + (string)t.TransactionMessage).ToList();

    // Enrolled, with the user's account linked here and at the server (as linking an account leaves it).
    static Phone Linked(string user)
    {
        var p = Phone.Enrolled();
        p.Link(user, "Main");
        return p;
    }

    // Enrolled, its HostURL pointing at host instead.
    internal static Phone EnrolledAt(string host)
    {
        string dir;
        using (var p = Phone.Enrolled()) dir = p.DataDir;
        var f = Path.Combine(dir, "shared_prefs", "com.solletec.droid_preferences.xml");
        File.WriteAllText(f, File.ReadAllText(f).Replace(Server.Url, host));
        return new Phone(dir);
    }

    // A server that answers each request as answer says.
    static string Listen(Action<HttpListenerContext> answer)
    {
        var t = new TcpListener(IPAddress.Loopback, 0); t.Start();
        // Port 0 lets the system choose a free port, which is freed again for HttpListener to
        // take.
        string url = "http://127.0.0.1:" + ((IPEndPoint)t.LocalEndpoint).Port; t.Stop();
        var l = new HttpListener(); l.Prefixes.Add(url + "/"); l.Start();
        // A background thread never holds the test process open; closing the response sends it.
        new Thread(() => { while (true) { var c = l.GetContext(); answer(c); c.Response.Close(); } }) { IsBackground = true }.Start();
        return url;
    }

    // A server that answers 500 to everything.
    static string Failing() => Listen(c => { c.Request.InputStream.CopyTo(Stream.Null); c.Response.StatusCode = 500; });

    // A server that hands each request on to the stand-in, but answers approve, deny and delete with false.
    static readonly HttpClient http = new HttpClient();
    internal static string Refusing() => Listen(c =>
    {
        string path = c.Request.Url.AbsolutePath, body = new StreamReader(c.Request.InputStream).ReadToEnd();
        var on = Regex.IsMatch(path, "/(approve|deny|delete)$") ? null : http.PostAsync(Server.Url + path, new StringContent(body, Encoding.UTF8, "application/json")).Result;
        c.Response.StatusCode = on == null ? 200 : (int)on.StatusCode;
        // The refusal is a 200 with a Payload of false, built the way the app's own serializer
        // builds payloads.
        c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(on?.Content.ReadAsStringAsync().Result
            ?? Newtonsoft.Json.JsonConvert.SerializeObject(new SharedClient.SerializationService().ObjectToPayload(false))));
    });


    [Fact]
    public void ProtectedCodeIsUnlockedByItsPasswordAndThenAnswered()
    {
        string user = User();
        using var p = Linked(user);
        string code = Server.Issue("Login", user, level: "PROTECTED", password: "s3cret");
        Assert.Contains("Enter password to unlock the code", Scan(p, code));
        // An empty password gets this toast, not a password one.
        Assert.Contains("toast: Please Give a name to this account", Do(p, "button positive"));
        p.Run("type ediNameText wrong");
        Assert.Contains("toast: Invalid Password", Do(p, "button positive"));
        p.Run("type ediNameText s3cret");
        Do(p, "button positive");
        Assert.Contains("You are logged in successfully", Do(p, "tap btnApprove"));
        Assert.Equal(new[] { "Approved" }, Status(code));
    }

    [Fact]
    public void OfflineCodeIsTheCodesCounterKeyedByTheDevice()
    {
        using var p = Phone.Enrolled();
        string code = Server.Issue("Activation", User());
        p.Run("network off");
        // With the network off, the scan shows an offline code instead of asking the server.
        string offline = Regex.Match(Scan(p, code), @"Offline Code:\s+(\S+)").Groups[1].Value;
        var decode = ((System.Reflection.Assembly)p.Device.AppAssembly).GetType("SolleTec.Droid.Util").GetMethod("DecodeCaptcha");
        // The counter is the QR data's last 3 bytes, in reverse order.
        var counter = Server.QrData(code).Reverse().Take(3).ToArray();
        Assert.Equal(counter, (byte[])decode.Invoke(null, new object[] { offline, System.Text.Base32.FromBase32String(Id(p)) }));
        // Another device's id decodes it to different bytes.
        Assert.NotEqual(counter, (byte[])decode.Invoke(null, new object[] { offline, System.Text.Base32.FromBase32String(Id(Phone.Enrolled())) }));
        Do(p, "button positive");
        p.Run("network on");
        Assert.Contains("Give a name to this account", Scan(p, code));  // the same code, now online
    }

    [Fact]
    public void ScanRefusesWhatIsNoFreshCodeAndReportsServerFaults()
    {
        using (var p = Phone.Enrolled())
        {
            Assert.Contains("toast: This is not a Valid Code", Scan(p, "not a code!"));
            // Two zero bytes and a random Guid: well-formed, but unknown to the server.
            string unknown = Convert.ToBase64String(new byte[] { 0, 0 }.Concat(Guid.NewGuid().ToByteArray()).ToArray());
            Assert.Contains("toast: Invalid Code", Scan(p, unknown));
            // The app refuses a code it has scanned before, even one the server didn't know.
            Assert.Contains("toast: This Code is already scanned", Scan(p, unknown));
        }
        using (var p = EnrolledAt(Failing()))
            Assert.Contains("toast: Internal Server Error", Scan(p, Server.Issue("Login", User())));
        // Nothing is expected to listen on port 1, so connecting fails.
        using (var p = EnrolledAt("http://127.0.0.1:1"))
        {
            string code = Server.Issue("Login", User());
            Assert.Contains("Request Timedout!!Error:Unable to connect to server", Scan(p, code));
            Do(p, "button positive");
            // Dismissing the error returns to the scanner, and the same code can be scanned again.
            Assert.Equal("ScannerActivity", p.Top);
            Assert.Contains("Request Timedout!!Error:Unable to connect to server", Scan(p, code));  // tried again
        }
    }

    [Fact]
    public void ActivationAsksANameAndLinksOrIsDenied()
    {
        string user = User();
        using var p = Phone.Enrolled();
        // An account named Taken, of another user, makes that name already used on this phone.
        p.AddAccount(User(), "Taken");
        Assert.Contains("Give a name to this account", Scan(p, Server.Issue("Activation", user)));
        // An empty name.
        Assert.Contains("toast: Please Give a name to this account", Do(p, "button positive"));
        p.Run("type ediNameText Taken");
        Assert.Contains("toast: this account name is already exist", Do(p, "button positive"));
        p.Run("type ediNameText Main");
        Assert.Contains("Do you want to link this device", Do(p, "button positive"));
        Assert.Contains("Your account has been linked successfully", Do(p, "tap btnApprove"));
        Assert.Equal("Main", (string)p.Resolve("SharedClient.DataLayer").GetApplicationAccountDetails(user)?.AccountName);
        lock (State)
        {
            Assert.Contains(State.Links, l => l.DeviceId == Id(p) && l.UserName == user && l.AccountName == "Main");
            Assert.Equal(user, State.Device(Id(p)).Push.Username);  // the device info
        }
        // Lets the status screen close before the next scan.
        Do(p, "wait 2500");

        string other = User(), code = Server.Issue("Activation", other);
        Scan(p, code);
        p.Run("type ediNameText Second");
        Do(p, "button positive");
        Assert.Contains("Activation Denied", Do(p, "tap btnDeny"));
        Assert.Equal(new[] { "Denied" }, Status(code));
        Do(p, "wait 2500");
        // A denied activation is logged under the name typed for it.
        Assert.Equal(new[] { "Main: You have linked the account", "Second: You have Denied to link the account with the device" }, Log(p));
    }

    [Fact]
    public void LoginWithNoneOneOrSeveralAccounts()
    {
        string user = User();
        using var p = Linked(user);
        // A code for a user with no link on this phone.
        Assert.Contains("toast: Device is not linked to this Account", Scan(p, Server.Issue("Login", User())));
        string one = Server.Issue("Login", user);
        Assert.Contains("Do you want to authenticate the application?", Scan(p, one));
        Assert.Contains("You are logged in successfully", Do(p, "tap btnApprove"));
        Do(p, "wait 2500");
        Assert.Null(p.Top);  // the status screen closes the app after a login

        p.Link(user, "Savings");
        // Started again, since the login closed the app.
        p.Device.Start();
        string two = Server.Issue("Login", user);
        Assert.Contains("Choose your account to which you want to login", Scan(p, two));
        Assert.Contains("Choose your account to which you want to login", Do(p, "button positive"));  // none chosen yet
        // Choice 1 is Savings, as the log shows.
        Do(p, "choose 1");
        Do(p, "button positive");
        Assert.Contains("Login Denied", Do(p, "tap btnDeny"));
        Do(p, "wait 2500");
        Assert.Equal(new[] { "Approved", "Denied" }, Status(one, two));
        Assert.Equal(new[] { "Main: You have Logged In to your account", "Savings: You have Denied to Login to your account" }, Log(p));
    }

    [Fact]
    public void PaymentShowsTheAmountAndLogsTheTransactionId()
    {
        string user = User();
        using var p = Linked(user);
        // Payment messages are "amount,transaction id".
        string pay = Server.Issue("Payment", user, message: "125.50,TX-1"), pay2 = Server.Issue("Payment", user, message: "9.99,TX-2");
        Assert.Contains("Products Total Amount :125.50", Scan(p, pay));
        Assert.Contains("Action Approved successfully", Do(p, "tap btnApprove"));
        Do(p, "wait 2500");
        p.Device.Start();
        Scan(p, pay2);
        Assert.Contains("Action Denied", Do(p, "tap btnDeny"));
        Do(p, "wait 2500");
        Assert.Equal(new[] { "Approved", "Denied" }, Status(pay, pay2));
        // Messages are compared letter for letter, spelling included.
        Assert.Equal(new[] { "Main: Transaction Successful\nTransaction Id: TX-1", "Main: Unsucccessful transaction\nTransaction Id: TX-2" }, Log(p));
    }

    [Fact]
    public void TransferApprovedAtTheServerOrDeniedHere()
    {
        string user = User();
        using var p = Linked(user);
        // Transfer messages are "from,to,amount,description".
        string t = Server.Issue("Transaction", user, message: "A1,A2,500,Five hundred"), t2 = Server.Issue("Transaction", user, message: "A1,A3,70,Seventy");
        Assert.Contains("Transfer 500 from A1 to A2 : Five hundred", Scan(p, t));
        Assert.Contains("Action Approved successfully", Do(p, "tap btnApprove"));
        Do(p, "wait 2500");
        Scan(p, t2);
        Assert.Contains("Action Denied", Do(p, "tap btnDeny"));
        Do(p, "wait 2500");
        // The denied transfer is still Waiting at the server.
        Assert.Equal(new[] { "Approved", "Waiting" }, Status(t, t2));
        // These messages start with two spaces.
        Assert.Equal(new[] { "Main:  Transfer-Success, an amount of 500 from A1 to A2 : Five hundred",
                             "Main:  Transfer-failed, an amount of 70 from A1 to A3 : Seventy" }, Log(p));
    }

    [Fact]
    public void PinSetInSettingsGuardsApproveAndDeny()
    {
        string user = User();
        using var p = Linked(user);
        p.Run("tap ivsettings");
        Do(p, "tap switchPin");
        p.Run("type edpin 12");
        // Fewer than 4 characters is refused, and then a mismatched repeat is refused.
        Assert.Contains("toast: Pin must be of minimum 4 characters long !!", p.Run("tap btnsubmit"));
        p.Run("type edpin 1234");
        p.Run("type edrepin 1235");
        Assert.Contains("toast: Pins Do Not Match !! ", p.Run("tap btnsubmit"));
        p.Run("type edrepin 1234");
        Do(p, "tap btnsubmit");
        Do(p, "back");  // from Settings

        string a = Server.Issue("Login", user), d = Server.Issue("Login", user);
        Scan(p, a);
        Assert.Contains("Please Enter Pin", p.Run("tap btnApprove"));
        p.Run("type edpin 9999");
        // A wrong PIN is refused; cancelling returns to the scanner and leaves the code Waiting.
        Assert.Contains("toast: Invalid PIN !!", p.Run("button positive"));
        Do(p, "button negative");
        Assert.Equal("ScannerActivity", p.Top);
        Scan(p, d);
        p.Run("tap btnDeny");
        p.Run("type edpin 1234");
        Assert.Contains("Login Denied", Do(p, "button positive"));
        Assert.Equal(new[] { "Waiting", "Denied" }, Status(a, d));
    }

    [Fact]
    public void ServerRefusalsOfAnAnswerGiveTheHandlersToasts()
    {
        string user = User();
        using var p = Linked(user);
        // Linked at the server directly, so the app has no local Other and sends the approve.
        Server.Call<bool>("/api/authenticator/solletec/approve", new { DeviceId = Id(p), QrData = Server.QrData(Server.Issue("Activation", user)), AccountName = "Other" });
        Scan(p, Server.Issue("Activation", user));  // 409: "Other" already linked at the server, not kept here
        p.Run("type ediNameText Other");
        Do(p, "button positive");
        Assert.Contains("toast: The device is already linked to the account", Do(p, "tap btnApprove"));
        Scan(p, Server.Issue("Payment", User(), message: "1.00,TX-3"));  // 401: a user not linked to this device
        Assert.Contains("toast: UnAuthorized User", Do(p, "tap btnApprove"));
        string code = Server.Issue("Login", user);  // 404: answered meanwhile
        Scan(p, code);
        // Denied at the server after the scan and before the tap.
        Server.Call<bool>("/api/authenticator/solletec/deny", new { DeviceId = Id(p), QrData = Server.QrData(code), AccountName = "Main" });
        Assert.Contains("toast: Invalid Code", Do(p, "tap btnApprove"));
    }

    [Fact]
    public void AnAnswerTheServerTurnsDownIsNoSuccess()
    {
        string user = User();
        using var p = EnrolledAt(Refusing());
        p.Link(user, "Main");
        string a = Server.Issue("Login", user), d = Server.Issue("Payment", user, message: "5.00,TX-4");
        Scan(p, a);
        // A refused answer is no success: the app goes back to the scanner and nothing is logged.
        Assert.Contains("toast: Unable to connect to server,Please try again!!", Do(p, "tap btnApprove"));
        Assert.Equal("ScannerActivity", p.Top);
        Scan(p, d);
        Assert.Contains("toast: Unable to connect to server,Please try again!!", Do(p, "tap btnDeny"));
        Assert.Empty(Log(p));
    }
}
