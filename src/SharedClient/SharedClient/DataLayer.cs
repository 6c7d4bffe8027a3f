/*
 * Keeps a local SQLite store of linked application accounts, transactions, wallet balances and
 * notes, with in-memory ObservableCollection caches for accounts, transactions and notes. All
 * state is static, so every DataLayer instance shares one connection and one set of caches,
 * prepared by the static constructor before first use. The add and delete methods run on the
 * thread pool, change the database and then mirror the change into the matching cache, while the
 * lookups query the tables directly. Most methods catch failures and report them to
 * Xamarin.Insights as warnings, so callers get a null result or a completed task instead of an
 * exception.
 */
using System;
using SQLite.Net;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite.Net.Platform.XamarinAndroid;
using SQLite.Net.Interop;
using System.Collections.ObjectModel;

namespace SharedClient
{
	public class DataLayer
	{
		 /// <summary>
		 /// Shared by all instances; the caches start null and are filled lazily by their list
		 /// properties.
		 /// </summary>
		 static SQLiteConnection db;
        static ObservableCollection<Transaction> _myTransactions;
        static ObservableCollection<ApplicationAccounts> _appAccounts;
        static ObservableCollection<ENotes> _enotes;

		/// <summary>
		/// Runs once per process, before any member is used; if opening the connection or creating
		/// a table throws, every later use of the type throws TypeInitializationException.
		/// </summary>
		static DataLayer()
		{
            CreateLocalDataBase();
		}
        static void CreateLocalDataBase()
        {
			db = App.Resolve<ISQLite>().GetConnection();    
            // CreateTable creates a table only when it is missing and keeps existing rows, so this
            // is safe on every start.
            db.CreateTable<ApplicationAccounts>();
            db.CreateTable<Transaction>();
            db.CreateTable<EWallet>();
            db.CreateTable<ENotes>();
		}
        /// <summary>
        /// Inserts the account only when no row has the same application id, account name and user
        /// name, then appends it to the cache; the returned task completes normally even when the
        /// insert fails.
        /// </summary>
        public Task AddApplnAccount(ApplicationAccounts applnacnt)
        {
            
            return Task.Run(() =>
            {
                try
                {
                    // SingleOrDefault throws when two or more rows already match; the catch below
                    // reports it and nothing is inserted.
                    ApplicationAccounts account = db.Table<ApplicationAccounts>().SingleOrDefault(v => v.ApplicationId == applnacnt.ApplicationId && v.AccountName == applnacnt.AccountName && v.UserName == applnacnt.UserName);
                    if (account == null)
                    {
                        // The cache is loaded before Insert; if it were loaded afterwards, the
                        // query would already contain the new row and the Add below would list it
                        // twice.
                        if (_appAccounts == null)
                        {
                            _appAccounts = new ObservableCollection<ApplicationAccounts>();
                            _appAccounts = ApplicationAccountsList;
                        }
                        db.Insert(applnacnt);
                        _appAccounts.Add(applnacnt);

                    }
                }
                catch (Exception ex)
                {
                    Dictionary<string, string> Header = new Dictionary<string, string>();
                    Header.Add("source file", "DataLayer.cs");
                    Header.Add("method name", "AddApplnAccount");
                    Header.Add("Issue", "While adding record into application accounts table");
                    // The exception is reported and swallowed, so awaiting callers cannot tell the
                    // insert failed.
                    Xamarin.Insights.Report(ex, Header, Xamarin.Insights.Severity.Warning);
#pragma warning restore CS0618 // Type or member is obsolete
                }

            });
        }
        public Task AddTransaction(Transaction transaction)
        {
            
            return Task.Run(() =>
            {
                try
                {
                    // Duplicates are judged only by an exact TransactionDate match: two
                    // transactions stamped 10:30:00.000 on the same day keep only the first, while
                    // ones a tick apart are both stored.
                    Transaction account = db.Table<Transaction>().SingleOrDefault(v => v.TransactionDate == transaction.TransactionDate);
                    if (account == null)
                    {
                        if (_myTransactions == null)
                        {
                            // Loaded before Insert for the same reason as the accounts cache, so
                            // the new row appears once.
                            _myTransactions = TransactionList;
                        }
		                db.Insert(transaction);
		                _myTransactions.Add(transaction);
                    }
                } 
				catch (Exception ex)
                {
                    Dictionary<string, string> Header = new Dictionary<string, string>();
                    Header.Add("source file", "DataLayer.cs");
                    Header.Add("method name", "AddTransaction");
                    Header.Add("Issue", "While adding record into transaction table");
                    Xamarin.Insights.Report(ex, Header, Xamarin.Insights.Severity.Warning);
#pragma warning restore CS0618 // Type or member is obsolete
                }

            });
        }
        public ObservableCollection<ApplicationAccounts> ApplicationAccountsList
        {
            get
            {
                // An empty cache counts as unloaded, so every read re-queries the table until at
                // least one account exists.
                if (_appAccounts == null || _appAccounts.Count ==0)
                {
                    var accounts = db
                        .Table<ApplicationAccounts>().ToList();
                   _appAccounts = new ObservableCollection<ApplicationAccounts>(accounts);
                  
                }
                return _appAccounts;
            }
        }
        public ObservableCollection<Transaction> TransactionList
        {
            get
            {
                // Unlike the account and note lists, an empty cache is kept and the table is not
                // re-read.
                if (_myTransactions == null)
                {
                    var transactions = db
                        .Table<Transaction>().ToList();
        _myTransactions = new ObservableCollection<Transaction>(transactions);
      }
                return _myTransactions;
            }
        }

		/// <summary>
		/// Filters only the cached transactions by calendar day, ignoring time: for a date of 5
		/// March, entries at 00:10 and 23:59 that day both match. Returns an empty collection when
		/// the cache was never loaded, and a new collection, so edits to the result do not touch
		/// the cache.
		/// </summary>
		public ObservableCollection<Transaction> TransactionListDetials(DateTime date)
        {
			  if(_myTransactions!= null)
            {
				var transactions = _myTransactions.ToList();
                var latestLogsFound = transactions.Where(log => log.TransactionDate.Date == date.Date);
                return new ObservableCollection<Transaction>(latestLogsFound);
            } 
			return new ObservableCollection<Transaction>();
        }
		public ObservableCollection<Transaction> TransactionListdates(DateTime date)
        {
            // Reads the whole table on every call and filters in memory, so it also sees rows not
            // yet in the cache.
            var transactions = db
                .Table<Transaction>().ToList();
            var latestLogsFound = transactions.Where(log => log.TransactionDate.Date == date.Date);
            return new ObservableCollection<Transaction>(latestLogsFound);
        }
        public List<ApplicationAccounts> LinkedApplicationAccounts(string applicationId, string username)
        {
            try
            {
                    // ToList yields an empty list when nothing matches, so null is returned only
                    // from the catch after an error.
                    var applnaccount = db.Table<ApplicationAccounts>().Where(v => v.ApplicationId == applicationId && v.UserName == username).ToList();

                    if (applnaccount != null)
                    {
                        return applnaccount;
                    }
                    return null;

            }
            catch (Exception ex)
            {
                #pragma warning disable CS0618 // Type or member is obsolete
                Dictionary<string, string> Header = new Dictionary<string, string>();
                Header.Add("source file", "DataLayer.cs");
                Header.Add("method name", "LinkedApplicationAccounts");
                Header.Add("Issue", "While quering application accounts table");
                Xamarin.Insights.Report(ex, Header, Xamarin.Insights.Severity.Warning);
                #pragma warning restore CS0618 // Type or member is obsolete
                return null;
            }
        }
        public ApplicationAccounts GetApplicationAccount(string accountName)
        {
            try
            {
                // SingleOrDefault throws when two rows share the account name; the catch turns
                // that into null, the same result as no match.
                var applnaccount = db.Table<ApplicationAccounts>().SingleOrDefault(v => v.AccountName == accountName);
                if (applnaccount != null)
                {
                    return applnaccount;
                }
                return null;
            }
            catch (Exception ex)
            {
                #pragma warning disable CS0618 // Type or member is obsolete
                Dictionary<string, string> Header = new Dictionary<string, string>();
                Header.Add("source file", "DataLayer.cs");
                Header.Add("method name", "GetApplicationAccount");
                Header.Add("Issue", "While quering application accounts table");
                Xamarin.Insights.Report(ex, Header, Xamarin.Insights.Severity.Warning);
                #pragma warning restore CS0618 // Type or member is obsolete
                return null;
            }


        }

        public ApplicationAccounts GetApplicationAccountDetails(string userName)
        {
            try
            {
                // FirstOrDefault accepts several rows for one user and returns the first the table
                // yields.
                var applnaccount = db.Table<ApplicationAccounts>().FirstOrDefault(v => v.UserName == userName);
                if (applnaccount != null)
                {
                    return applnaccount;
                }
                return null;
            }
            catch (Exception ex)
            {
                #pragma warning disable CS0618 // Type or member is obsolete
                Dictionary<string, string> Header = new Dictionary<string, string>();
                Header.Add("source file", "DataLayer.cs");
                Header.Add("method name", "GetApplicationAccount");
                Header.Add("Issue", "While quering application accounts table");
                Xamarin.Insights.Report(ex, Header, Xamarin.Insights.Severity.Warning);
                #pragma warning restore CS0618 // Type or member is obsolete
                return null;
            }


        }
        public bool CheckAccountNameExists(string accountName)
        {
            // Not wrapped in try: if two rows share the name, SingleOrDefault's
            // InvalidOperationException reaches the caller.
            var applnaccount = db.Table<ApplicationAccounts>().SingleOrDefault(v => v.AccountName == accountName);
            if (applnaccount!= null)
            {
                return true;
            }
            return false;
        }
        public Task DeleteLinkedAccount(ApplicationAccounts applnaccount)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Where builds a query object that is never null, so the delete is always
                    // attempted, whether or not a row matches.
                    var history = db.Table<ApplicationAccounts>().Where(v => v.AccountName == applnaccount.AccountName);
                    if (history != null)
                    {
                        // SQLite.Net deletes by the primary key of the object passed in. The row
                        // is removed before the cache is touched, so a failure in the cache step
                        // leaves the database change in place.
                        db.Delete(applnaccount);
                        _appAccounts.Remove(applnaccount);
                        
                    }
                }
                catch (Exception ex)
                {
                    #pragma warning disable CS0618 // Type or member is obsolete
                    Dictionary<string, string> Header = new Dictionary<string, string>();
                    Header.Add("source file", "DataLayer.cs");
                    Header.Add("method name", "DeleteLinkedAccount");
                    Header.Add("Issue", "While deleting Linked Account");
                    Xamarin.Insights.Report(ex, Header, Xamarin.Insights.Severity.Warning);    
                    #pragma warning restore CS0618 // Type or member is obsolete
                }


            });
        }
        public Task AddMoneyToWallet(EWallet eWallet)
        {
            return Task.Run(() =>
            {
                try
                {

                    // Upsert keyed on UserName: inserts the first wallet for a user, otherwise
                    // updates the stored one; two stored rows for one user make SingleOrDefault
                    // throw, and nothing changes.
                    var eWalletDetails = db.Table<EWallet>().SingleOrDefault(v => v.UserName == eWallet.UserName);

                    if (eWalletDetails == null)
                        db.Insert(eWallet);
                    else
                    {


                        // Only these three fields are copied onto the stored row, so any other
                        // columns keep their saved values, e.g. a stored wallet with balance 50
                        // and a new one with balance 80 ends up with 80 but its original other
                        // fields.
                        eWalletDetails.PaymentMode = eWallet.PaymentMode;
                        eWalletDetails.ActiveBalance = eWallet.ActiveBalance;
                        eWalletDetails.TotalBalance = eWallet.TotalBalance;
                        db.Update(eWalletDetails);
                    }
                }
                catch (Exception ex)
                {
                    #pragma warning disable CS0618 // Type or member is obsolete
                    Dictionary<string, string> Header = new Dictionary<string, string>();
                    Header.Add("source file", "DataLayer.cs");
                    Header.Add("method name", "AddMoneyToWallet");
                    Header.Add("Issue", "While adding money into wallet table");
                    Xamarin.Insights.Report(ex, Header, Xamarin.Insights.Severity.Warning);
                    #pragma warning restore CS0618 // Type or member is obsolete
                }



            });
        }
        public EWallet GetEWalletDetails(string userName)
        {
            try
            {
                // Returns null both when the user has no wallet and when the query fails.
                var ewalletdata = db.Table<EWallet>().SingleOrDefault(v => v.UserName == userName);
                if (ewalletdata != null)
                {
                    return ewalletdata;
                }
                return null;
            }
            catch (Exception ex)
            {
                #pragma warning disable CS0618 // Type or member is obsolete
                Dictionary<string, string> Header = new Dictionary<string, string>();
                Header.Add("source file", "DataLayer.cs");
                Header.Add("method name", "GetEWalletDetails");
                Header.Add("Issue", "While quering ewallet table");
                Xamarin.Insights.Report(ex, Header, Xamarin.Insights.Severity.Warning);
                #pragma warning restore CS0618 // Type or member is obsolete
                return null;
            }
        }

        public Task AddEnote(ENotes enotes)
        {
            return Task.Run(() =>
            {
                try
                {
                    // The cache is filled before Insert so the new note is not read back and then
                    // added a second time.
                    if (_enotes == null)
                    {
                        _enotes = new ObservableCollection<ENotes>();
                        _enotes = Enoteslist;
                    }

                    // No duplicate check: every call stores a new row, even for a NoteId already
                    // present.
                    db.Insert(enotes);
                    _enotes.Add(enotes);

                }
                catch (Exception ex)
                {
                    Dictionary<string, string> Header = new Dictionary<string, string>();
                    Header.Add("source file", "DataLayer.cs");
                    Header.Add("method name", "AddEnote");
                    Header.Add("Issue", "While adding enotes into Enotes table");
                    Xamarin.Insights.Report(ex, Header, Xamarin.Insights.Severity.Warning);
                }


            });
        }


        public ObservableCollection<ENotes> Enoteslist
        {
            get
            {
                // As with the account list, an empty cache triggers a fresh query on each read.
                if (_enotes == null || _enotes.Count == 0)
                {
                    var notes = db
                        .Table<ENotes>().ToList();
                    _enotes = new ObservableCollection<ENotes>(notes);

                }
                return _enotes;
            }
        }

        public ENotes GetENote(string NoteId)
        {
            try
            {
                // Returns null for no match, for duplicate NoteIds and for any query error alike.
                var note = db.Table<ENotes>().SingleOrDefault(v => v.NoteId == NoteId);
                if (note != null)
                {
                    return note;
                }
                return null;
            }
            catch (Exception ex)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                Dictionary<string, string> Header = new Dictionary<string, string>();
                Header.Add("source file", "DataLayer.cs");
                Header.Add("method name", "GetENote");
                Header.Add("Issue", "While fetching enotes from EnotesTable");
                Xamarin.Insights.Report(ex, Header, Xamarin.Insights.Severity.Warning);
#pragma warning restore CS0618 // Type or member is obsolete
                return null;
            }


        }


        public Task DeleteEnoteItem(ENotes enotes)
        {
            return Task.Run(() =>
            {
                try
                {
                    // As in DeleteLinkedAccount, the query is never null, so Delete always runs.
                    var note = db.Table<ENotes>().Where(v => v.NoteId == enotes.NoteId);
                    if (note != null)
                    {
                        db.Delete(enotes);
                        // The cached note is found by NoteId rather than by reference, because the
                        // argument may be a separate object read from the table; the
                        // null-conditional leaves nothing to remove when the cache was never
                        // loaded.
                        ENotes cachedNote = _enotes?.Where(v => v.NoteId == enotes.NoteId).SingleOrDefault();
                        if (cachedNote != null)
                        {
                            _enotes.Remove(cachedNote);
                        }

                    }
                }
                catch (Exception ex)
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    Dictionary<string, string> Header = new Dictionary<string, string>();
                    Header.Add("source file", "DataLayer.cs");
                    Header.Add("method name", "DeleteEnoteItem");
                    Header.Add("Issue", "While deleting Enote table");
                    Xamarin.Insights.Report(ex, Header, Xamarin.Insights.Severity.Warning);
#pragma warning restore CS0618 // Type or member is obsolete
                }


            });
        }

		public bool CheckAccountLinkedOrNot(string userName)
        {
            // FirstOrDefault returns true when the user has at least one linked account row; query
            // errors are not caught and reach the caller.
            var applnaccount = db.Table<ApplicationAccounts>().FirstOrDefault(v => v.UserName == userName);
            if (applnaccount != null)
            {
                return true;
            }
            return false;
        }

	}

}
