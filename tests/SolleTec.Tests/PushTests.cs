using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Xunit;

namespace SolleTec.Tests
{
    // Push registration, messages, their notifications' actions and taps.
    public class PushTests
    {
        static readonly HttpClient http = new HttpClient();

        // The relying party issues a code; the answer's X-Push header is the message for the device's `push`.
        static (string uid, string push) Code(string type, string message = null)
        {
            // Newtonsoft writes a missing message as null; Payment and Transaction codes carry
            // their fields comma-separated in it.
            var body = JsonConvert.SerializeObject(new { type, user = "alice", application = "BankOne", securityLevel = "PUBLIC", message });
            var answer = http.PostAsync(Server.Url + "/api/relyingparty/code", new StringContent(body, Encoding.UTF8, "application/json")).Result;
            return (answer.Headers.GetValues("X-Code-Id").Single(), answer.Headers.GetValues("X-Push").Single());
        }

        static SolleTecServer.State State => SolleTecServer.State.Current;
        /// <summary>
        /// Every read of the server's state here takes the same lock on State.
        /// </summary>
        static SolleTecServer.Code Of(string uid) { lock (State) return State.Code(uid); }

        // A loaded machine may start the app's request after the device settled: give it a few seconds more.
        static bool Until(Func<bool> done)
        {
            // At most 50 polls 100 ms apart, about 5 s; the last check is returned, so a success
            // on the final poll still counts.
            for (int i = 0; i < 50 && !done(); i++) System.Threading.Thread.Sleep(100);
            return done();
        }
        /// <summary>
        /// Returns the status seen after waiting, so a timeout fails the assert with the actual
        /// status rather than a bare false.
        /// </summary>
        static string Status(string uid, string expected) { Until(() => Of(uid).Status.ToString() == expected); return Of(uid).Status.ToString(); }

        // An enrolled phone whose account alice at BankOne is linked at the server and kept in its DataLayer.
        static Phone Linked()
        {
            var phone = Phone.Enrolled();
            phone.Link("alice", "Main");
            return phone;
        }

        [Fact]
        public void StartRegistersAndSendsTheIdToTheServer()
        {
            using var phone = Phone.Enrolled();
            string id = phone.Pref("GCMRegisterationId");
            Assert.StartsWith("APA91b", id);
            Assert.True(Until(() => { lock (State) return id == State.Device(phone.Pref("DeviceId"))?.Push?.DeviceToken; }));
        }

        [Fact]
        public void EachKindOfMessageIsAcknowledgedAndShown()
        {
            using var phone = Phone.Enrolled();
            var cart = Code("Payment", "25.00,TX1");
            var bank = Code("Transaction", "111,222,40.00,forty");
            var login = Code("Login");
            Assert.Contains("notification 2: Payment Confirmation | Approval for Payment | actions: Approve, Deny", phone.Run("push cartpayment " + cart.push));
            Assert.Contains("notification 2: MoneyTransfer Confirmation | Approval for Transaction | actions: Approve, Deny", phone.Run("push BankingPayment " + bank.push));
            var screen = phone.Run("push login " + login.push);
            Assert.Contains("notification 1: Authentication Confirmation | Approval for login to the account | actions: Approve, Deny", screen);
            // The payment and the transfer both use notification id 2, so the transfer replaces
            // the payment: three messages, two notifications.
            Assert.Equal(2, ((System.Collections.ICollection)phone.Device.Notifications).Count);
            // Acknowledgements reach the server only after the notifications are shown, hence the
            // wait.
            Assert.True(Until(() => new[] { cart, bank, login }.All(c => Of(c.uid).Acknowledged)));
        }

        // Two notifications at once: each one's actions answer its own code; a code already answered fails.
        [Fact]
        public void ApproveAndDenyFromTheNotifications()
        {
            using var phone = Linked();
            var bank = Code("Transaction", "111,222,40.00,forty");
            var login = Code("Login");
            phone.Run("push BankingPayment " + bank.push);
            phone.Run("push login " + login.push);
            // A successful answer posts no new notification; a failed one would show as
            // notification 4.
            Assert.DoesNotContain("notification", phone.Run("notification 2 Approve"));
            Assert.Equal("Approved", Status(bank.uid, "Approved"));
            // Approving the transfer leaves the login code untouched.
            Assert.Equal("Waiting", Of(login.uid).Status.ToString());
            phone.Run("push login " + login.push);
            phone.Run("notification 1 Deny");
            Assert.Equal("Denied", Status(login.uid, "Denied"));
            Assert.Equal("Main", Of(login.uid).AccountName);
            // The same code a third time, already denied at the server: approving it ends in the
            // Invalid Code error notification.
            phone.Run("push login " + login.push);
            phone.Run("notification 1 Approve");
            Assert.True(Until(() => phone.Screen().Contains("notification 4: Confirmation Error | Invalid Code")));
        }

        // A message without a type is shown as a login's; an answer given offline keeps its notification and says why;
        // an answer the server turns down says so.
        [Fact]
        public void UntypedMessageOfflineAnswerAndRefusal()
        {
            using var phone = Linked();
            var login = Code("Login");
            // The intent is made from the app's own assembly and carries only the base64 payload,
            // with no message type.
            dynamic intent = Activator.CreateInstance(((object)phone.Device).GetType().Assembly.GetType("Android.Content.Intent"), "com.google.android.c2dm.intent.RECEIVE");
            intent.PutExtra("payload", Convert.ToBase64String(Encoding.UTF8.GetBytes(login.push)));
            phone.Device.Application.SendBroadcast(intent);
            // The notification posted by the broadcast shows in the next command's output.
            Assert.Contains("notification 1: Authentication Confirmation", phone.Run("network off"));
            var screen = phone.Run("notification 1 Approve");
            // Offline, the error comes as notification 4, and the answered notification stays.
            Assert.Contains("notification 4: Confirmation Error | Please check your network connection and try again!!", screen);
            Assert.Contains("notification 1: Authentication Confirmation", screen);
            phone.Run("network on");
            phone.Run("notification 1 Approve");
            Assert.Equal("Approved", Status(login.uid, "Approved"));

            // A second phone, enrolled behind a server that answers approve with false.
            using var refused = ScanConfirmTests.EnrolledAt(ScanConfirmTests.Refusing());
            refused.Link("alice", "Main");
            refused.Run("push login " + Code("Login").push);
            refused.Run("notification 1 Approve");
            Assert.True(Until(() => refused.Screen().Contains("notification 4: Confirmation Error | Unable to connect to server,Please try again!!")));
        }

        [Fact]
        public void TapOpensValidationThenConfirmation()
        {
            using var phone = Linked();
            phone.Run("push cartpayment " + Code("Payment", "25.00,TX1").push);
            var screen = phone.Run("notification 2");
            // The confirmation screen starts after the tap returns.
            Assert.True(Until(() => phone.Top == "ConfirmationActivity"));
            // The HUD shows during the tap, so the tap's output and the later screen are searched
            // together.
            screen += phone.Screen();
            Assert.Contains("hud said: Please Wait...Validating 3did", screen);
            Assert.Contains("Products Total Amount :25.00", screen);
            // Tapping removes the notification.
            Assert.DoesNotContain("notification 2", screen);
        }
    }
}
