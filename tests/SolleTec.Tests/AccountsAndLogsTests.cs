using System;
using System.Net.Http;
using Xunit;

namespace SolleTec.Tests
{
    // Linked accounts, logs, transaction details, the info page and the help pager.
    public class AccountsAndLogsTests
    {
        /// <summary>
        /// Read once when the class is first used; every entry time and expected date text in these
        /// tests is an offset from this one value.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        // The device answers a code at the server stand-in (the QR text ends with the code's 16 bytes).
        static void Answer(Phone phone, string qr, string route, string account = null) =>
            Server.Call<bool>("/api/authenticator/solletec/" + route,
                new { QrData = Server.QrData(qr), DeviceId = phone.Pref("DeviceId"), AccountName = account });

        // Linked at the server and in the app's database, with log entries of that account.
        static void Link(Phone phone, string user, string account, params DateTime[] entries)
        {
            phone.Link(user, account);
            foreach (var date in entries) Log(phone, account, date);
        }

        static void Log(Phone phone, string account, DateTime date)
        {
            var t = phone.New("SharedClient.Transaction");
            t.AccountName = account; t.TransactionMessage = "Login " + date.ToString("HH:mm"); t.TransactionDate = date;
            phone.Resolve("SharedClient.DataLayer").AddTransaction(t).Wait();
        }

        // The server still takes this device's answers for the user's codes.
        static bool LinkedAtServer(Phone phone, string user)
        {
            // A fresh Login code is issued for each check, so checks never use up each other's
            // codes. A refusal surfaces as HttpRequestException from EnsureSuccessStatusCode in
            // Server.Call and reads as no longer linked.
            try { Answer(phone, Server.Issue("Login", user), "approve"); return true; }
            catch (HttpRequestException) { return false; }
        }

        [Fact]
        public void AccountsAreListedOpenedSelectedAndDeletedHereAndAtTheServer()
        {
            using var phone = Phone.Enrolled();
            Link(phone, "alice", "Main", Today.AddHours(9));
            Link(phone, "bob", "Savings", Today.AddHours(10));
            var s = phone.Run("tap ivaccount");
            Assert.Contains("row 0: Main | alice", s);
            Assert.Contains("row 1: Savings | bob", s);
            // Holding a row selects it and the action mode title counts the selected rows. It goes
            // 1, then 2; holding row 0 again deselects it, back to 1, so only Savings is deleted.
            Assert.Contains("action mode \"1\"", phone.Run("hold accountList 1"));
            Assert.Contains("action mode \"2\"", phone.Run("hold accountList 0"));
            Assert.Contains("action mode \"1\"", phone.Run("hold accountList 0"));
            Assert.Contains("message: Do you want to delete Account", phone.Run("menu action_delete"));
            s = phone.Run("button positive");
            Assert.Contains("toast: Account Deleted", s);
            Assert.DoesNotContain("Savings", s);
            Assert.DoesNotContain("action mode", s);
            // The delete reaches the server for the selected account only; alice's link must
            // survive it.
            Assert.False(LinkedAtServer(phone, "bob"));
            Assert.True(LinkedAtServer(phone, "alice"));
            Assert.Null(phone.Resolve("SharedClient.DataLayer").GetApplicationAccountDetails("bob"));
            // Main is now row 0. Opening it must not leave AccountsActivity on the back stack.
            phone.Run("item accountList 0");
            Assert.Equal("TransactionDetailActivity", phone.Top);
            Assert.DoesNotContain("AccountsActivity", phone.Stack);
        }

        [Fact]
        public void SeveralSelectedAccountsAreAllDeleted()
        {
            using var phone = Phone.Enrolled();
            Link(phone, "alice", "Main"); Link(phone, "bob", "Savings"); Link(phone, "carol", "Cards");
            // Rows 0 and 2 are selected, so bob in the middle is the one row left.
            phone.Run("tap ivaccount"); phone.Run("hold accountList 0"); phone.Run("hold accountList 2");
            phone.Run("menu action_delete");
            var s = phone.Run("button positive");
            Assert.Contains("row 0: Savings | bob", s);
            Assert.DoesNotContain("row 1", s);
            Assert.False(LinkedAtServer(phone, "alice") || LinkedAtServer(phone, "carol"));
            Assert.True(LinkedAtServer(phone, "bob"));
        }

        [Fact]
        public void DeleteTheServerTurnsDownKeepsTheAccount()
        {
            // With the delete turned down at the server, the account must stay both in the list
            // and here.
            using var phone = ScanConfirmTests.EnrolledAt(ScanConfirmTests.Refusing());
            Link(phone, "erin", "Home");
            phone.Run("tap ivaccount"); phone.Run("hold accountList 0"); phone.Run("menu action_delete");
            var s = phone.Run("button positive");
            Assert.Contains("toast: Unable to connect to server,Please try again!!", s);
            Assert.Contains("row 0: Home | erin", s);
        }

        [Fact]
        public void WrongPinAndServerRefusalKeepTheAccountTheLastDeleteEmptiesTheList()
        {
            using var phone = Phone.Enrolled();
            Link(phone, "carol", "Cards");
            phone.Run("tap ivsettings"); phone.Run("tap switchPin");
            // Turning the PIN on sets it to 1234. From then on a delete asks for the PIN after the
            // confirm button.
            phone.Run("type edpin 1234"); phone.Run("type edrepin 1234"); phone.Run("tap btnsubmit");
            phone.Run("back"); phone.Run("tap ivaccount");
            phone.Run("hold accountList 0"); phone.Run("menu action_delete");
            Assert.Contains("message: Please Enter Pin", phone.Run("button positive"));
            phone.Run("type cart_password_edittext 9999");
            var s = phone.Run("button positive");
            Assert.Contains("toast: Invalid PIN !!", s);
            Assert.Contains("row 0: Cards | carol", s);
            // A wrong PIN stops the delete before anything is sent to the server.
            Assert.True(LinkedAtServer(phone, "carol"));
            phone.Run("type cart_password_edittext 1234");
            s = phone.Run("button positive");
            Assert.Contains("toast: Account Deleted", s);
            Assert.Contains("accountList (gone)", s);
            // The appended newline lets the match pin the whole text even when it is the last line
            // of the screen.
            Assert.Contains("noAcctText \"No accounts linked\"\n", s + "\n");
            Assert.False(LinkedAtServer(phone, "carol"));

            // linked here but no longer at the server: "Invalid Code", the account stays
            phone.Run("back");
            Link(phone, "dave", "Travel");
            // This unlinks dave at the server only, so the app still lists Travel and its delete
            // is answered with "Invalid Code".
            Server.Call<bool>("/api/authenticator/solletec/delete", new { DeviceId = phone.Pref("DeviceId"), UserName = "dave", AccountName = "Travel" });
            phone.Run("tap ivaccount"); phone.Run("hold accountList 0"); phone.Run("menu action_delete");
            phone.Run("button positive"); phone.Run("type cart_password_edittext 1234");
            s = phone.Run("button positive");
            Assert.Contains("toast: Invalid Code", s);
            Assert.Contains("row 0: Travel | dave", s);
        }

        [Fact]
        public void EmptyListsShowTheirTexts()
        {
            using var phone = Phone.Enrolled();
            Assert.Contains("noAcctText \"No accounts linked\"\n", phone.Run("tap ivaccount") + "\n");
            phone.Run("back");
            Assert.Contains("record_data \"No records found\"\n", phone.Run("tap ivlogs") + "\n");
            phone.Run("back");
            Assert.Contains("txtNoTransactions \"No transactions\"\n", phone.Run("tap ivhome") + "\n");
        }

        [Fact]
        public void LogsShowTodayAndThePickedDate()
        {
            using var phone = Phone.Enrolled();
            // The entry from yesterday at 08:00 must stay off the page for today.
            Link(phone, "alice", "Main", Today.AddHours(9), Today.AddHours(10), Today.AddDays(-1).AddHours(8));
            var s = phone.Run("tap ivlogs");
            Assert.Contains("btnpickDate \"" + Today.ToString("dd-MMM-yyyy") + "\"", s);
            Assert.Contains("Main | Login 09:00", s);
            Assert.Contains("Main | Login 10:00", s);
            Assert.DoesNotContain("08:00", s);
            Assert.Contains("date picker: " + Today.ToString("yyyy-MM-dd"), phone.Run("tap btnpickDate"));
            s = phone.Run("date " + Today.AddDays(-1).ToString("yyyy-MM-dd"));
            // Rows for a picked date start with the day of the month.
            Assert.Contains("row 0: " + Today.AddDays(-1).ToString("dd") + " | Main | Login 08:00", s);
            Assert.DoesNotContain("row 1", s);
            phone.Run("tap btnpickDate");
            // A date without entries hides the list.
            s = phone.Run("date 2001-02-03");
            Assert.Contains("btnpickDate \"03-Feb-2001\"", s);
            Assert.Contains("loglistview (gone)", s);
        }

        [Fact]
        public void TransactionDetailsShowAllOrTheAccountsEntries()
        {
            string dir;
            using (var phone = Phone.Enrolled())
            {
                Link(phone, "alice", "Main", Today.AddHours(9));
                Link(phone, "bob", "Savings", Today.AddHours(10));
                dir = phone.DataDir;
            }
            // A second phone on the same data directory starts like the app after a restart, with
            // its database kept.
            using (var phone = new Phone(dir))
            {
                Log(phone, "Main", Today.AddHours(11)); // logged in this session before the list was read
                var s = phone.Run("tap ivhome");
                Assert.Contains("Main | Login 09:00", s);
                Assert.Contains("Savings | Login 10:00", s);
                Assert.Contains("Main | Login 11:00", s);
                phone.Run("back"); phone.Run("tap ivaccount");
                // An account's row shows only that account's entries.
                s = phone.Run("item accountList 0");
                Assert.Contains("Main | Login 09:00", s);
                Assert.Contains("Main | Login 11:00", s);
                Assert.DoesNotContain("Savings", s);
            }
        }

        [Fact]
        public void InfoPageGetsTheVendorsAddress()
        {
            using var phone = Phone.Enrolled();
            Assert.Contains("WebView dss_webview url=https://www.authvendor.example", phone.Run("tap ivinfo"));
        }

        [Fact]
        public void HelpPageIsInflatedAndRemoved()
        {
            using var phone = new Phone();
            dynamic top = phone.Device.Top;
            // The container must be built from the phone's own load context. A FrameLayout type
            // seen from the tests' context would not be the type the app works with.
            dynamic pager = Activator.CreateInstance(((object)phone.Device).GetType().Assembly.GetType("Android.Widget.FrameLayout"), (object)top);
            top.SetContentView(pager);
            var adapter = phone.New("SolleTec.Droid.ViewPagerAdapter");
            var page = adapter.InstantiateItem(pager, 3);
            Assert.Contains("ImageView flag [solleTecLogo]", phone.Screen());
            // The page returned for position 3 is the view added to the container. DestroyItem has
            // to take it out again, leaving no children.
            Assert.True(adapter.IsViewFromObject(pager.GetChildAt(0), page));
            adapter.DestroyItem(pager, 3, page);
            Assert.Equal(0, (int)pager.ChildCount);
        }
    }
}
