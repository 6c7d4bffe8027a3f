using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolleTec.Tests
{
    // The app on the device stand-in. Each phone loads the app and its stand-ins into a load context of its
    // own, so that the app's static state (SharedPrefs, DataLayer, App.Container) starts as in a new process.
    public sealed class Phone : IDisposable
    {
        sealed class ProcessContext : AssemblyLoadContext
        {
            /// <summary>
            /// Assemblies named with these prefixes come from the default context, so xunit and the
            /// tests' own types such as Server exist once for all phones.
            /// </summary>
            static readonly string[] Shared = { "xunit", "Microsoft.TestPlatform", "Microsoft.VisualStudio", "testhost", "SolleTec.Tests" };

            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                // Returning null falls back to the default context. Every other dll in the base
                // directory is loaded anew for each phone.
                return File.Exists(path) && !Shared.Any(name.Name.StartsWith) ? LoadFromAssemblyPath(path) : null;
            }
        }

        readonly ProcessContext context = new ProcessContext();
        public readonly dynamic Device;
        public string DataDir { get; }

        public Phone(string dataDir = null, int cameras = 2)
        {
            // With no directory this is a new install. Passing an existing directory reopens it as
            // after a restart.
            DataDir = dataDir ?? Directory.CreateTempSubdirectory("phone").FullName;
            var app = context.LoadFromAssemblyName(new AssemblyName("SolleTec.Droid"));
            var device = context.LoadFromAssemblyName(new AssemblyName("Mono.Android")).GetType("StandIn.Device");
            Device = Activator.CreateInstance(device, DataDir, cameras, app, null);
            Device.Start();
        }

        // Enrolled at the server stand-in: shares generated, a device ID, enterprise mode pointing at the server.
        public static Phone Enrolled(int cameras = 2)
        {
            var dir = Directory.CreateTempSubdirectory("phone").FullName;
            // A random 16-byte share, so each enrolment gets a device ID of its own.
            string share = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            string deviceId = Server.Call<string>("/api/authenticator/deviceid/create", new { share = share });
            Directory.CreateDirectory(Path.Combine(dir, "shared_prefs"));
            // Written before the phone starts, so the app finds the preferences on its first read.
            File.WriteAllText(Path.Combine(dir, "shared_prefs", "com.solletec.droid_preferences.xml"),
                "<?xml version='1.0' encoding='utf-8' standalone='yes' ?>\n<map>\n" +
                "<boolean name=\"IsModeSelected\" value=\"true\" />\n<boolean name=\"SharesGenerated\" value=\"true\" />\n" +
                $"<string name=\"HostURL\">{Server.Url}</string>\n<string name=\"DeviceId\">{deviceId}</string>\n</map>\n");
            return new Phone(dir, cameras);
        }

        public string Run(string command) => Device.Run(command);
        public string Screen() => Device.Screen();
        /// <summary>
        /// Null when no activity is on top.
        /// </summary>
        public string Top => ((object)Device.Top)?.GetType().Name;
        public List<string> Stack => ((IEnumerable<object>)Device.Stack).Select(a => a.GetType().Name).ToList();
        public string Pref(string key) =>
            (string)AppType("Android.Content.ISharedPreferences").GetMethod("GetString").Invoke(Device.Preferences(null), new object[] { key, null });

        // A static member of the app's own code, as the app now sees it.
        public object Static(string type, string member) =>
            ((Assembly)Device.AppAssembly).GetType("SolleTec.Droid." + type).GetProperty(member).GetValue(null);

        // The app's own service, as App.Resolve<T>() hands it out, and a new object of an app type.
        public dynamic Resolve(string type) =>
            AppType("SharedClient.App").GetMethod("Resolve", Type.EmptyTypes).MakeGenericMethod(AppType(type)).Invoke(null, null);
        public dynamic New(string type) => Activator.CreateInstance(AppType(type));
        /// <summary>
        /// First throws when no assembly of this phone holds the type.
        /// </summary>
        Type AppType(string name) => context.Assemblies.Select(a => a.GetType(name)).First(t => t != null);

        // An account kept in the app's DataLayer, as linking it leaves it.
        public void AddAccount(string user, string account)
        {
            var a = New("SharedClient.ApplicationAccounts");
            a.ApplicationId = "BankOne"; a.UserName = user; a.AccountName = account;
            Resolve("SharedClient.DataLayer").AddApplnAccount(a).Wait();
        }

        // Linked as approving an Activation code leaves it: approved at the server for this device, and kept here.
        public void Link(string user, string account)
        {
            Server.Call<bool>("/api/authenticator/solletec/approve",
                new { DeviceId = Pref("DeviceId"), QrData = Server.QrData(Server.Issue("Activation", user)), AccountName = account });
            AddAccount(user, account);
        }

        public void Dispose() => Device.Dispose();
    }

    // The SolleTec server stand-in, started once in this process on a free loopback port.
    public static class Server
    {
        static readonly Lazy<string> url = new Lazy<string>(Start);
        static readonly HttpClient http = new HttpClient();
        public static string Url => url.Value;

        static string Start()
        {
            // Port 0 lets the system choose a free port. It is released again so that the server
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string address = "http://127.0.0.1:" + port;
            var main = typeof(SolleTecServer.State).Assembly.EntryPoint;
            // A background thread does not keep the test process alive once the tests end.
            new Thread(() => main.Invoke(null, new object[] { new[] { "--urls", address } })) { IsBackground = true }.Start();
            // Up to 100 tries 100 ms apart, about 10 s, until the server accepts a connection.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return address; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new TimeoutException("the server stand-in did not start");
        }

        // An app route: the request as a Payload, the answer's JSON read back as T.
        public static T Call<T>(string route, object request)
        {
            var payload = new SharedClient.SerializationService().ObjectToPayload(request);
            var answer = http.PostAsync(Url + route, new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json")).Result;
            answer.EnsureSuccessStatusCode();
            var back = JsonConvert.DeserializeObject<SharedClient.Payload>(answer.Content.ReadAsStringAsync().Result);
            // The answer's data field holds ASCII JSON of T.
            return JsonConvert.DeserializeObject<T>(Encoding.ASCII.GetString(back.encrytedData));
        }

        // The code bytes of a QR text, as ScanActivity cuts them: [level][n][n domain bytes][code bytes].
        public static byte[] QrData(string qr) { var b = Convert.FromBase64String(qr); return b[(2 + b[1])..]; }

        // The relying party issues a code; the answer is the text its QR holds.
        public static string Issue(string type, string user, string application = "BankOne", string level = "PUBLIC",
                                   string password = null, string message = null)
        {
            var body = JsonConvert.SerializeObject(new { type, user, application, securityLevel = level, password, message });
            var answer = http.PostAsync(Url + "/api/relyingparty/code", new StringContent(body, Encoding.UTF8, "application/json")).Result;
            answer.EnsureSuccessStatusCode();
            // Trim drops surrounding whitespace, leaving only the base64 text of the QR.
            return answer.Content.ReadAsStringAsync().Result.Trim();
        }
    }
}
