using System;
using System.Linq;
using Xunit;

namespace SolleTec.Tests
{
    // The start, and the server mode chosen on a new install.
    public class StartTests
    {
        [Fact]
        public void NewInstallAsksForTheMode()
        {
            using var phone = new Phone();
            Assert.Equal("SharesOptionSelectionActivity", phone.Top);
            Assert.Contains("btnenterprise", phone.Screen());
            Assert.Null(phone.Static("SharedPrefs", "HostURL"));
        }

        [Fact]
        public void EnterpriseHostUrlIsCheckedAndCompleted()
        {
            using var phone = new Phone();
            phone.Run("tap btnenterprise");
            phone.Run("type edtHostURL not a url");
            // A rejected URL only shows a toast and stores no HostURL, so the form stays open for
            // another try.
            Assert.Contains("toast: Invalid URL, try again", phone.Run("tap btnsubmit"));
            Assert.Null(phone.Pref("HostURL"));
            phone.Run("type edtHostURL 127.0.0.1:5080/");
            phone.Run("tap btnsubmit");
            Assert.Equal("https://127.0.0.1:5080", phone.Pref("HostURL"));
            // Success also sets the IsModeSelected static and removes the form from the screen.
            Assert.Equal(true, phone.Static("SharedPrefs", "IsModeSelected"));
            Assert.DoesNotContain("btnsubmit", phone.Screen());
        }

        [Fact]
        public void PublicModeAndCancel()
        {
            using (var phone = new Phone())
            {
                phone.Run("tap btnpublic");
                // Public mode stores the fixed host at once and leaves the selection screen on
                // top.
                Assert.Equal("https://www.shares-host.example", phone.Pref("HostURL"));
                Assert.Equal("SharesOptionSelectionActivity", phone.Top);
            }
            using (var phone = new Phone())
            {
                phone.Run("tap btnenterprise");
                phone.Run("tap btncancel");
                // Cancel closes the activity without storing a host.
                Assert.Null(phone.Top);
                Assert.Null(phone.Pref("HostURL"));
            }
        }

        [Fact]
        public void EnrolledStartGoesToScanningWithItsServices()
        {
            // An enrolled start skips the mode choice and has both services registered.
            using var phone = Phone.Enrolled();
            Assert.Contains("ScanActivity", phone.Stack);
            Assert.DoesNotContain("SharesOptionSelectionActivity", phone.Stack);
            Assert.NotNull(phone.Resolve("SharedClient.ISolleTecRestService"));
            Assert.NotNull(phone.Resolve("SharedClient.DataLayer"));
        }
    }

    // DataLayer on the app's own SqliteAndroid, in the phone's private storage.
    public class DataLayerTests
    {
        [Fact]
        public void AccountsAreAddedOnceFoundAndDeleted()
        {
            using var phone = Phone.Enrolled();
            var data = phone.Resolve("SharedClient.DataLayer");
            // The same account is added twice, and only one row may remain.
            for (int i = 0; i < 2; i++)
            {
                var account = phone.New("SharedClient.ApplicationAccounts");
                account.ApplicationId = "BankOne"; account.UserName = "alice"; account.AccountName = "Main";
                data.AddApplnAccount(account).Wait();
            }
            Assert.Equal(1, data.ApplicationAccountsList.Count);
            Assert.Equal("Main", data.GetApplicationAccountDetails("alice").AccountName);
            Assert.Equal("alice", data.GetApplicationAccount("Main").UserName);
            Assert.Equal(1, data.LinkedApplicationAccounts("BankOne", "alice").Count);
            Assert.True(data.CheckAccountNameExists("Main"));
            // Deleting the found account removes it from every lookup.
            data.DeleteLinkedAccount(data.GetApplicationAccount("Main")).Wait();
            Assert.False(data.CheckAccountNameExists("Main"));
            Assert.Null(data.GetApplicationAccountDetails("alice"));
        }

        [Fact]
        public void AUserWithTwoLinkedAccountsIsFoundAndLinked()
        {
            using var phone = Phone.Enrolled();
            phone.AddAccount("alice", "Main");
            phone.AddAccount("alice", "Savings");
            var data = phone.Resolve("SharedClient.DataLayer");
            // With two accounts for alice, the details come back as the first one added, Main.
            Assert.Equal("Main", (string)data.GetApplicationAccountDetails("alice")?.AccountName);
            Assert.True(data.CheckAccountLinkedOrNot("alice"));
        }

        [Fact]
        public void TransactionsOfOneDate()
        {
            using var phone = Phone.Enrolled();
            var data = phone.Resolve("SharedClient.DataLayer");
            foreach (var date in new[] { DateTime.Today.AddHours(9), DateTime.Today.AddHours(10), DateTime.Today.AddDays(-1) })
            {
                var entry = phone.New("SharedClient.Transaction");
                entry.TransactionDate = date; entry.AccountName = "Main"; entry.TransactionMessage = "Login-successful";
                data.AddTransaction(entry).Wait();
            }
            // Dates match by calendar day, not by time: the 9:00 and 10:00 entries both count for
            // today, and yesterday's entry counts only for its own day.
            Assert.Equal(2, data.TransactionListdates(DateTime.Today).Count);
            Assert.Equal(1, data.TransactionListdates(DateTime.Today.AddDays(-1)).Count);
            Assert.Equal(3, data.TransactionList.Count);
        }

        [Fact]
        public void WalletIsUpsertedAndNotesKept()
        {
            using var phone = Phone.Enrolled();
            var data = phone.Resolve("SharedClient.DataLayer");
            // The second add for the same user replaces the wallet, so the balance is 250, not the
            // sum of 350.
            foreach (var balance in new[] { 100.0, 250.0 })
            {
                var wallet = phone.New("SharedClient.EWallet");
                wallet.UserName = "alice"; wallet.TotalBalance = balance; wallet.ActiveBalance = balance;
                data.AddMoneyToWallet(wallet).Wait();
            }
            Assert.Equal(250.0, (double)data.GetEWalletDetails("alice").TotalBalance);
            var note = phone.New("SharedClient.ENotes");
            note.NoteId = "NOTE-1"; note.Owner = "alice"; note.Amount = 30.0;
            data.AddEnote(note).Wait();
            Assert.Equal(30.0, (double)data.GetENote("NOTE-1").Amount);
            Assert.Equal(1, data.Enoteslist.Count);
            data.DeleteEnoteItem(data.GetENote("NOTE-1")).Wait();
            Assert.Null(data.GetENote("NOTE-1"));
        }
    }
}
