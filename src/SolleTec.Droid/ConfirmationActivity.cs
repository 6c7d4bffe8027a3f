/*
 * Shows a confirmation screen for a scanned code and sends the user's approve or deny decision to
 * a REST service resolved through App.Resolve. The code's details arrive as JSON in the launching
 * intent. OnCreate decodes that JSON, picks header and link images for the selected bank, and
 * builds the on-screen message and a Transaction record according to the QR type. For other types
 * it finds the linked account to use, asking through a dialog when several exist. Approve and deny
 * can sit behind a PIN dialog; both build a ConfirmationRequest, subscribe to a completion event
 * and call the service. The handlers unsubscribe, turn HTTP status codes into messages, and on
 * success pass actionstatus, statusmessage, qrType and the serialized Transaction to
 * ConfirmationStatusActivity. Activation approvals also store the account and post device info,
 * with at most one resend.
 */
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.OS;
using Android.Widget;
using System;
using SharedClient;
using System.Collections.Generic;
using System.Net;
using Xamarin;
using System.Linq;
using zxing_mobile = ZXing.Mobile;
using ZXing.Mobile;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Telephony;
using Android.Views;



namespace SolleTec.Droid
{
	[Activity(ScreenOrientation=ScreenOrientation.Portrait)]
	public class ConfirmationActivity : Activity
	{
		Button btnApprove, btnDeny;

		/// <summary>
		/// Decoded from the intent in OnCreate and read by every later handler for the application
		/// id, user name, message and QR type.
		/// </summary>
		SolleTecInfo response;

		/// <summary>
		/// Static, so the value is shared by every instance of this activity; OnCreate overwrites
		/// it each time the screen opens.
		/// </summary>
		static QRTypes qrType;
		/// <summary>
		/// Set only for Activation codes, and written to local storage only after the server
		/// approves.
		/// </summary>
		ApplicationAccounts applnaccount;
		ConfirmationRequest qrRequestArgs;
		/// <summary>
		/// The first builder is reused by the service handlers for their timeout alert; the second
		/// builds the account-choice dialog.
		/// </summary>
		AlertDialog.Builder alertDialogBuilder, selAccountDialogBuilder;
		/// <summary>
		/// Indexes match the items of the account-choice dialog, so ItemClicked can turn the tapped
		/// position back into a name.
		/// </summary>
		string[] accountNames;
		/// <summary>
		/// pindialog is shared by the approve and deny paths and reset to null whenever it closes,
		/// so the next tap builds a new one.
		/// </summary>
		Android.App.AlertDialog _dialog,pindialog=null;
		/// <summary>
		/// The account sent with the request. While it is empty, the OK button of the
		/// account-choice dialog shows the dialog again.
		/// </summary>
		string accountName;
		/// <summary>
		/// Static and shared across instances; every branch of OnCreate and every result handler
		/// fills it in before it is serialized for the status screen.
		/// </summary>
		static Transaction transactiondetails;
		TextView tvmessage,tvusername,tvserverName,tvserveripaddress,tvipaddress,tvcbrowser;
		ImageView ivbrandlogo;
		/// <summary>
		/// Static status text passed to ConfirmationStatusActivity; the result handlers assign it
		/// just before the intent is built.
		/// </summary>
		static string actionstatus,statusmessage;
		/// <summary>
		/// count caps the device-info resend at one; the resource ids keep their default 0 when no
		/// bank case matches.
		/// </summary>
		int count=0,headerresourceId,linkresourceId;
		/// <summary>
		/// Parsed from a Payment message; transactionId is shown later in the success or failure
		/// text.
		/// </summary>
		string amount = string.Empty, transactionId = string.Empty;



		/// <summary>
		/// Reads the intent, fills the views and prepares transactiondetails, so that the buttons
		/// only have to send the request and forward the result.
		/// </summary>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);


			// Keeps the display awake while the screen waits for the user's decision or for the
			// server's reply.
			Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
			// Must run before SetContentView, because Android rejects window features requested
			// after content has been set.
			RequestWindowFeature (WindowFeatures.NoTitle);
			// Create your application here
			SetContentView(Resource.Layout.Confirmation);
			// Created here rather than in the handlers because every result handler uses it for
			// its timeout alert.
			alertDialogBuilder=new AlertDialog.Builder(this);
			tvmessage = FindViewById<TextView>(Resource.Id.tvmessage);
			tvipaddress = FindViewById<TextView>(Resource.Id.tvipaddress);
			tvserveripaddress = FindViewById<TextView>(Resource.Id.tvserveripaddress);
			tvcbrowser = FindViewById<TextView>(Resource.Id.tvcbrowser);
			ivbrandlogo = FindViewById<ImageView>(Resource.Id.ivbrandlogo);

			tvusername = FindViewById<TextView>(Resource.Id.tvusername);

			btnApprove = FindViewById<Button>(Resource.Id.btnApprove);
			btnDeny = FindViewById<Button> (Resource.Id.btnDeny);

			btnApprove.Click += BtnApprove_Click;
			btnDeny.Click += BtnDeny_Click;


			// The "Response" extra must be present and hold JSON for SolleTecInfo; the rest of
			// OnCreate reads this object.
			response = Newtonsoft.Json.JsonConvert.DeserializeObject<SolleTecInfo>(Intent.GetStringExtra ("Response"));

			// Copied into the static field so that the click and result handlers branch on the
			// same type.
			qrType = response.QrType;

			//Bank type Images
			switch (SharedPrefs.SelectedBank)
			{
				// Each bank value selects a matching pair of header and link drawables. A bank
				// that no case matches leaves both ids at 0.
				case (int)Bank.Idm:                   
					headerresourceId = Resource.Drawable.Idm_logo_new;                   
					linkresourceId = Resource.Drawable.Idm_Link;                  
					break;
				case (int)Bank.Abbl:                    
					headerresourceId = Resource.Drawable.Abbl_logo;
					linkresourceId = Resource.Drawable.Abbl_Link;                   
					break;
				case (int)Bank.Pnb:                    
					headerresourceId = Resource.Drawable.Pnb_logo;
					linkresourceId = Resource.Drawable.Pnb_Link;                    
					break;
				case (int)Bank.Uco:                   
					headerresourceId = Resource.Drawable.Uco_logo;
					linkresourceId = Resource.Drawable.Uco_Link;                    
					break;
				case (int)Bank.Barb:                    
					headerresourceId = Resource.Drawable.Barb_logo;
					linkresourceId = Resource.Drawable.Barb_Link;                      
					break;
				case (int)Bank.Bom:                    
					headerresourceId = Resource.Drawable.Bom_logo;
					linkresourceId = Resource.Drawable.Bom_Link;                  
					break;
				case (int)Bank.Csb:                   
					headerresourceId = Resource.Drawable.Csb_logo;
					linkresourceId = Resource.Drawable.Csb_Link;                   
					break;
				case (int)Bank.Dcb:                    
					headerresourceId = Resource.Drawable.Dcb_logo;
					linkresourceId = Resource.Drawable.Dcb_Link;                   
					break;
				case (int)Bank.Alb:                    
					headerresourceId = Resource.Drawable.Alb_logo;
					linkresourceId = Resource.Drawable.Alb_Link;                 
					break;
				case (int)Bank.Rbl:                    
					headerresourceId = Resource.Drawable.Rbl_logo;
					linkresourceId = Resource.Drawable.Rbl_Link;                   
					break;
				case (int)Bank.Idb:                    
					headerresourceId = Resource.Drawable.Idb_logo;
					linkresourceId = Resource.Drawable.Idb_Link;                  
					break;
				case (int)Bank.Cnb:                    
					headerresourceId = Resource.Drawable.Cnb_logo;
					linkresourceId = Resource.Drawable.Cnb_Link;                    
					break;
				case (int)Bank.Boi:                   
					headerresourceId = Resource.Drawable.Boi_logo;
					linkresourceId = Resource.Drawable.Boi_Link;                   
					break;
			}

			// Applied before the type branches so that the Transaction branch can replace both
			// images with its own.
			FindViewById<ImageView>(Resource.Id.imgLogo).SetImageResource(headerresourceId);
			FindViewById<ImageView>(Resource.Id.ivlink).SetImageResource(linkresourceId);

			if(qrType == QRTypes.Activation)
			{
				// Activation only prepares the account record; nothing is stored until the server
				// approves.
				accountName = Intent.GetStringExtra("AccountName");
				applnaccount = new ApplicationAccounts()
				{
					ApplicationId = response.ApplicationId,
					AccountName = accountName,
					UserName = response.UserName,
					ApplicationDescription = response.AppDescription
				};
				transactiondetails = new Transaction()
				{
					ApplicationId = response.ApplicationId,
					AccountName = accountName,
					UserName = response.UserName,
					TransactionMessage = "You have linked the account"
				};
				tvmessage.Text = "Do you want to link this device to this application?";
			}
			else if (qrType == QRTypes.Transaction)
			{
				// Transaction codes use fixed images and a header colour whatever bank is
				// selected.
				FindViewById<ImageView>(Resource.Id.imgLogo).SetImageResource(Resource.Drawable.LoginTransaction);
				FindViewById<ImageView>(Resource.Id.ivlink).SetImageResource(Resource.Drawable.Idm_Link);
				FindViewById<RelativeLayout>(Resource.Id.header).SetBackgroundColor(Android.Graphics.Color.ParseColor("#1b4b68"));
				accountName = Intent.GetStringExtra("AccountName");
				// When a stored account matches the intent's name, the stored AccountName is used
				// instead.
				ApplicationAccounts accountsDetails = App.Resolve<DataLayer>().GetApplicationAccountDetails(accountName);
				if (accountsDetails != null)
				{
					accountName = accountsDetails.AccountName;
				}
				string message = response.Message;
				string fromAccNo = null;
				string toAccNo = null;
				string amt = null;
				string amtInText = string.Empty;
				// A message with a comma must have at least four comma-separated parts, for
				// example "A1,B2,500,five hundred", which gives from A1, to B2, amount 500 and the
				// text "five hundred". Without a comma, all four values stay unset and the text
				// shows blanks.
				if (message.Contains(","))
				{
					string[] lines = message.Split(',');
					fromAccNo = lines[0];
					toAccNo = lines[1];
					amt = lines[2];
					amtInText = lines[3];
				}
				// The "Transfer-Success" wording matters: DenyCode replaces it with
				// "Transfer-failed" when the user denies.
				transactiondetails = new Transaction()
				{
					ApplicationId = response.ApplicationId,
					AccountName = accountName,
					UserName = response.UserName,
					TransactionMessage = " Transfer-Success, an amount of " + amt + " from " + fromAccNo + " to " + toAccNo + " : " + amtInText
				};
				tvmessage.Text = "Transfer " + amt + " from " + fromAccNo + " to " + toAccNo + " : " + amtInText;
			}
			else if (qrType == QRTypes.Payment)
			{
				accountName = Intent.GetStringExtra("AccountName");
				ApplicationAccounts accountsDetails = App.Resolve<DataLayer>().GetApplicationAccountDetails(accountName);
				if (accountsDetails != null)
				{
					accountName = accountsDetails.AccountName;
				}
				string message = response.Message;
				// Expects "amount,transactionId", for example "250.00,TX9", which gives amount
				// 250.00 and transactionId TX9. Without a comma, both keep their empty defaults.
				if (message.Contains(","))
				{
					string[] DetailsArr = message.Split(',');
					amount = DetailsArr[0];

					transactionId = DetailsArr[1];

				}

				string Messagetxt = "Products Total Amount :" + amount + "\nDo you want to confirm the payment?";
				accountsDetails = new ApplicationAccounts()
				{
					ApplicationId = response.ApplicationId,
					AccountName = accountName,
					UserName = response.UserName,
					ApplicationDescription = response.AppDescription
				};
				// TransactionMessage is left unset here; the approve or deny handler writes the
				// success or failure text with the transaction id.
				transactiondetails = new Transaction()
				{
					ApplicationId = response.ApplicationId,
					AccountName = accountName,
					UserName = response.UserName,
				};
				tvmessage.Text = Messagetxt;
			}
			else
			{
				// Login-style codes need an account already linked on this device for this
				// application and user.
				List<ApplicationAccounts> appAccounts = App.Resolve<DataLayer>().LinkedApplicationAccounts(response.ApplicationId, response.UserName);

				// Finish does not leave OnCreate, so the lines after this block still run before
				// the activity closes.
				if (appAccounts == null || appAccounts.Count == 0)
				{
					Toast.MakeText(this, "Device is not linked to this Account", ToastLength.Short).Show();
					Finish();
					StartActivity(typeof(ScanActivity));
				}
				else if (appAccounts != null && appAccounts.Count > 1)
				{
					// Several linked accounts: the user must pick one before the request can name
					// it.
					accountNames = new string[appAccounts.Count];
					for (int i = 0; i < appAccounts.Count; i++)
					{
						accountNames[i] = appAccounts[i].AccountName;
					}
					selAccountDialogBuilder = new AlertDialog.Builder(this);
					selAccountDialogBuilder.SetTitle("Choose your account to which you want to login");
					// -1 means no item is preselected; each tap calls ItemClicked with the tapped
					// index.
					selAccountDialogBuilder.SetSingleChoiceItems(accountNames, -1, ItemClicked);
					selAccountDialogBuilder.SetCancelable(false);
					// Builder.Show creates a new dialog each time, so pressing OK with no account
					// chosen brings the choice back.
					selAccountDialogBuilder.SetPositiveButton("Ok", (s, e) => { if (string.IsNullOrEmpty(accountName)) selAccountDialogBuilder.Show(); });
					selAccountDialogBuilder.SetNegativeButton("Cancel", (s, e) => 
					{
						Finish();
						StartActivity(typeof(ScanActivity));
					});
					_dialog = selAccountDialogBuilder.Create();
					selAccountDialogBuilder.Show();
				}
				else if (appAccounts != null && appAccounts.Count == 1)
				{
					// A single linked account is used directly, without asking.
					transactiondetails = new Transaction()
					{
						ApplicationId = response.ApplicationId,
						AccountName = appAccounts[0].AccountName,
						UserName = response.UserName,
					};
					switch (response.QrType)
					{
						case QRTypes.Login:
							// For Login, the message, the account sent with the request and the
							// success text are all fixed here.
							tvmessage.Text = "Do you want to authenticate the application?";
							accountName = appAccounts[0].AccountName;
							transactiondetails.TransactionMessage = "You have Logged In to your account";
							break;
						case QRTypes.Transaction:
							tvmessage.Text = response.Message;
							accountName = appAccounts[0].AccountName;
							transactiondetails.TransactionMessage = response.Message;
							break;
					}
				}

			}

			tvusername.Text = response.UserName;
			// When the server sends no address, a fixed literal is shown instead.
			tvserveripaddress.Text = !string.IsNullOrEmpty(response.ServerIp) ? response.ServerIp : "203.0.113.10";

			// Names containing '@' show only the part before the first '@'; for example "12345@x"
			// shows "12345".
			if (!string.IsNullOrEmpty(accountName) && accountName.Contains("@"))
			{
				string accNumber = accountName.Split('@')[0];
				tvipaddress.Text = accNumber;
			}
			else
			{
				tvipaddress.Text = accountName;
			}

			// Tags later Xamarin Insights reports from this session with the user name.
			Insights.Identify(response.UserName, "Username", response.UserName);
		}

		/// <summary>
		/// Checks the browser name in a fixed order with case-sensitive Contains, so the first
		/// match sets the logo and no match leaves it unchanged. Any exception, including one from
		/// a null ClientBrowser, is swallowed.
		/// </summary>
		public void GetBrowserLogosBasedOnNames()
		{
			string clientBrowser = response.ClientBrowser;
			try
			{
				if (clientBrowser.Contains("chrome"))
				{
					ivbrandlogo.SetImageResource(Resource.Drawable.Chrome);
				}
				else if (clientBrowser.Contains("internetexplorer"))
				{
					ivbrandlogo.SetImageResource(Resource.Drawable.Ie);
				}
				else if (clientBrowser.Contains("safari"))
				{
					ivbrandlogo.SetImageResource(Resource.Drawable.Safari);
				}
				else if (clientBrowser.Contains("opera"))
				{
					ivbrandlogo.SetImageResource(Resource.Drawable.Opera);
				}
				else if (clientBrowser.Contains("firefox"))
				{
					ivbrandlogo.SetImageResource(Resource.Drawable.Firefox);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Turns the tapped index into an account name, looks up the stored account and rebuilds
		/// transactiondetails for it. If the lookup returns null, nothing changes and accountName
		/// stays empty.
		/// </summary>
		void ItemClicked(object sender, DialogClickEventArgs e)
		{
			var which = e.Which;
			var appAccount = App.Resolve<DataLayer>().GetApplicationAccount(accountNames[which]);
			if (appAccount != null)
			{

				transactiondetails = new Transaction()
				{
					ApplicationId = response.ApplicationId,
					AccountName = appAccount.AccountName,
					UserName = response.UserName,
				};
				switch (response.QrType)
				{
					case QRTypes.Login:
						tvmessage.Text = appAccount.AccountName + "\nDo you want to authenticate the application?";
						accountName = appAccount.AccountName;
						transactiondetails.TransactionMessage = "You have Logged In to your account";
						break;
					case QRTypes.Transaction:
																
						tvmessage.Text =  response.Message;
						accountName = appAccount.AccountName;
						transactiondetails.TransactionMessage = response.Message;
						break;
				}
				// Closes the dialog held in _dialog once an account has been applied.
				Dismiss();
			}
		}

		public void Dismiss()
		{
			_dialog.Dismiss();
		}

		/// <summary>
		/// When a PIN is enabled and set, the approval goes through the PIN dialog; otherwise the
		/// request is sent at once.
		/// </summary>
		private void BtnApprove_Click(object sender, EventArgs e)
		{
			//check if pin login is enabled.
			if (SharedPrefs.IsPinEnabled && SharedPrefs.AppPin != "")
			{
				// A new layout is inflated on each tap, but it is attached only when pindialog is
				// built fresh.
				View view = LayoutInflater.From(this).Inflate(Resource.Layout.dialogLayout, null);
				Android.Widget.EditText edpin = view.FindViewById<Android.Widget.EditText>(Resource.Id.edpin);
				edpin.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberVariationPassword;
				if (pindialog == null)
				{					
					// The buttons get null listeners here; the real handlers are attached after
					// Show, through GetButton.
					pindialog = new AlertDialog.Builder(this)                   
									  .SetPositiveButton("Ok", (EventHandler<DialogClickEventArgs>)null)
									  .SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null)
									  .Create();
					pindialog.SetView(view);
					pindialog.SetMessage("Please Enter Pin");
					pindialog.SetCancelable(false);                  
					
				}

				if (!pindialog.IsShowing)
				{
					pindialog.Show();
					// GetButton returns the buttons only after Show, so Show must come first.
					// Click handlers attached this way replace the default handling, so the dialog
					// stays open on a wrong or empty PIN.
					Android.Widget.Button okButton = pindialog.GetButton((int)DialogButtonType.Positive);
					Android.Widget.Button cancelButton = pindialog.GetButton((int)DialogButtonType.Negative);
					okButton.Click += (dsender, args) =>
					{
						// Spaces around the entry are trimmed, so input made only of spaces counts
						// as empty.
						string pin = edpin.Text.Trim();
						if (pin != "")
						{
							ApproveVerifyPin(pin);
						}
						else
						{
							Toast.MakeText(this, "Please Enter Pin", ToastLength.Short).Show();
						}
					};
					cancelButton.Click += (dsender, args) =>
					{
						// Cancelling closes and discards the PIN dialog, then returns to the
						// scanner without sending anything.
						pindialog.Dismiss();
						pindialog = null;
						Finish();
						StartActivity(typeof(ScanActivity));
					};
				}
			}
			else
			{
				AcceptCode();
			}

			

			
		}

		/// <summary>
		/// The entry must equal the stored PIN exactly. A mismatch keeps the dialog open for
		/// another try, and this method sets no limit on attempts.
		/// </summary>
		private void ApproveVerifyPin(string pin)
		{
			
			if (pin != SharedPrefs.AppPin)
			{
				Toast.MakeText(this, "Invalid PIN !!", ToastLength.Short).Show();
			}
			else
			{
				pindialog.Dismiss();
				pindialog = null;
				AcceptCode();
			}

		}

		/// <summary>
		/// Builds the request from the scanned data, the device and location values and the chosen
		/// account, then sends the approval. The result arrives in
		/// ServiceAccess_ApproveSolleTecComplete.
		/// </summary>
		private void AcceptCode()
		{
			Console.WriteLine("QRData:" + Util.ScannedQrData);
			// ScannedQrData must be valid base64; Convert.FromBase64String throws FormatException
			// otherwise.
			byte[] qrData = Convert.FromBase64String(Util.ScannedQrData);
			qrRequestArgs = new ConfirmationRequest();
			qrRequestArgs.DeviceId = SharedPrefs.DeviceID;
			qrRequestArgs.QrData = qrData;
			qrRequestArgs.AccountName = accountName;
			qrRequestArgs.IpAddress = Util.IpAddress;
			qrRequestArgs.Latitude = Util.Latitude;
			qrRequestArgs.Longitude = Util.Longitude;

			if (Util.IsNetworkAvailable)
			{
				AndroidHUD.AndHUD.Shared.Show(this, "Please Wait...Sending Status", maskType: AndroidHUD.MaskType.Clear);
				if (qrType == QRTypes.Transaction)
				{
					// The handler is subscribed before the call so that the completion cannot be
					// missed; it unsubscribes itself when it runs.
					App.Resolve<ISolleTecRestService>().ApproveSolleTecCodeComplete += ServiceAccess_ApproveSolleTecComplete;
					App.Resolve<ISolleTecRestService>().ApproveSolleTecCode(qrRequestArgs);
				}
				else
				{
					App.Resolve<ISolleTecRestService>().ApproveSolleTecCodeComplete += ServiceAccess_ApproveSolleTecComplete;
					App.Resolve<ISolleTecRestService>().ApproveSolleTecCode(qrRequestArgs);
				}
			}
			else
			{
				// With no network, nothing is sent and the user goes back to the scanner.
				Toast.MakeText(this, "Please check your network connection and try again!!", ToastLength.Short).Show();
				StartActivity(typeof(ScanActivity));
				Finish();
			}
		}

		/// <summary>
		/// sender carries the service's boolean result. Unsubscribing first keeps a later request
		/// from calling this handler twice. Any status that no case below matches only hides the
		/// progress overlay and leaves this screen open.
		/// </summary>
		void ServiceAccess_ApproveSolleTecComplete(object sender, ServiceResponseEventArgs e)
		{
			App.Resolve<ISolleTecRestService>().ApproveSolleTecCodeComplete -= ServiceAccess_ApproveSolleTecComplete;
			AndroidHUD.AndHUD.Shared.Dismiss(this);
			switch (e.StatusCode)
			{
				// 0 is not an HTTP status; it stands for no response, so it is reported as a
				// timeout.
				case 0:
					alertDialogBuilder.SetMessage("Request Timedout!!Error:Unable to connect to server,Please try again");
					alertDialogBuilder.SetPositiveButton("Ok", (s, ev) => 
					{
						StartActivity(typeof(ScanActivity));
						Finish();
					});
					// Wrapped in RunOnUiThread because the completion event may be raised off the
					// UI thread.
					RunOnUiThread(() => {
						alertDialogBuilder.Show();
					});
					break;
				case HttpStatusCode.InternalServerError:
					RunOnUiThread(() => {
						Toast.MakeText(this, "Internal Server Error", ToastLength.Short).Show();
						StartActivity(typeof(ScanActivity));
						Finish();
					});
					break;
				case HttpStatusCode.NotFound:
					RunOnUiThread(() => {
						Toast.MakeText(this, "Invalid Code", ToastLength.Short).Show();
						StartActivity(typeof(ScanActivity));
						Finish();
					});
					break;
				case HttpStatusCode.Unauthorized:
					RunOnUiThread(() => {
						Toast.MakeText(this, "UnAuthorized User", ToastLength.Short).Show();
						StartActivity(typeof(ScanActivity));
						Finish();
					});
					break;
				case HttpStatusCode.Conflict:
					RunOnUiThread(() => {
						Toast.MakeText(this, "The device is already linked to the account", ToastLength.Short).Show();
						StartActivity(typeof(ScanActivity));
						Finish();
					});
					break;
				case HttpStatusCode.OK:
					// An OK status still needs sender to be true; a null or false result is shown
					// as a connection failure.
					if (sender == null || !(bool)sender)
					{
						RunOnUiThread(() => {
							Toast.MakeText(this, "Unable to connect to server,Please try again!!", ToastLength.Short).Show();
							StartActivity(typeof(ScanActivity));
							Finish();
						});
						return;
					}
					// Inside this lambda the code is already on the UI thread, so each nested
					// RunOnUiThread runs at once and statusmessage is set before the intent below
					// reads it.
					RunOnUiThread(() => {
						bool response = (bool)sender;
						actionstatus = "Approve";
						switch (qrType)
						{
							case QRTypes.Activation:
								if (response)
								{
									// async so that the account is saved to local storage before
									// the device info is sent.
									RunOnUiThread(async () => {
										statusmessage = "Your account has been linked successfully";

										// Add the Application Account to the device.
										await App.Resolve<DataLayer>().AddApplnAccount(applnaccount);
										
										if (Util.IsNetworkAvailable)
										{
											// Device details for the push registration; the reply
											// goes to Handle_SendDeviceInfoComplete.
											APNSDetails deviceInfo = new APNSDetails();
											deviceInfo.DeviceId = SharedPrefs.DeviceID;
											deviceInfo.DeviceToken = SharedPrefs.GCMRegisterationId;
											deviceInfo.appname = "3did";
											PackageInfo info = this.PackageManager.GetPackageInfo(this.PackageName, 0);
											string _version = info.VersionName;
											deviceInfo.appversion = _version;
											deviceInfo.Username = tvusername.Text;                                  
											deviceInfo.Platform = "Android";
											deviceInfo.MobileVersion = Android.OS.Build.Brand;
											deviceInfo.isproduction = true;
											AndroidHUD.AndHUD.Shared.Show(this, "Please Wait... Sending DeviceInfo", maskType: AndroidHUD.MaskType.Clear);
											App.Resolve<ISolleTecRestService>().SendDeviceInfoComplete += Handle_SendDeviceInfoComplete;
											App.Resolve<ISolleTecRestService>().SendDeviceInfoDetails(deviceInfo);
										}
										else
										{
											Toast.MakeText(this, "Please check your Network Connection and try again", ToastLength.Short).Show();
											Finish();
										}



									});
								}
								break;
							case QRTypes.Login:
								if (response)
								{
									RunOnUiThread(() => {
										statusmessage = "You are logged in successfully";
									});
								}
								break;
							   
							case QRTypes.Transaction:
								if (response)
								{
									RunOnUiThread(() => {
										statusmessage = "Action Approved successfully";
										Toast.MakeText(this, "Action Approved", ToastLength.Short).Show();
									});
								}
								break;
							case QRTypes.Payment:
								if (response)
								{
									RunOnUiThread(() => {
										statusmessage = "Action Approved successfully";
										Toast.MakeText(this, "Action Approved", ToastLength.Short).Show();
									});
									// For Payment, the approved result carries the transaction id
									// parsed in OnCreate.
									transactiondetails.TransactionMessage = "Transaction Successful\nTransaction Id: " + transactionId;                            

								}
								break;
							case QRTypes.AccountReset:
								break;
						}
						// Activation is skipped here because Handle_SendDeviceInfoComplete opens
						// the status screen after the device info succeeds.
						if (qrType != QRTypes.Activation)
						{
							transactiondetails.TransactionDate = DateTime.Now;
							transactiondetails.IpAddress = Util.IpAddress;
							transactiondetails.Lattitude = Util.Latitude;
							transactiondetails.Longitude = Util.Longitude;
							Intent intent = new Intent(this, typeof(ConfirmationStatusActivity));
							if (qrType == QRTypes.Payment)
							{
								// A Payment result clears the task so that the status screen
								// becomes its only activity.
								intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
							}

							intent.PutExtra("actionstatus", actionstatus);
							intent.PutExtra("statusMessage", statusmessage);
							intent.PutExtra("qrType", qrType.ToString());
							// The status screen receives the record as JSON, because an intent
							// extra cannot carry the object itself.
							intent.PutExtra("transactiondetails", Newtonsoft.Json.JsonConvert.SerializeObject(transactiondetails));
							StartActivity(intent);
							Finish();
						}
					});
					break;
			}
		}

		/// <summary>
		/// Opens the status screen only on OK with a true result. Other statuses show a message and
		/// leave this screen open. A false result triggers one resend, with count going from 0 to
		/// 1.
		/// </summary>
		void Handle_SendDeviceInfoComplete(object sender, ServiceResponseEventArgs e)
		{
			App.Resolve<ISolleTecRestService>().SendDeviceInfoComplete -= Handle_SendDeviceInfoComplete;
			AndroidHUD.AndHUD.Shared.Dismiss(this);
			switch (e.StatusCode)
			{
				case 0:
					alertDialogBuilder.SetMessage("Request Timedout!!Error:Unable to connect to server,Please try again");
					alertDialogBuilder.SetPositiveButton("Ok", (s, ev) => 
					{
					});
					RunOnUiThread(() => {
						alertDialogBuilder.Show();
					});
					break;
				case HttpStatusCode.InternalServerError:
					RunOnUiThread(() => {
						Toast.MakeText(this, "Internal Server Error", ToastLength.Short).Show();
					});
					break;
				case HttpStatusCode.NotFound:
					RunOnUiThread(() => {
						Toast.MakeText(this, "New Users can not be assigned to this server", ToastLength.Short).Show();
					});
					break;
				case HttpStatusCode.OK:
					// Only a null result is rejected here; a false result is handled below by the
					// resend.
					if (sender == null)
					{
						RunOnUiThread(() => {
							Toast.MakeText(this, "Unable to connect to server,Please try again!!", ToastLength.Short).Show();
						});
						return;
					}
					RunOnUiThread(() => {
						bool response = (bool)sender;
						System.Console.WriteLine("DeviceInfo Response:" + response.ToString());
						if (response)
						{
							transactiondetails.TransactionDate = DateTime.Now;
							transactiondetails.IpAddress = Util.IpAddress;
							transactiondetails.Lattitude = Util.Latitude;
							transactiondetails.Longitude = Util.Longitude;
							Intent intent = new Intent(this, typeof(ConfirmationStatusActivity));
							intent.PutExtra("actionstatus", actionstatus);
							intent.PutExtra("statusMessage", statusmessage);
							intent.PutExtra("qrType", qrType.ToString());
							intent.PutExtra("transactiondetails", Newtonsoft.Json.JsonConvert.SerializeObject(transactiondetails));
							StartActivity(intent);
							Finish();
						}
						else
						{
							// count is 0 only before the first resend, so a second false result
							// does nothing more.
							if(count==0)
							{								
							if (Util.IsNetworkAvailable)
							{
								APNSDetails deviceInfo = new APNSDetails();
								deviceInfo.DeviceId = SharedPrefs.DeviceID;
								deviceInfo.DeviceToken = SharedPrefs.GCMRegisterationId;
								deviceInfo.appname = "3did";
								PackageInfo info = this.PackageManager.GetPackageInfo(this.PackageName, 0);
								string _version = info.VersionName;
								deviceInfo.appversion = _version;
								deviceInfo.Username = tvusername.Text;                                  
								deviceInfo.Platform = "Android";
								deviceInfo.MobileVersion = Android.OS.Build.Brand;
								deviceInfo.isproduction = true;
								count++;
								AndroidHUD.AndHUD.Shared.Show(this, "Please Wait... Sending DeviceInfo", maskType: AndroidHUD.MaskType.Clear);
								App.Resolve<ISolleTecRestService>().SendDeviceInfoComplete += Handle_SendDeviceInfoComplete;
								App.Resolve<ISolleTecRestService>().SendDeviceInfoDetails(deviceInfo);
							}
							else
							{
								RunOnUiThread(() => {
									Toast.MakeText(this, "Please check your Network Connection and try again", ToastLength.Short).Show();
								});
								// Without a network the resend cannot go out, so the activity
								// closes.
								Finish();
							}
							}
						}
					});
					break;
			}
		}

		/// <summary>
		/// Follows the same PIN flow as approval but ends in DenyCode. It shares pindialog, so only
		/// one PIN dialog exists at a time.
		/// </summary>
		private void BtnDeny_Click(object sender, EventArgs e)
		{
			//check if pin login is enabled.
			if (SharedPrefs.IsPinEnabled && SharedPrefs.AppPin != "")
			{
				View view = LayoutInflater.From(this).Inflate(Resource.Layout.dialogLayout, null);
				Android.Widget.EditText edpin = view.FindViewById<Android.Widget.EditText>(Resource.Id.edpin);
				edpin.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberVariationPassword;
				if (pindialog == null)
				{
					pindialog = new AlertDialog.Builder(this)
									  .SetPositiveButton("Ok", (EventHandler<DialogClickEventArgs>)null)
									  .SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null)
									  .Create();
					pindialog.SetView(view);
					pindialog.SetMessage("Please Enter Pin");
					pindialog.SetCancelable(false);
				}

				if (!pindialog.IsShowing)
				{
					pindialog.Show();
					Android.Widget.Button okButton = pindialog.GetButton((int)DialogButtonType.Positive);
					Android.Widget.Button cancelButton = pindialog.GetButton((int)DialogButtonType.Negative);

					okButton.Click += (dsender, args) =>
					{
						string pin = edpin.Text.Trim();
						if (pin != "")
						{
							DenyVerifyPin(pin);
						}
						else
						{
							Toast.MakeText(this, "Please Enter Pin", ToastLength.Short).Show();
						}
					};
					cancelButton.Click += (dsender, args) =>
					{
						pindialog.Dismiss();
						pindialog = null;
						Finish();
						StartActivity(typeof(ScanActivity));
					};
				}
			}
			else
			{
				DenyCode(); 
			}

			
		}

		/// <summary>
		/// Same exact-match check as ApproveVerifyPin; a match closes the dialog and sends the
		/// denial.
		/// </summary>
		private void DenyVerifyPin(string pin)
		{
			
			if (pin != SharedPrefs.AppPin)
			{
				Toast.MakeText(this, "Invalid PIN !!", ToastLength.Short).Show();
			}
			else
			{
				pindialog.Dismiss();
				pindialog = null;
				DenyCode();
			}
		}

		/// <summary>
		/// Builds the same request as AcceptCode. Transaction denials never reach the service: the
		/// failure record is built here and the status screen opens at once.
		/// </summary>
		private void DenyCode()
		{
			byte[] qrData = Convert.FromBase64String(Util.ScannedQrData);
			qrRequestArgs = new ConfirmationRequest();
			qrRequestArgs.DeviceId = SharedPrefs.DeviceID;
			qrRequestArgs.QrData = qrData;
			qrRequestArgs.AccountName = accountName;
			qrRequestArgs.IpAddress = Util.IpAddress;
			qrRequestArgs.Latitude = Util.Latitude;
			qrRequestArgs.Longitude = Util.Longitude;

			if (Util.IsNetworkAvailable)
			{
				AndroidHUD.AndHUD.Shared.Show(this, "Please Wait...Sending Status", maskType: AndroidHUD.MaskType.Clear);
				if (qrType == QRTypes.Transaction)
				{
					actionstatus = "Deny";
					// DenyCode runs from a click on the UI thread, so this sets statusmessage at
					// once, before the intent extras are read.
					RunOnUiThread(() => {
						statusmessage = "Action Denied";
					});
					transactiondetails.TransactionDate = DateTime.Now;
					transactiondetails.IpAddress = Util.IpAddress;
					transactiondetails.Lattitude = Util.Latitude;
					transactiondetails.Longitude = Util.Longitude;
					// Depends on the "Transfer-Success" wording written in OnCreate's Transaction
					// branch to turn the message into a failure text.
					transactiondetails.TransactionMessage = transactiondetails.TransactionMessage.Replace("Transfer-Success", "Transfer-failed");
					AndroidHUD.AndHUD.Shared.Dismiss(this);
					Intent intent = new Intent(this, typeof(ConfirmationStatusActivity));
					intent.PutExtra("actionstatus", actionstatus);
					intent.PutExtra("statusMessage", statusmessage);
					intent.PutExtra("qrType", qrType.ToString());
					intent.PutExtra("transactiondetails", Newtonsoft.Json.JsonConvert.SerializeObject(transactiondetails));
					StartActivity(intent);
					Finish();
				}
				else
				{
					// Other types ask the server to record the denial; the result arrives in
					// ServiceAccess_DenySolleTecComplete.
					App.Resolve<ISolleTecRestService>().DenySolleTecCodeComplete += ServiceAccess_DenySolleTecComplete;
					App.Resolve<ISolleTecRestService>().DenySolleTecCode(qrRequestArgs);
				}
				
			}
			else
			{
				Toast.MakeText(this, "Please check your network connection and try again!!", ToastLength.Short).Show();
				StartActivity(typeof(ScanActivity));
				Finish();
			}
		}

		/// <summary>
		/// Reads status codes the same way as the approve handler. On success every type,
		/// Activation included, opens the status screen with actionstatus "Deny".
		/// </summary>
		void ServiceAccess_DenySolleTecComplete(object sender, ServiceResponseEventArgs e)
		{
			App.Resolve<ISolleTecRestService>().DenySolleTecCodeComplete -= ServiceAccess_DenySolleTecComplete;
			AndroidHUD.AndHUD.Shared.Dismiss(this);
			switch (e.StatusCode)
			{
				case 0:
					alertDialogBuilder.SetMessage("Request Timedout!!Error:Unable to connect to server,Please try again");
					alertDialogBuilder.SetPositiveButton("Ok", (s, ev) => 
					{
						StartActivity(typeof(ScanActivity));
						Finish();
					});
					RunOnUiThread(() => {
						alertDialogBuilder.Show();
					});
					break;
				case HttpStatusCode.InternalServerError:
					RunOnUiThread(() => {
						Toast.MakeText(this, "Internal Server Error", ToastLength.Short).Show();
						StartActivity(typeof(ScanActivity));
						Finish();
					});
					break;
				case HttpStatusCode.NotFound:
					RunOnUiThread(() => {
						Toast.MakeText(this, "Invalid Code", ToastLength.Short).Show();
						StartActivity(typeof(ScanActivity));
						Finish();
					});
					break;
				case HttpStatusCode.Unauthorized:
					RunOnUiThread(() => {
						Toast.MakeText(this, "UnAuthorized User", ToastLength.Short).Show();
						StartActivity(typeof(ScanActivity));
						Finish();
					});
					break;
				case HttpStatusCode.Conflict:
					RunOnUiThread(() => {
						Toast.MakeText(this, "The device is already linked to the account", ToastLength.Short).Show();
						StartActivity(typeof(ScanActivity));
						Finish();
					});
					break;
				case HttpStatusCode.OK:
					if (sender == null || !(bool)sender)
					{
						RunOnUiThread(() => {
							Toast.MakeText(this, "Unable to connect to server,Please try again!!", ToastLength.Short).Show();
							StartActivity(typeof(ScanActivity));
							Finish();
						});
						return;
					}
					RunOnUiThread(() => {
						bool response = (bool)sender;
						actionstatus = "Deny";
						switch (qrType)
						{
							case QRTypes.Activation:
								if (response)
								{
									RunOnUiThread(() => {
										statusmessage = "Activation Denied";
										// Replaces the Activation message written in OnCreate with
										// the denial text.
										transactiondetails.TransactionMessage = "You have Denied to link the account with the device";
									});
								}
								break;
							case QRTypes.Login:
								if (response)
								{
									RunOnUiThread(() => {
										statusmessage = "Login Denied";
										transactiondetails.TransactionMessage = "You have Denied to Login to your account";
									});
								}
								break;
							case QRTypes.Transaction:
								if (response)
								{
									RunOnUiThread(() => {
										statusmessage = "Action Denied";
									});
								}
								break;
							case QRTypes.Payment:
								if (response)
								{
									RunOnUiThread(() => {
										statusmessage = "Action Denied";
									});
								// The failure text reuses the transaction id parsed from the
								// Payment message in OnCreate.
								transactiondetails.TransactionMessage = "Unsucccessful transaction\nTransaction Id: " + transactionId;                              
							}
								break;
							case QRTypes.AccountReset:
								break;
						}

						// The time, address and location are set just before serializing, so they
						// record the moment the denial was confirmed.
						transactiondetails.TransactionDate = DateTime.Now;
						transactiondetails.IpAddress = Util.IpAddress;
						transactiondetails.Lattitude = Util.Latitude;
						transactiondetails.Longitude = Util.Longitude;
						Intent intent = new Intent(this, typeof(ConfirmationStatusActivity));
						if (qrType == QRTypes.Payment)
						{
							intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
						}
						intent.PutExtra("actionstatus", actionstatus);
						intent.PutExtra("statusMessage", statusmessage);
						intent.PutExtra("qrType", qrType.ToString());
						intent.PutExtra("transactiondetails", Newtonsoft.Json.JsonConvert.SerializeObject(transactiondetails));
						StartActivity(intent);
						Finish();
					});
					break;
			}
		}
	}
}
