/*
 * Supplies the rows for a list of Transaction records. Each row shows a transaction's account
 * name, its message and its day of the month. The name and date text in a row share one random
 * opaque colour, and a new colour is picked every time the row is drawn, so it changes on each
 * redraw.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SharedClient;
using Newtonsoft.Json;
using AndroidHUD;
using Xamarin;

namespace SolleTec.Droid
{
    [Activity(Label = "LogsAdapter")]
    public class LogsAdapter : BaseAdapter<Transaction>
    {
        Activity context;
        List<Transaction> transactions ;
        public LogsAdapter(Activity context, List<Transaction> transactions)
        {
            this.context = context;
            this.transactions = transactions;
        }

        public override Transaction this[int position]
        {
            get
            {
                return transactions[position];
            }
        }

        public override int Count
        {
            get
            {
                return transactions.Count;
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Transaction item = transactions[position];
            Random r = new Random();
            // Alpha is 255, and each colour channel comes from Next(256), which gives a value from
            // 0 to 255 inclusive.
            Color randomcolor = Android.Graphics.Color.Argb(255, r.Next(256), r.Next(256), r.Next(256));
            // A fresh row is inflated on every call; convertView is not reused.
            View view = context.LayoutInflater.Inflate(Resource.Layout.logsrow, parent, false);

            var nameText = view.FindViewById<TextView>(Resource.Id.nameText);
            var transactionDetailsText = view.FindViewById<TextView>(Resource.Id.transactionDetailsText);
            var dateText = view.FindViewById<TextView>(Resource.Id.dateText);
                nameText.Text = transactions[position].AccountName;
                transactionDetailsText.Text = transactions[position].TransactionMessage;
                // The "dd" format shows only the two-digit day, so the 5th appears as 05; the
                // month and year are not shown.
                dateText.Text = transactions[position].TransactionDate.ToString("dd");
                dateText.SetTextColor(randomcolor);
                nameText.SetTextColor(randomcolor);

            return view;
        }
    }
}
