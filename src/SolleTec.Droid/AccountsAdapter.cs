/*
 * Supplies the rows for a list of ApplicationAccounts. Each row shows one account's name and user
 * name. Alongside the data it keeps a set of selected positions: the toggle, select and remove
 * calls change that set and call NotifyDataSetChanged so the list redraws, while the count and id
 * getters read it. Positions also serve as item IDs, so the IDs change whenever the collection is
 * reordered.
 */
using System;
using System.Collections.ObjectModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SharedClient;
using Xamarin;

namespace SolleTec.Droid
{
    [Activity(Label = "AccountsAdapter", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AccountsAdapter : BaseAdapter<ApplicationAccounts>
    {
        Activity context;
        ObservableCollection<ApplicationAccounts> accounts;
        /// <summary>
        /// Holds only selected positions, because SelectView deletes a key instead of storing
        /// false. Size() is therefore the selected count: selecting 2 and 5 and then deselecting 2
        /// leaves a size of 1.
        /// </summary>
        Android.Util.SparseBooleanArray _SelectedItemIds;
        public AccountsAdapter(Activity context, ObservableCollection<ApplicationAccounts> accounts)
        {
            this.context = context;
            this.accounts = accounts;
            this._SelectedItemIds = new Android.Util.SparseBooleanArray();
        }

        public override ApplicationAccounts this[int position]
        {
            get
            {
                return accounts[position];
            }
        }

        public override int Count
        {
            get
            {
                return  accounts.Count;
            }
        }

        public void ToggleSelection(int position)
        {
            // Get returns false for an absent key, so an unselected position flips to selected.
            // For example, position 3 absent leads to SelectView(3, true) and then Put(3, true).
            this.SelectView(position, !_SelectedItemIds.Get(position));
        }

        public void RemoveSelection()
        {
            // Replaces the array instead of clearing it, so an array obtained earlier from
            // GetSelectedIds still holds the old selection.
            _SelectedItemIds = new Android.Util.SparseBooleanArray();
            NotifyDataSetChanged();
        }

        public void SelectView(int position, bool value)
        {
            if (value)
                _SelectedItemIds.Put(position, value);
            else
                _SelectedItemIds.Delete(position);

            NotifyDataSetChanged();
        }

        public int GetSelectedCount()
        {
            return _SelectedItemIds.Size();
        }

        public Android.Util.SparseBooleanArray GetSelectedIds()
        {
            // Returns the live array, not a copy, so later SelectView calls change what the caller
            // holds until RemoveSelection swaps it out.
            return _SelectedItemIds;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A new row is inflated on every call and convertView is not reused, so scrolling
            // creates fresh views.
            View view = context.LayoutInflater.Inflate(Resource.Layout.accounts_row, parent, false);
            var NameText = view.FindViewById<TextView>(Resource.Id.nameText);
            var UserNameText = view.FindViewById<TextView>(Resource.Id.UserNameText);
            NameText.Text = accounts[position].AccountName;
            UserNameText.Text = accounts[position].UserName;
            return view;
        }
    }
}
