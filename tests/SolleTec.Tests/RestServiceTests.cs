using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using SkiaSharp;
using Xunit;

namespace SolleTec.Tests
{
    // Every call of the app's SolleTecRestService (as an enrolled phone registers it) against the server stand-in.
    public class RestServiceTests
    {
        // Calls a method of the phone's service and waits for its ...Complete event: (sender, status code).
        sealed class Rest
        {
            readonly object svc;
            /// <summary>
            /// This is replaced at each call, and TrySetResult keeps only the first completion.
            /// </summary>
            TaskCompletionSource<(object, int)> done;
            public Rest(Phone phone) => svc = phone.Resolve("SharedClient.ISolleTecRestService");
            /// <summary>
            /// The event args are read dynamically; each ...Complete event is expected to carry a
            /// StatusCode.
            /// </summary>
            void Handle(object sender, object e) => done.TrySetResult((sender, (int)((dynamic)e).StatusCode));

            /// <summary>
            /// complete names the event when it isn't the method's name plus Complete, as with
            /// GenerateActionQrCodeComplete.
            /// </summary>
            public (dynamic Answer, int Status) Call(string method, object arg, string complete = null)
            {
                done = new TaskCompletionSource<(object, int)>();
                var ev = svc.GetType().GetEvent(complete ?? method + "Complete");
                // Binding the private Handle needs the event's handler to take a sender and a
                // reference-typed args object.
                var h = Delegate.CreateDelegate(ev.EventHandlerType, this, GetType().GetMethod("Handle", BindingFlags.NonPublic | BindingFlags.Instance));
                ev.AddEventHandler(svc, h);
                try
                {
                    // The overload is picked by arg's runtime type, so GenerateDeviceId runs
                    // either its request form or its byte[] form.
                    svc.GetType().GetMethod(method, new[] { (Type)arg.GetType() }).Invoke(svc, new[] { arg });
                    // Waits at most 30 s; the handler is removed in every case, so later calls see
                    // only their own event.
                    Assert.True(done.Task.Wait(30000), method + " never completed");
                    return done.Task.Result;
                }
                finally { ev.RemoveEventHandler(svc, h); }
            }
        }

        /// <summary>
        /// new Guid throws unless the QR data is exactly 16 bytes.
        /// </summary>
        static string Uid(string qr) => new Guid(Server.QrData(qr)).ToString();
        /// <summary>
        /// Eight hex digits of a new Guid keep users and applications apart from those of other
        /// tests on the shared server.
        /// </summary>
        static string Name(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

        static object Req(Phone phone, string type, byte[] qrData, string accountOrPassword = null)
        {
            var r = phone.New("SharedClient." + type);
            r.QrData = qrData;
            r.DeviceId = (string)phone.Static("SharedPrefs", "DeviceID");
            // ProcessQrRequest takes a password where the other requests take an account name.
            if (type == "ProcessQrRequest") r.QrPassword = accountOrPassword; else r.AccountName = accountOrPassword;
            return r;
        }

        [Fact]
        public void SharesAndBothDeviceIdForms()
        {
            using var phone = Phone.Enrolled();
            var rest = new Rest(phone);
            using var bmp = new SKBitmap(8, 8);
            bmp.Erase(SKColors.Black);
            // An 8×8 black PNG; the answer is two shares joined by a comma.
            var shares = rest.Call("GenerateShares", bmp.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            Assert.Equal(200, shares.Status);
            Assert.Equal(2, ((string)shares.Answer).Split(',').Length);

            var share = Guid.NewGuid().ToByteArray();
            var req = phone.New("SharedClient.GenerateDeviceRequest");
            req.share = share;
            req.RegId = "reg-1";
            // Cast to object: a dynamic argument would make the result dynamic, and the tuple
            // names Answer and Status don't exist at run time.
            var byRequest = rest.Call("GenerateDeviceId", (object)req);
            var byBytes = rest.Call("GenerateDeviceId", share);
            Assert.Equal((200, 200), (byRequest.Status, byBytes.Status));
            // 16 Base32 characters at 5 bits each make an 80-bit id, and either form gives the
            // same one.
            Assert.Matches("^[A-Z2-7]{16}$", (string)byRequest.Answer);
            Assert.Equal((string)byRequest.Answer, (string)byBytes.Answer);
        }

        // Validate, approve (links), deny, delete; 404 unknown code, 401 wrong password, 409 second link.
        [Fact]
        public void CodeLifecycleAndItsErrors()
        {
            using var phone = Phone.Enrolled();
            var rest = new Rest(phone);
            string user = Name("u");
            byte[] act = Server.QrData(Server.Issue("Activation", user));

            var info = rest.Call("ValidateSolleTec", Req(phone, "ProcessQrRequest", act));
            Assert.Equal((200, "Activation", user), (info.Status, info.Answer.QrType.ToString(), (string)info.Answer.UserName));
            Assert.Equal((null, 404), rest.Call("ValidateSolleTec", Req(phone, "ProcessQrRequest", Guid.NewGuid().ToByteArray())));

            Assert.Equal((true, 200), rest.Call("ApproveSolleTecCode", Req(phone, "ConfirmationRequest", act, "Main")));
            // A fresh activation for the same user and account name gets 409.
            Assert.Equal((false, 409), rest.Call("ApproveSolleTecCode", Req(phone, "ConfirmationRequest", Server.QrData(Server.Issue("Activation", user)), "Main")));

            byte[] login = Server.QrData(Server.Issue("Login", user, level: "PROTECTED", password: "pw"));
            // A PROTECTED code: the wrong password gets 401, and the right one validates.
            Assert.Equal((null, 401), rest.Call("ValidateSolleTec", Req(phone, "ProcessQrRequest", login, "no")));
            info = rest.Call("ValidateSolleTec", Req(phone, "ProcessQrRequest", login, "pw"));
            Assert.Equal((200, "Login"), (info.Status, info.Answer.QrType.ToString()));
            Assert.Equal((true, 200), rest.Call("DenySolleTecCode", Req(phone, "ConfirmationRequest", login)));
            // A code already denied is gone, so it gets 404.
            Assert.Equal((false, 404), rest.Call("DenySolleTecCode", Req(phone, "ConfirmationRequest", login)));

            var del = phone.New("SharedClient.DeleteAccountRequest");
            del.UserName = user; del.AccountName = "Main"; del.DeviceId = (string)phone.Static("SharedPrefs", "DeviceID");
            Assert.Equal((true, 200), rest.Call("DeleteLinkedAccount", (object)del));
            // Deleting the same link again gets 404.
            Assert.Equal((false, 404), rest.Call("DeleteLinkedAccount", (object)del));
        }

        // A relying party's action code: its QR text fetched by uid, approved by a linked phone, its status polled.
        [Fact]
        public void ActionCodeExtractedApprovedAndPolled()
        {
            using var phone = Phone.Enrolled();
            var rest = new Rest(phone);
            string app = Name("shop"), user = Name("u");
            // The app's user is linked first, so this phone may approve the action code.
            rest.Call("ApproveSolleTecCode", Req(phone, "ConfirmationRequest", Server.QrData(Server.Issue("Activation", user, app)), "Main"));

            var ar = phone.New("SharedClient.ActionRequest");
            ar.Appid = app; ar.Username = user; ar.AppSecret = "secret"; ar.Message = "A1,B2,10,ten";
            var code = rest.Call("GenerateActionQRCode", (object)ar, "GenerateActionQrCodeComplete");
            Assert.Equal(200, code.Status);
            string uid = code.Answer.uid;
            var qr = rest.Call("ExtractBase64FromUID", uid);
            // The QR text's data is the uid's 16 bytes.
            Assert.Equal((200, uid), (qr.Status, Uid((string)qr.Answer)));

            // No account name is given for an action code.
            Assert.Equal((true, 200), rest.Call("ApproveSolleTecCode", Req(phone, "ConfirmationRequest", Server.QrData((string)qr.Answer))));
            var status = rest.Call("VerifyTransactionStatus", uid);
            Assert.Equal((200, "Approved"), (status.Status, status.Answer.ToString()));
        }

        [Fact]
        public void WalletAndENote()
        {
            using var phone = Phone.Enrolled();
            var rest = new Rest(phone);
            string owner = Name("o"), consumer = Name("c"), id = Name("n");
            var load = phone.New("SharedClient.LoadEdhanRequest");
            load.UserName = owner; load.TotalBalance = 100.0;
            Assert.Equal((true, 200), rest.Call("LoadMoney", (object)load));

            var note = phone.New("SharedClient.ENoteRequest");
            note.Appid = "shop"; note.AppSecret = "secret"; note.Username = owner; note.Amount = "30"; note.ENotePassword = "pw"; note.EnoteId = id;
            var code = rest.Call("GenerateEnoteQRCode", (object)note);
            Assert.Equal(200, code.Status);
            Assert.NotNull((string)code.Answer.uid);
            var bal = rest.Call("BalanceEnquiry", owner);
            // Loading 100 and issuing a note of 30 leaves the total at 100 and 70 active.
            Assert.Equal(("100.00", "70.00"), ((string)bal.Answer.TotalBalance, (string)bal.Answer.ActiveBalance));

            var consume = phone.New("SharedClient.ConsumeEdhanRequest");
            consume.ENoteId = id; consume.Amount = 20.0; consume.Password = "no"; consume.ConsumerUsername = consumer;
            // A wrong note password gets 401, and nothing is consumed.
            Assert.Equal((null, 401), rest.Call("ConsumeENote", (object)consume));
            consume.Password = "pw";
            var paid = rest.Call("ConsumeENote", (object)consume);
            // The answer's balance is the 20 consumed, since the consumer is new.
            Assert.Equal(("Success", "20.00"), (paid.Answer.status.ToString(), (string)paid.Answer.TotalBalance));

            var ask = phone.New("SharedClient.EnoteStatusRequest");
            ask.ENoteId = id; ask.Username = owner;
            var st = rest.Call("GetEnoteStatus", (object)ask);
            // After consuming 20 of the 30 note, the total is 100 − 20 = 80, and the unused 10
            // returns to active: 70 + 10 = 80.
            Assert.Equal(("Consumed", "80.00", "80.00"), (st.Answer.status.ToString(), (string)st.Answer.TotalBalance, (string)st.Answer.ActiveBalance));
        }

        [Fact]
        public void DeviceInfoAndPushAck()
        {
            using var phone = Phone.Enrolled();
            var rest = new Rest(phone);
            var info = phone.New("SharedClient.APNSDetails");
            info.DeviceId = (string)phone.Static("SharedPrefs", "DeviceID"); info.Username = "alice"; info.DeviceToken = "token-1"; info.Platform = "Android";
            // Event names differ from method names here, so they are given.
            Assert.Equal((true, 200), rest.Call("SendDeviceInfoDetails", (object)info, "SendDeviceInfoComplete"));
            var ack = phone.New("SharedClient.NotificationStatusInfo");
            // The acknowledged notification is named by a code's uid.
            ack.NotificationId = Uid(Server.Issue("Login", "alice"));
            Assert.Equal((true, 200), rest.Call("SendPushNotificationAck", (object)ack, "SendPushNotifAckComplete"));
        }

        [Fact]
        public void UnreachableHostGivesStatusZero()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string closed = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port;
            // The port is released before use, so nothing listens at closed.
            port.Stop();
            string dir;
            // The HostURL set on this phone is expected to persist: the second phone, opened on
            // the same data directory, starts with it.
            using (var first = Phone.Enrolled())
            {
                ((Assembly)first.Device.AppAssembly).GetType("SolleTec.Droid.SharedPrefs").GetProperty("HostURL").SetValue(null, closed);
                dir = first.DataDir;
            }
            using var phone = new Phone(dir);
            // An unreachable host completes with no answer and status 0.
            Assert.Equal((null, 0), new Rest(phone).Call("ValidateSolleTec", Req(phone, "ProcessQrRequest", Server.QrData(Server.Issue("Login", "alice")))));
        }
    }
}
