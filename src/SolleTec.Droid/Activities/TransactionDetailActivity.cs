/*
 * Lists the transactions held by the DataLayer. When the intent carries a JSON account under
 * "SelectedAcc", the list keeps only entries whose AccountName matches that account. When no
 * entries remain, the list is hidden and a "no transactions" text is shown instead. The window is
 * marked secure, so its contents are kept out of screenshots and the recent-apps preview.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using SharedClient;

namespace SolleTec.Droid
{
    [Activity(Label = "TransactionDetails", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class TransactionDetailActivity : Activity
    {
        ListView lvTransactions;
        TextView txtNoTransactions;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.TransactionDetails);
            lvTransactions = FindViewById<ListView>(Resource.Id.lvTransactions);
            txtNoTransactions = FindViewById<TextView>(Resource.Id.txtNoTransactions);

            IEnumerable<Transaction> transactions = App.Resolve<DataLayer>().TransactionList;
            // from the linked accounts: only the entries of the account chosen there
            string selectedAcc = Intent.GetStringExtra("SelectedAcc");
            if (selectedAcc != null)
            {
                var account = JsonConvert.DeserializeObject<ApplicationAccounts>(selectedAcc);
                transactions = transactions.Where(t => t.AccountName == account.AccountName);
            }
            // The Where filter is deferred, so it runs only here, once; the count and the adapter
            // then share that one list.
            var translist = transactions.ToList();
            if (translist.Count > 0)
            {
                lvTransactions.Adapter = new LogsAdapter(this, translist);
                txtNoTransactions.Visibility = ViewStates.Gone;
            }
            else
            {
                // The empty text is made visible explicitly, so it may start hidden in the layout.
                lvTransactions.Visibility = ViewStates.Gone;
                txtNoTransactions.Visibility = ViewStates.Visible;
            }
        }
    }
}
