/*
 * Shows the linked accounts from the DataLayer list in a ListView. Tapping an account opens its
 * transaction details, and a long press selects accounts for deletion. A long press toggles the
 * selection in the adapter and starts or finishes a contextual action mode whose title is the
 * selected count. The delete action gathers the checked accounts into selaccounts, asks for
 * confirmation and, if a PIN is set, checks it before calling the REST service. Deletes run one at
 * a time: the completion handler is subscribed per request and unsubscribed when it fires, and
 * after a success it sends the next account from selaccounts. selaccount and deleteacntreqArgs are
 * shared by the action handler, VerifyPin and that handler.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Net;
using SharedClient;
using Newtonsoft.Json;
using Android.Content.PM;
using ZXing;
using ZXing.Common;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Android.Graphics;
using Java.Util;
using Java.IO;
using Android.Provider;
using Android.Views.Animations;
using Android.Text;
using Android.Graphics.Drawables;
using AndroidHUD;
using Android.Content.Res;
using Android.Telephony;

namespace SolleTec.Droid
{
	[Activity(Label = "AccountsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
	public class AccountsActivity : Activity, ActionMode.ICallback
	{

		TextView NoAccounts;
		ListView AccountsList;
		AccountsAdapter AccAdapter;
		ActionMode _actionMode;
		ApplicationAccounts selaccount;
		List<ApplicationAccounts> selaccounts = new List<ApplicationAccounts>();
		AlertDialog.Builder alertDialogBuilder;
		DeleteAccountRequest deleteacntreqArgs;

		AlertDialog dialog;

		public ObservableCollection<ApplicationAccounts> accounts;

		RelativeLayout bottomLayout;
		ImageView ivinfo, ivaccounts, ivlogs, ivsettings;

		View zxingOverlay;
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// The Secure flag keeps this screen's contents out of screenshots and off non-secure
			// displays.
			Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
			// RequestWindowFeature has to run before SetContentView.
			RequestWindowFeature(WindowFeatures.NoTitle);
			SetContentView(Resource.Layout.AccountLayout);

			NoAccounts = FindViewById<TextView>(Resource.Id.noAcctText);
			AccountsList = FindViewById<ListView>(Resource.Id.accountList);
			AccountsList.ItemClick += OnItemClick;

			accounts = App.Resolve<DataLayer>().ApplicationAccountsList;
			AccAdapter = new AccountsAdapter(this, accounts);
			// The adapter and the long-press handler are attached only when accounts exist at
			// creation; an empty list is hidden and the empty text shown instead.
			if (accounts.Count > 0)
			{
				AccountsList.Adapter = AccAdapter;
				AccountsList.ChoiceMode = ChoiceMode.Single;
				AccountsList.ItemLongClick += AccountsList_ItemLongClick;
			}
			else
			{
				AccountsList.Visibility = ViewStates.Gone;
				NoAccounts.Visibility = ViewStates.Visible;
			}

		}

		#region Listview

		void OnItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
		{
			var acounts = App.Resolve<DataLayer>().ApplicationAccountsList;
			// Position indexes the DataLayer list directly, so the adapter has to show items in
			// that same order; the account travels to TransactionDetailActivity as a JSON string
			// extra.
			ApplicationAccounts selAccount = acounts[e.Position];
			var intent = new Intent(this, typeof(TransactionDetailActivity));
			intent.PutExtra("SelectedAcc", JsonConvert.SerializeObject(selAccount));
			StartActivity(intent);
			Finish();
		}

		void AccountsList_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			OnListItemSelect(e.Position);
		}

		void OnListItemSelect(int position)
		{
			AccAdapter.ToggleSelection(position);
			bool hasCheckedItems = AccAdapter.GetSelectedCount() > 0;
			// The action mode is started on the first selection and finished once the count drops
			// to zero; OnDestroyActionMode then clears _actionMode so a later selection starts a
			// new one.
			if (hasCheckedItems && _actionMode == null)
				// there are some selected items, start the actionMode
				_actionMode = this.StartActionMode(this);

			else if (!hasCheckedItems && _actionMode != null)
				// there no selected items, finish the actionMode
				_actionMode.Finish();

			if (_actionMode != null)
				_actionMode.Title = (AccAdapter.GetSelectedCount()).ToString();
		}
		#endregion
		#region Actionmode
		public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.action_delete:
					{
						SparseBooleanArray selected = AccAdapter.GetSelectedIds();
						//Remove selected items following the ids
						selaccounts.Clear();
						// SparseBooleanArray keys are ascending, so this walks selected positions
						// from highest to lowest. deleteacntreqArgs is overwritten each pass and
						// ends as the request for the last account added, which is also
						// selaccount. Example: positions 1 and 3 give selaccounts [acc3, acc1],
						// and the first request deletes acc1; on success acc1 is removed and acc3
						// is sent next.
						for (int i = (selected.Size() - 1); i >= 0; i--)
						{
							if (selected.ValueAt(i))
							{
								int pos = (int)AccAdapter.GetItem(selected.KeyAt(i));
								selaccount = accounts[pos];
								selaccounts.Add(selaccount);
								deleteacntreqArgs = new DeleteAccountRequest();
								deleteacntreqArgs.AccountName = accounts[pos].AccountName;
								deleteacntreqArgs.UserName = accounts[pos].UserName;
								deleteacntreqArgs.DeviceId = SharedPrefs.DeviceID;
							}

						}

						alertDialogBuilder = new AlertDialog.Builder(this);
						alertDialogBuilder.SetMessage("Do you want to delete Account");
						// Cancelling only ends the action mode, whose destroy callback clears the
						// adapter selection.
						alertDialogBuilder.SetNegativeButton("Cancel", delegate
						{
							mode.Finish();
						});
						alertDialogBuilder.SetPositiveButton("Delete", delegate
						{
							// Finishing the mode clears the adapter selection, but the accounts
							// and request were already captured above.
							mode.Finish();
							// The PIN prompt appears only when PIN use is enabled and a non-empty
							// PIN is stored; otherwise the request is sent at once.
							if (SharedPrefs.IsPinEnabled && SharedPrefs.AppPin != "")
							{
								//check for pin

								View view = LayoutInflater.From(this).Inflate(Resource.Layout.pin_prompt_dialog, null);
								EditText edpin = view.FindViewById<EditText>(Resource.Id.cart_password_edittext);
								edpin.InputType = InputTypes.ClassNumber | InputTypes.NumberVariationPassword;
								// The buttons are created with null handlers and wired after Show,
								// because GetButton returns buttons only once the dialog is shown.
								// Setting Click this way also keeps a wrong PIN from closing the
								// dialog.
								if (dialog == null)
								{
									dialog = new AlertDialog.Builder(this)
												.SetPositiveButton("Ok", (EventHandler<DialogClickEventArgs>)null)
												.SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null)
												.Create();
									dialog.SetView(view);
									dialog.SetMessage("Please Enter Pin");
									dialog.SetCancelable(false);
								}
								if (!dialog.IsShowing)
								{
									dialog.Show();
									Button ok_button = dialog.GetButton((int)DialogButtonType.Positive);
									Button cancel_button = dialog.GetButton((int)DialogButtonType.Negative);
									ok_button.Click += delegate (object dsender, EventArgs args)
									{
										string pin = edpin.Text.Trim();
										if (pin != "")
										{
											VerifyPin(pin);
										}
										else
										{
											Toast.MakeText(this, "Please Enter Pin", ToastLength.Short).Show();
										}
									};
									// Cancel drops the dialog, so the next delete builds a fresh
									// one with a new PIN field.
									cancel_button.Click += delegate (object dsender, EventArgs args)
									{
										dialog.Dismiss();
										dialog = null;
									};
								}
							}
							else
							{
								if (Util.IsNetworkAvailable)
								{
									AndHUD.Shared.Show(this, "Please Wait...Deleting the Linked Account", -1, MaskType.Clear, null);
									var service = App.Resolve<ISolleTecRestService>();
									service.DeleteLinkedAccountComplete += ServiceAccess_DeleteLinkedAccountComplete;
									service.DeleteLinkedAccount(deleteacntreqArgs);
								}
								else
								{
									Toast.MakeText(this, "Please check your network connection and try again!!", ToastLength.Short).Show();
								}
							}
						});
						AlertDialog alert = alertDialogBuilder.Create();
						alert.Show();
						return true;
					}
			}
			return false;
		}
		/// <summary>
		/// Compares the entered PIN with the stored one. A mismatch shows a toast and leaves the
		/// dialog open. A match closes the dialog and sends deleteacntreqArgs the same way as the
		/// no-PIN path.
		/// </summary>
		private void VerifyPin(string pin)
		{
			if (pin != SharedPrefs.AppPin)
			{
				Toast.MakeText(this, "Invalid PIN !!", ToastLength.Short).Show();
			}
			else
			{
				dialog.Dismiss();
				dialog = null;
				if (Util.IsNetworkAvailable)
				{
					AndHUD.Shared.Show(this, "Please Wait...Deleting the Linked Account", -1, MaskType.Clear, null);
					var service = App.Resolve<ISolleTecRestService>();
					service.DeleteLinkedAccountComplete += ServiceAccess_DeleteLinkedAccountComplete;
					service.DeleteLinkedAccount(deleteacntreqArgs);
				}
				else
				{
					Toast.MakeText(this, "Please check your network connection and try again!!", ToastLength.Short).Show();
				}
			}
		}
		public bool OnCreateActionMode(ActionMode mode, IMenu menu)
		{
			mode.MenuInflater.Inflate(Resource.Menu.delete_menu, menu);
			return true;
		}

		public void OnDestroyActionMode(ActionMode mode)
		{
			AccAdapter.RemoveSelection();
			_actionMode = null;
		}

		public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
		{
			SparseBooleanArray selected = AccAdapter.GetSelectedIds();
			return true;
		}
		#endregion
		#region ServiceMethodListener

		/// <summary>
		/// Unsubscribes first so each request keeps a single subscription; the success branch
		/// subscribes again before chaining the next request. Any result other than OK with a true
		/// sender stops the chain, leaving the remaining selected accounts unsent.
		/// </summary>
		void ServiceAccess_DeleteLinkedAccountComplete(object sender, ServiceResponseEventArgs e)
		{
			var service = App.Resolve<ISolleTecRestService>();
			service.DeleteLinkedAccountComplete -= ServiceAccess_DeleteLinkedAccountComplete;
			AndHUD.Shared.Dismiss(this);
			switch (e.StatusCode)
			{
				// Status 0 reuses the confirmation builder with a new message and shows it on the
				// UI thread.
				case 0:
					//Use when Server unable to see
					alertDialogBuilder.SetMessage("Request Timedout!!Error:Unable to connect to server,Please try again");
					RunOnUiThread(() =>
					{
						alertDialogBuilder.Show();
					});
					return;
				// InternalServerError and every status not listed here share this toast.
				case HttpStatusCode.InternalServerError:
				default:
					RunOnUiThread(() =>
					{
						Toast.MakeText(this, "Internal Server Error", ToastLength.Short).Show();
					});
					return;
				case HttpStatusCode.NotFound:
					RunOnUiThread(() =>
					{
						Toast.MakeText(this, "Invalid Code", ToastLength.Short).Show();
					});
					return;
				case HttpStatusCode.OK:
					{
						// sender carries the service's boolean result; null or false is reported
						// as a connection failure even with an OK status.
						if (sender == null || !(bool)sender)
						{
							RunOnUiThread(() =>
							{
								Toast.MakeText(this, "Unable to connect to server,Please try again!!", ToastLength.Short).Show();
							});
						}
						else
						{
							RunOnUiThread(async () =>
							{
								Toast.MakeText(this, "Account Deleted", ToastLength.Short).Show();
								// The local delete is awaited before NotifyDataSetChanged and the
								// count check, so the list and empty state reflect the removal.
								await App.Resolve<DataLayer>().DeleteLinkedAccount(selaccount);
								AccAdapter.NotifyDataSetChanged();
								if (accounts.Count <= 0)
								{
									AccountsList.Visibility = ViewStates.Gone;
									NoAccounts.Visibility = ViewStates.Visible;
								}
								//then the next of the selected accounts
								selaccounts.Remove(selaccount);
								if (selaccounts.Count > 0)
								{
									selaccount = selaccounts[0];
									deleteacntreqArgs = new DeleteAccountRequest();
									deleteacntreqArgs.AccountName = selaccount.AccountName;
									deleteacntreqArgs.UserName = selaccount.UserName;
									deleteacntreqArgs.DeviceId = SharedPrefs.DeviceID;
									AndHUD.Shared.Show(this, "Please Wait...Deleting the Linked Account", -1, MaskType.Clear, null);
									service.DeleteLinkedAccountComplete += ServiceAccess_DeleteLinkedAccountComplete;
									service.DeleteLinkedAccount(deleteacntreqArgs);
								}
							});
						}
						break;
					}
			}

		}
		#endregion

	}
}
