/*
 * Handles an approve or deny tap from a notification by sending a confirmation request for a QR
 * code to the REST service and reporting failures as a notification. OnReceive stores the context,
 * the Base64 QR payload and the account name found for the intent's user name in fields, and the
 * request builders and completion handlers read them later. So OnReceive must run before any other
 * method. Each request subscribes its completion handler just before the call, and the handler
 * unsubscribes itself before it looks at the status. Error statuses, an unsuccessful OK result and
 * a missing network each lead to one error notification that opens ScanActivity.
 */
using System;
using System.Net;
using Android.App;
using Android.Graphics;
using Android.Content;
using Android.OS;
using Android.Widget;
using Java.Lang;
using Android.Support.V4.App;
using SolleTec.Droid;
using ZXing;
using SharedClient;
using Android.Locations;
using Android.Content.PM;
using Android.Provider;
using Java.Util;
using Android.Telephony;

namespace SolleTec.Droid
{
    [BroadcastReceiverAttribute]
    public class ApproveDenyReceiver : BroadcastReceiver
    {
        public const string NOTIFICATION_ID = "NOTIFICATION_ID";
        /// <summary>
        /// Rebuilt from scratch on every approve or deny call, so no value carries over from an
        /// earlier request.
        /// </summary>
        private ConfirmationRequest qrRequestArgs;
        private AlertDialog.Builder alertDialogBuilder;
        private Context _context;
        private string qrData;
        /// <summary>
        /// Stays empty when the intent has no user name or no account matches it, and the request
        /// then carries an empty account name.
        /// </summary>
        private string accountName = string.Empty;
        private string userName;

        public override void OnReceive(Context context, Intent intent)
        {
            // Kept because the completion handlers and ShowErrorNotification run later and need a
            // context to build and post notifications.
            _context = context;

            alertDialogBuilder = new AlertDialog.Builder(context);

            var ActionFrom = intent.GetStringExtra("ActionFrom");
            qrData = intent.GetStringExtra("QRData");

            // A missing extra becomes an empty string, so the account lookup below is skipped
            // instead of being given null.
            userName = intent.GetStringExtra("UserName") ?? string.Empty;

            if (!string.IsNullOrEmpty(userName))
            {
                ApplicationAccounts appAccount = App.Resolve<DataLayer>().GetApplicationAccountDetails(userName);
                if (appAccount != null)
                {
                    accountName = appAccount.AccountName;
                }
            }

            // Existing notifications are cleared only when the network is up. When offline they
            // stay, and the request path posts a network error instead.
            if (Util.IsNetworkAvailable)
                Util.notificationManager.CancelAll();

            // Only the exact, case-sensitive value "Approve" approves. Any other value takes the
            // deny path.
            if (ActionFrom.Equals("Approve"))
            {
                CallApproveService();
            }
            else
            {
                CallDenyService();
            }
        }
		/// <summary>
		/// Sends the device id and decoded QR bytes for validation, and approval follows only on an
		/// OK response with a non-null sender.
		/// </summary>
		private void CallValidateService()
		{
			ProcessQrRequest validateSolleTecModel = new ProcessQrRequest();
			validateSolleTecModel.DeviceId = SharedPrefs.DeviceID;

			// qrData must be valid Base64, or Convert.FromBase64String throws before any request
			// is sent.
			validateSolleTecModel.QrData = Convert.FromBase64String(qrData);
            if(Util.IsNetworkAvailable){
                // The handler is attached before the call so the completion is not missed, and it
                // detaches itself when it runs.
                App.Resolve<ISolleTecRestService>().ValidateSolleTecComplete += ServiceAccess_ValidateSolleTecComplete;
                App.Resolve<ISolleTecRestService>().ValidateSolleTec(validateSolleTecModel);
            }
		}

		private void ServiceAccess_ValidateSolleTecComplete(object sender, ServiceResponseEventArgs e)
		{
            App.Resolve<ISolleTecRestService>().ValidateSolleTecComplete -= ServiceAccess_ValidateSolleTecComplete;
			var statusCode = e.StatusCode;
			switch (statusCode)
			{
				// Forbidden and every status not listed end here without any notification.
				case HttpStatusCode.Forbidden:
					break;
                case HttpStatusCode.OK:
                    if (sender != null)
                    {
                        CallApproveService();
                    }
                    break;
			}
		}

        private void CallDenyService()
        {
            // Builds the same request as CallApproveService and differs only in the service method
            // and completion event used.
            var QRDataByte = Convert.FromBase64String(qrData);

            qrRequestArgs = new ConfirmationRequest();
            qrRequestArgs.DeviceId = SharedPrefs.DeviceID;
            qrRequestArgs.QrData = QRDataByte;
            qrRequestArgs.AccountName = accountName;
            // IP address and coordinates are read from Util when the request is built, not when
            // the receiver was created.
            qrRequestArgs.IpAddress = Util.IpAddress;
            qrRequestArgs.Latitude = Util.Latitude;
            qrRequestArgs.Longitude = Util.Longitude;
            if (Util.IsNetworkAvailable)
            {
                App.Resolve<ISolleTecRestService>().DenySolleTecCodeComplete += ServiceAccess_DenySolleTecComplete;
                App.Resolve<ISolleTecRestService>().DenySolleTecCode(qrRequestArgs);
            }
            else
            {
                ShowErrorNotification("Please check your network connection and try again!!");
            }
        }

        private void CallApproveService()
        {
            var QRDataByte = Convert.FromBase64String(qrData);

            qrRequestArgs = new ConfirmationRequest();
            qrRequestArgs.DeviceId = SharedPrefs.DeviceID;
            qrRequestArgs.QrData = QRDataByte;
            qrRequestArgs.AccountName = accountName;
            qrRequestArgs.IpAddress = Util.IpAddress;
            qrRequestArgs.Latitude = Util.Latitude;
            qrRequestArgs.Longitude = Util.Longitude;
            if (Util.IsNetworkAvailable)
            {
                App.Resolve<ISolleTecRestService>().ApproveSolleTecCodeComplete += ServiceAccess_ApproveSolleTecComplete;
                App.Resolve<ISolleTecRestService>().ApproveSolleTecCode(qrRequestArgs);
            }
            else
            {
                ShowErrorNotification("Please check your network connection and try again!!");
            }
        }

		private void ServiceAccess_ApproveSolleTecComplete(object sender, ServiceResponseEventArgs e)
        {
            // Detaching first means a later completion from the same service instance does not run
            // this handler again.
            App.Resolve<ISolleTecRestService>().ApproveSolleTecCodeComplete -= ServiceAccess_ApproveSolleTecComplete;
			var statusCode = e.StatusCode;
			switch (statusCode)
			{
				// A zero status is not an HTTP code and is reported as a timeout or connection
				// failure.
				case 0:
					ShowErrorNotification("Request Timedout!!Error:Unable to connect to server,Please try again");
					break;
				case HttpStatusCode.InternalServerError:
					ShowErrorNotification("Internal Server Error");
					break;
				case HttpStatusCode.NotFound:
					ShowErrorNotification("Invalid Code");
					break;
				case HttpStatusCode.Unauthorized:
					ShowErrorNotification("UnAuthorized User");
					break;
				case HttpStatusCode.Conflict:
					ShowErrorNotification("The device is already linked to the account");
					break;
				case HttpStatusCode.OK:
					// An OK status with a null or false boolean sender counts as failure. Only a
					// true sender ends quietly with no notification.
					if (sender == null || !(bool)sender)
					{
						ShowErrorNotification("Unable to connect to server,Please try again!!");
						return;
					}
					break;
			}
        }

		private void ServiceAccess_DenySolleTecComplete(object sender, ServiceResponseEventArgs e)
		{
            App.Resolve<ISolleTecRestService>().DenySolleTecCodeComplete -= ServiceAccess_DenySolleTecComplete;
			var statusCode = e.StatusCode;
			switch (statusCode)
			{
				case 0:
					ShowErrorNotification("Request Timedout!!Error:Unable to connect to server,Please try again");
					break;
				case HttpStatusCode.InternalServerError:
					ShowErrorNotification("Internal Server Error");
					break;
				case HttpStatusCode.NotFound:
					ShowErrorNotification("Invalid Code");
					break;
				case HttpStatusCode.Unauthorized:
					ShowErrorNotification("UnAuthorized User");
					break;
				case HttpStatusCode.Conflict:
					ShowErrorNotification("The device is already linked to the account");
					break;
				case HttpStatusCode.OK:
					// Same rule as the approve handler: OK alone is not success unless the sender
					// is true.
					if (sender == null || !(bool)sender)
					{
						ShowErrorNotification("Unable to connect to server,Please try again!!");
						return;
					}
					break;
			}
		}

        void ShowErrorNotification(string errormessage)
        {
            // NewTask lets the activity start from this receiver's non-activity context, and
            // ClearTop clears any activities above an existing ScanActivity.
            Intent resultIntent = new Intent(_context, typeof(ScanActivity));
            resultIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            // A fixed request code of 2 with UpdateCurrent makes repeated errors reuse one
            // PendingIntent and update its contents.
            PendingIntent resultPendingIntent =
                PendingIntent.GetActivity(_context, 2, resultIntent, PendingIntentFlags.UpdateCurrent);

            Bitmap errorBmp = BitmapFactory.DecodeResource(_context.Resources, Resource.Drawable.icondefault);

            NotificationCompat.Builder errorBuilder = new NotificationCompat.Builder(_context)
                    .SetContentTitle("Confirmation Error")
                    .SetContentText(errormessage)
                    .SetSmallIcon(Resource.Drawable.icondefault)
                    .SetPriority((int)NotificationPriority.Max)
                    .SetAutoCancel(true)
                    .SetContentIntent(resultPendingIntent)
                    .SetLargeIcon(Bitmap.CreateScaledBitmap(errorBmp, 70, 70, false));
            errorBuilder.SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate | NotificationDefaults.Lights));
            mErrorNotif = errorBuilder.Build();

            // Every error uses the NotifyId.Error id, so a new error replaces the one shown
            // before.
            if (mErrorNotif != null)
                NotifyWrapper((int)NotifyId.Error, mErrorNotif);
        }

        void NotifyWrapper(int id, Notification notification)
        {
            if (notification != null)
            {
                mnotificationManager = (NotificationManager)_context.GetSystemService(Context.NotificationService);
                // Cancelling and then notifying with the same id leaves at most one notification
                // with this id on screen.
                mnotificationManager.Cancel(id);
                mnotificationManager.Notify(id, notification);
            }
            else
            {
                // A null notification is logged and dropped, and nothing is posted.
                Android.Util.Log.Info("Service", "Service not ready, discarding notification");
            }
        }

        private Notification mErrorNotif;
        public NotificationManager mnotificationManager;
    }
}
