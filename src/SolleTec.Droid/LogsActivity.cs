/*
 * Lists stored transactions for one day, starting with today and switching to whichever day the
 * user picks in a date dialog. OnCreate and HandleDateSet each fetch transactions for _date from
 * the resolved DataLayer and keep those whose date part matches. They then either bind the matches
 * to the list through LogsAdapter or hide the list and show the no-records text. The _date field
 * carries the chosen day between the button label, the dialog's starting values and the query.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using SharedClient;
using Android.Views;

namespace SolleTec.Droid
{
    [Activity(Label = "LogsPage", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LogsActivity : Activity
    {
        TextView tvdateDisplay, tvrecord_data;
        Button btnpickDate;
        /// <summary>
        /// Selected day; it seeds the picker dialog and drives each query.
        /// </summary>
        DateTime _date;
        ListView loglistview;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.LogsPage);
            tvdateDisplay = FindViewById<TextView>(Resource.Id.tvdateDisplay);

            btnpickDate = FindViewById<Button>(Resource.Id.btnpickDate);
            loglistview = FindViewById<ListView>(Resource.Id.loglistview);
            tvrecord_data = FindViewById<TextView>(Resource.Id.record_data);
            // ShowDialog reaches OnCreateDialog, which ignores the id and always builds the date
            // picker.
            btnpickDate.Click += (sender, e) => ShowDialog(0);
            _date = DateTime.Today;

            var Transactiondates = App.Resolve<DataLayer>().TransactionListdates(_date);
            // Comparing only .Date ignores time of day, so a transaction at 14:30 today still
            // matches.
            var checkdate = Transactiondates.Any(trans => trans.TransactionDate.Date == DateTime.Today.Date);
            if (checkdate)
            {
                DateTime currentdate = DateTime.Today.Date;
                loglistview.Visibility = ViewStates.Visible;
                tvrecord_data.Visibility = ViewStates.Gone;
                IEnumerable<Transaction> query = Transactiondates.Where(date => date.TransactionDate.Date == currentdate);
                var translist = query.ToList();
                if (translist.Count > 0)
                {
                    loglistview.Adapter = new LogsAdapter(this, translist);
                }
            }
            else
            {
                loglistview.Visibility = ViewStates.Gone;
                tvrecord_data.Visibility = ViewStates.Visible;
            }
            btnpickDate.Text = _date.ToString("dd-MMM-yyyy");
        }

        protected override Dialog OnCreateDialog(int id)
        {
            // DatePickerDialog expects a zero-based month, so a _date in March (Month 3) opens the
            // picker at index 2.
            return new DatePickerDialog(this, HandleDateSet, this._date.Year,
                this._date.Month - 1, this._date.Day);
        }

        public void HandleDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            _date = e.Date;
            Button btnpickDate = FindViewById<Button>(Resource.Id.btnpickDate);
            btnpickDate.Text = this._date.ToString("dd-MMM-yyyy");
            // Same query and visibility switch as OnCreate, but matched against the picked day
            // instead of today.
            var Transactiondates = App.Resolve<DataLayer>().TransactionListdates(_date);
            var checkdate = Transactiondates.Any(trans => trans.TransactionDate.Date == _date.Date);
            if (checkdate)
            {
                loglistview.Visibility = ViewStates.Visible;
                tvrecord_data.Visibility = ViewStates.Gone;
                IEnumerable<Transaction> query = Transactiondates.Where(date => date.TransactionDate.Date == _date.Date);
                var translist = query.ToList();
                if (translist.Count > 0)
                {
                    loglistview.Adapter = new LogsAdapter(this, translist);
                }
            }
            else
            {
                // When the picked day has no matches, the adapter from an earlier day stays
                // attached but hidden.
                loglistview.Visibility = ViewStates.Gone;
                tvrecord_data.Visibility = ViewStates.Visible;
            }
        }
    }
}
