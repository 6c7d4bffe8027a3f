/*
 * Receives GCM push messages and turns them into approval notifications. The receiver filters
 * message, registration-callback and retry intents and hands them to PushHandlerService. On
 * registration the service stores a changed registration id and, when a device id exists and the
 * network is up, sends device details to the server. Each message carries a base64 UTF-8 JSON
 * payload that is parsed according to its "type" extra, acknowledged to the server and shown as a
 * high-priority notification. The notification has Approve and Deny actions that broadcast to
 * ApproveDenyReceiver, and tapping it opens ValidateQRActivity with the QR data. NotifyWrapper
 * posts every notification and creates the channel on API 26 and later.
 */
using System;
using Android.Runtime;
using Android.Content;
using Gcm.Client;
using Android.App;
using Android.Support.V4.App;
using Android.Graphics;
using SharedClient;
using Newtonsoft.Json;
using Android.Util;
using Android.OS;

namespace SolleTec.Droid
{
	[BroadcastReceiver(Permission=Gcm.Client.Constants.PERMISSION_GCM_INTENTS)]
	[IntentFilter(new string[]{Gcm.Client.Constants.INTENT_FROM_GCM_MESSAGE}, Categories=new string[]{"@PACKAGE_NAME@"})]
	[IntentFilter(new string[]{Gcm.Client.Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK}, Categories=new string[]{"@PACKAGE_NAME@"})]
	[IntentFilter(new string[]{Gcm.Client.Constants.INTENT_FROM_GCM_LIBRARY_RETRY}, Categories=new string[]{"@PACKAGE_NAME@"})]
	public class GCMBroadcastReceiver : GcmBroadcastReceiverBase<PushHandlerService>
	{
		// The same sender id literal is repeated in the PushHandlerService constructor and in
		// Register; all three must stay equal.
		public static string[] SENDER_IDS = new string[]{ "YOUR_GCM_SENDER_ID" };

		public const string TAG = "MyBroadcastReceiver-GCM";
	}

	[Service] //Must use the service tag
	public class PushHandlerService : GcmServiceBase
	{
		NotificationChannel mChannel;
		/// <summary>
		/// This id names both the channel created in NotifyWrapper and the channel passed to the
		/// builders on API 26+. The two must match for notifications to appear there.
		/// </summary>
		private string CHANNEL_ID = "Push Notifications";
		/// <summary>
		/// Holds the most recently built notification and is overwritten by each message.
		/// </summary>
		Notification mNotif;

		public PushHandlerService() : base(new string[]{ "YOUR_GCM_SENDER_ID" })
		{
		}

		/// <summary>
		/// The registration result arrives asynchronously through OnRegistered.
		/// </summary>
		public static void Register(Context context)
		{
			GcmClient.Register(context, new string[]{ "YOUR_GCM_SENDER_ID" });
		}

		protected override void OnMessage(Context context, Intent intent)
		{
			Log.Info(GCMBroadcastReceiver.TAG, "GCM Message Received!");
			// A message without extras is only logged; otherwise each extra key is written to the
			// console before the notification is built.
			if (intent != null && intent.Extras != null)
			{
				var extras = intent.Extras.KeySet();
				foreach (string key in extras)
				{
					Console.WriteLine("Key: {0}", key);
				}

				ShowNotification(intent);
			}
		}

		protected override void OnRegistered(Context context, string registrationId)
		{
			Log.Verbose(GCMBroadcastReceiver.TAG, "GCM Registered: " + registrationId);
			// Only a changed id is saved and uploaded. The new id is stored even when no device id
			// or network is available, and it is not sent again until it changes.
			if (!registrationId.Equals(SharedPrefs.GCMRegisterationId))
			{
				SharedPrefs.GCMRegisterationId = registrationId;
				if (!String.IsNullOrEmpty(SharedPrefs.DeviceID) && Util.IsNetworkAvailable)
				{
					//Send Push Device Info to the Server
					var devicedata = new APNSDetails();
					devicedata.DeviceId = SharedPrefs.DeviceID;
					devicedata.DeviceToken = SharedPrefs.GCMRegisterationId;
					devicedata.appname = "bradarex";
					// The app version comes from the package's version name; the app name,
					// platform and production flag are fixed values.
					var pInfo = PackageManager.GetPackageInfo(PackageName, 0);
					String Version = pInfo.VersionName;
					devicedata.appversion = Version;
					devicedata.Platform = "Android";
					devicedata.MobileVersion = Build.VERSION.Release;

					devicedata.isproduction =  true;

					var service = App.Resolve<ISolleTecRestService>();
					service.SendDeviceInfoComplete += Handle_SendDeviceInfoComplete;
					service.SendDeviceInfoDetails(devicedata);

				}
			}
		}

		void Handle_SendDeviceInfoComplete(object sender, ServiceResponseEventArgs e)
		{

		}

		protected override void OnUnRegistered(Context context, string registrationId)
		{

		}

		private void ShowNotification(Intent intent)
		{
			// "type" falls back to an empty string so the Equals checks below never see null. The
			// match is case-sensitive, so "bankingpayment" would go to the final branch and be
			// parsed as PushNotificationInfo.
			var data = intent.Extras.GetString("payload");
			var notificationTyp = intent.Extras.GetString("type") ?? string.Empty;
			var base64EncodedBytes = System.Convert.FromBase64String(data);
			var decodedString = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
			if (!String.IsNullOrEmpty(decodedString))
            {
                if(notificationTyp.Equals("cartpayment"))
				{
					var pushresponse = JsonConvert.DeserializeObject<SecurecartPush>(decodedString);
					if (pushresponse != null)
					{
						SendNotificationAck(pushresponse);//Send Notification Ack about received Push to the Server
						ShowCartConfirmationNotification(pushresponse, notificationTyp);
					}
				}else if(notificationTyp.Equals("BankingPayment"))
				{
					var pushresponse = JsonConvert.DeserializeObject<SecurecartPush>(decodedString);
					if(pushresponse != null)
					{
						SendNotificationAck(pushresponse);//Send Notification Ack about received Push to the Server
						ShowCartConfirmationNotification(pushresponse, notificationTyp);
					}
				}
				else
				{
					// Any type other than the two cart types is a login approval. Its
					// NotificationId is wrapped in a SecurecartPush as TransactionId so
					// SendNotificationAck serves both shapes.
					var pushresponse = JsonConvert.DeserializeObject<PushNotificationInfo>(decodedString);//convert json string to objecs

					if (pushresponse != null)
					{

						var notification_Ack = new SecurecartPush();
						notification_Ack.TransactionId = pushresponse.NotificationId;
						SendNotificationAck(notification_Ack);//Send Notification Ack about received Push to the Server
						ShowConfirmationNotification(pushresponse);
					}
				}
			}
		}

		#region multibank confirmation

		/// <summary>
		/// QrData bytes are re-encoded as base64 for intent extras. The tap uses request code 2,
		/// and Approve and Deny use 2 and 3 as broadcasts. These codes keep their extras from
		/// overwriting the login notification's pending intents, which use 0, 0 and 1, since
		/// UpdateCurrent replaces extras on matching intents.
		/// </summary>
		private void ShowCartConfirmationNotification(SecurecartPush responsedata, string notificationType)
		{
			//use it to call different activity 
			var strQRInfo = Convert.ToBase64String(responsedata.QrData);

			var resultIntent = new Intent(this, typeof(ValidateQRActivity));
			resultIntent.PutExtra("QRData", strQRInfo);
			resultIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);

			PendingIntent resultPendingIntent = PendingIntent.GetActivity(this, 2, resultIntent, PendingIntentFlags.UpdateCurrent);

			var icLargeImg = 0;
			Bitmap largeicon;


			// SelectedBank 0 uses the app icon and 1–12 use bank drawables; any other value leaves
			// icLargeImg at 0. The same id serves as both small and large icon.
			switch (SharedPrefs.SelectedBank)
			{
				case 0:
					icLargeImg = Resource.Mipmap.Icon;
					break;
				case 1:
					icLargeImg = Resource.Drawable.ic_mastercard_icon;
					break;
				case 2:
					icLargeImg = Resource.Drawable.ic_bank2_icon;
					break;
				case 3:
					icLargeImg = Resource.Drawable.ic_bank3_icon;
					break;
				case 4:
					icLargeImg = Resource.Drawable.ic_bank4_icon;
					break;
				case 5:
					icLargeImg = Resource.Drawable.ic_bank5_icon;
					break;
				case 6:
					icLargeImg = Resource.Drawable.ic_bank6_icon;
					break;
				case 7:
					icLargeImg = Resource.Drawable.ic_bank7_icon;
					break;
				case 8:
					icLargeImg = Resource.Drawable.ic_bank8_icon;
					break;
				case 9:
					icLargeImg = Resource.Drawable.ic_bank9_icon;
					break;
				case 10:
					icLargeImg = Resource.Drawable.ic_bank10_icon;
					break;
				case 11:
					icLargeImg = Resource.Drawable.ic_bank11_icon;
					break;
				case 12:
					icLargeImg = Resource.Drawable.ic_bank12_icon;
					break;
			}

			largeicon = BitmapFactory.DecodeResource(this.Resources, icLargeImg);
			NotificationCompat.Builder builder;

			Intent resultIntentAccept = new Intent(this, typeof(ApproveDenyReceiver));
			resultIntentAccept.PutExtra("ActionFrom", "Approve");
			resultIntentAccept.PutExtra("QRData", strQRInfo);
			resultIntentAccept.PutExtra("UserName", responsedata.Username);
			PendingIntent resultPendingIntentAccept = PendingIntent.GetBroadcast(this, 2, resultIntentAccept, PendingIntentFlags.UpdateCurrent);

			// Decline button intent
			Intent resultIntentDeny = new Intent(this, typeof(ApproveDenyReceiver));
			resultIntentDeny.PutExtra("ActionFrom", "Deny");
			resultIntentDeny.PutExtra("QRData", strQRInfo);
			resultIntentDeny.PutExtra("UserName", responsedata.Username);
			PendingIntent resultPendingIntentDeny = PendingIntent.GetBroadcast(this, 3, resultIntentDeny, PendingIntentFlags.UpdateCurrent);

			// The two branches differ only in title and text.
			if (notificationType.Equals("BankingPayment"))
			{
				// API 26 and later need the channel-aware constructor; older versions use the
				// plain compat constructor.
				if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
				{
					// generate builder with new constructor that accepts a channelId string
					builder = new NotificationCompat.Builder(this, CHANNEL_ID);
				}
				else {
					// call regular compat constructor
					builder = new NotificationCompat.Builder(this);
				}
				builder.SetContentTitle("MoneyTransfer Confirmation")
					   .SetContentText("Approval for Transaction")
					   .AddAction(Resource.Drawable.checkmark, "Approve", resultPendingIntentAccept)
					   .AddAction(Resource.Drawable.xmark, "Deny", resultPendingIntentDeny)
					   .SetSmallIcon(icLargeImg)
					   .SetPriority((int)NotificationPriority.Max)
					   .SetAutoCancel(true)
					   .SetContentIntent(resultPendingIntent)
					   .SetLargeIcon(Bitmap.CreateScaledBitmap(largeicon, 70, 70, false));

				builder.SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate | NotificationDefaults.Lights));
				mNotif = builder.Build();
			}
			else 
			{
				if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
				{
					// generate builder with new constructor that accepts a channelId string
					builder = new NotificationCompat.Builder(this, CHANNEL_ID);
				}
				else {
					// call regular compat constructor
					builder = new NotificationCompat.Builder(this);
				}
				builder.SetContentTitle("Payment Confirmation")
					   .SetContentText("Approval for Payment")
					   .AddAction(Resource.Drawable.checkmark, "Approve", resultPendingIntentAccept)
					   .AddAction(Resource.Drawable.xmark, "Deny", resultPendingIntentDeny)
					   .SetSmallIcon(icLargeImg)
					   .SetPriority((int)NotificationPriority.Max)
					   .SetAutoCancel(true)
					   .SetContentIntent(resultPendingIntent)
					   .SetLargeIcon(Bitmap.CreateScaledBitmap(largeicon, 70, 70, false));

				builder.SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate | NotificationDefaults.Lights));
				mNotif = builder.Build();
			}


			if (mNotif != null)
			{
				// All cart notifications share the CartPayment id, so a newer one replaces an
				// earlier one still showing.
				NotifyWrapper((int)NotifyId.CartPayment, mNotif);
			}
		}
		#endregion
		private void ShowConfirmationNotification(PushNotificationInfo response)
		{
			//use it to call different activity 
			var strQRInfo = Convert.ToBase64String(response.QrData);

			var resultIntent = new Intent(this, typeof(ValidateQRActivity));
			resultIntent.PutExtra("QRData", strQRInfo);
			resultIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);

			PendingIntent resultPendingIntent = PendingIntent.GetActivity(this, 0, resultIntent, PendingIntentFlags.UpdateCurrent);
			var largeIcon = BitmapFactory.DecodeResource(this.Resources, Resource.Mipmap.Icon);
			NotificationCompat.Builder builder;

			Intent resultIntentAccept = new Intent(this, typeof(ApproveDenyReceiver));
			resultIntentAccept.PutExtra("ActionFrom", "Approve");
			resultIntentAccept.PutExtra("QRData", strQRInfo);
			resultIntentAccept.PutExtra("UserName", response.UserName);
			PendingIntent resultPendingIntentAccept = PendingIntent.GetBroadcast(this, 0, resultIntentAccept, PendingIntentFlags.UpdateCurrent);

			// Decline button intent
			Intent resultIntentDeny = new Intent(this, typeof(ApproveDenyReceiver));
			resultIntentDeny.PutExtra("ActionFrom", "Deny");
			resultIntentDeny.PutExtra("QRData", strQRInfo);
			resultIntentDeny.PutExtra("UserName", response.UserName);
			PendingIntent resultPendingIntentDeny = PendingIntent.GetBroadcast(this, 1, resultIntentDeny, PendingIntentFlags.UpdateCurrent);
			if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
			{
				// generate builder with new constructor that accepts a channelId string
				builder = new NotificationCompat.Builder(this, CHANNEL_ID);
			}
			else {
				// call regular compat constructor
				builder = new NotificationCompat.Builder(this);
			}
			builder.SetContentTitle("Authentication Confirmation")
				   .SetContentText("Approval for login to the account")
				   .AddAction(Resource.Drawable.checkmark, "Approve", resultPendingIntentAccept)
				   .AddAction(Resource.Drawable.xmark, "Deny", resultPendingIntentDeny)
				   .SetSmallIcon(Resource.Mipmap.Icon)
				   .SetPriority((int)NotificationPriority.Max)
				   .SetAutoCancel(true)
				   .SetContentIntent(resultPendingIntent)
				   .SetLargeIcon(Bitmap.CreateScaledBitmap(largeIcon, 70, 70, false));

			builder.SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate | NotificationDefaults.Lights));
			mNotif = builder.Build();


			if (mNotif != null)
			{
				NotifyWrapper((int)NotifyId.Login, mNotif);
			}
		}

		/// <summary>
		/// Cancels any notification with the same id before posting, so at most one notification
		/// per id is shown. The manager is stored in the shared Util.notificationManager. On API 26
		/// and later the channel is created on every call, using the name from resources and high
		/// importance.
		/// </summary>
		private void NotifyWrapper(int id, Notification notification)
		{
			string channelname = GetString(Resource.String.channel_name);

			if (notification != null)
			{
				Util.notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
				Util.notificationManager.Cancel(id);
				if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
				{
					mChannel = new NotificationChannel(CHANNEL_ID, channelname, NotificationImportance.High);
					Util.notificationManager.CreateNotificationChannel(mChannel);
				}
				Util.notificationManager.Notify(id, notification);
			}
			else
			{
				Log.Info("Service", "Service not ready, discarding notification");
			}
		}

		/// <summary>
		/// The acknowledgment sends TransactionId as a string, and no completion handler is
		/// attached to it.
		/// </summary>
		private void SendNotificationAck(SecurecartPush response)
		{

			//Send to Server Notification Ack about Push Received
			var notificationStatus = new NotificationStatusInfo();
			notificationStatus.NotificationId = response.TransactionId.ToString();
			var service = App.Resolve<ISolleTecRestService>();
			service.SendPushNotificationAck(notificationStatus);
		}

		protected override bool OnRecoverableError(Context context, string errorId)
		{
			return true;	
		}

		protected override void OnError(Context context, string errorId)
		{
		}

	}
}
