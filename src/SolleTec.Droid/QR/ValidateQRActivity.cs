/*
 * Validates a scanned code with the server and sends the user on. OnCreate decodes the Base64
 * QRData extra into a ProcessQrRequest with the stored device id, shows a HUD, and sends the
 * request through ISolleTecRestService. The completion handler maps the HTTP status to a message
 * or dialog. On OK it passes the SolleTecInfo sender to a routing method that either asks for an
 * account name or opens ConfirmationActivity. The listed failure statuses close this screen and
 * reopen ScanActivity.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Newtonsoft.Json;
using SolleTec.Droid;
using SharedClient;
using Android.Content.PM;
using System.Net;
using Android.Widget;
using Android.Graphics;
using Java.Lang;
using Exception = System.Exception;
using Android.Text;
using Newtonsoft.Json.Bson;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Media;
using Android.Provider;
using Android.Util;
using Android.Hardware;
using AndroidHUD;
using Android.Graphics.Drawables;

namespace SolleTec.Droid
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ExcludeFromRecents = true)]
    public class ValidateQRActivity : Activity
    {
        string qrData;
        /// <summary>
        /// Account-name dialog for the activation flow, kept as a field so its button handlers can
        /// dismiss it.
        /// </summary>
        Android.App.AlertDialog dialog;
        Android.App.AlertDialog.Builder alertDialogBuilder;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The secure flag keeps this screen out of screenshots and screen recordings while
            // code data is shown.
            this.Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
            SetContentView(Resource.Layout.processqrlayout);
            qrData = Intent.GetStringExtra("QRData");
            // Util and SharedPrefs read device services and settings through this context, so it
            // is set before either is used below.
            Util.context = this;
            SharedPrefs.context = this;
            Util.ScannedQrData = qrData;
            alertDialogBuilder = new Android.App.AlertDialog.Builder(this);
            try
            {
                // An empty extra or no network ends with a toast and Finish, and no request is
                // sent.
                if (!string.IsNullOrEmpty(qrData))
                {
                    if (Util.IsNetworkAvailable)
                    {
                        var request = new ProcessQrRequest();
                        request.DeviceId = SharedPrefs.DeviceID;
                        // Convert.FromBase64String throws FormatException on text that is not
                        // Base64, and the catch below turns that into the "not a Valid Code"
                        // toast.
                        request.QrData = Convert.FromBase64String(qrData);
                        AndHUD.Shared.Show(this, "Please Wait...Validating 3did", -1, MaskType.Clear);
                        // The handler is attached before the call so that a completion raised
                        // during ValidateSolleTec is still received.
                        App.Resolve<ISolleTecRestService>().ValidateSolleTecComplete += ServiceAccess_ValidateSolleTecComplete;
                        App.Resolve<ISolleTecRestService>().ValidateSolleTec(request);
                    }
                    else
                    {
                        Toast.MakeText(this, "Please check your Network Connection and try again", ToastLength.Short).Show();
                        Finish();
                    }

                }
                else
                {
                    Toast.MakeText(this, "Some problem at retriving the data", ToastLength.Short).Show();
                    Finish();
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "This is not a Valid Code", ToastLength.Short).Show();
                Finish();
            }
        }

        private void ServiceAccess_ValidateSolleTecComplete(object sender, ServiceResponseEventArgs e)
        {
            // Detaching first stops the service from calling back into this activity after it has
            // finished.
            App.Resolve<ISolleTecRestService>().ValidateSolleTecComplete -= ServiceAccess_ValidateSolleTecComplete;
            AndHUD.Shared.Dismiss(this);
            switch (e.StatusCode)
            {
                // default(HttpStatusCode) is 0, which is not a real HTTP status, and marks a call
                // that got no response; the dialog's Ok button returns to the scanner.
                case default(HttpStatusCode):
                    alertDialogBuilder.SetMessage("Request Timedout!!Error:Unable to connect to server,Please try again");
                    alertDialogBuilder.SetPositiveButton("Ok", (s, ev) =>
                    {
                        Finish();
                        StartActivity(typeof(ScanActivity));
                    });
                    RunOnUiThread(() =>
                    {
                        alertDialogBuilder.Show();

                    });
                    break;
                // Server error, unknown code and wrong password each show a toast, then close this
                // screen and return to ScanActivity on the UI thread.
                case HttpStatusCode.InternalServerError:
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Internal Server Error", ToastLength.Short).Show();
                        Finish();
                        StartActivity(typeof(ScanActivity));

                    });
                    break;
                case HttpStatusCode.NotFound:
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Invalid Code", ToastLength.Short).Show();
                        Finish();
                        StartActivity(typeof(ScanActivity));
                    });
                    break;
                case HttpStatusCode.Unauthorized:
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Invalid Password", ToastLength.Short).Show();
                        Finish();
                        StartActivity(typeof(ScanActivity));
                    });
                    break;
                case HttpStatusCode.OK:
                    // OK with no sender means no decoded body came back, so it is handled like a
                    // connection failure.
                    if (sender == null)
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Unable to connect to server,Please try again!!", ToastLength.Short).Show();
                            Finish();
                            StartActivity(typeof(ScanActivity));
                        });
                    }
                    else
                    {
                        // The sender is the decoded SolleTecInfo; the next step builds dialogs and
                        // starts activities, so it runs on the UI thread.
                        RunOnUiThread(() =>
                        {
                            ValidateSolleTecComplete(sender as SolleTecInfo);
                        });
                    }
                    break;
                // Any other status only dismisses the HUD and leaves this screen open.
                default:
                    break;
            }
        }

        /// <summary>
        /// Routes by QrType. Activation first asks for a unique local account name. Login, Payment
        /// and Transaction go straight to ConfirmationActivity, using the server's user name as the
        /// account name. Other types do nothing.
        /// </summary>
        private async void ValidateSolleTecComplete(SolleTecInfo resp)
        {
            Console.WriteLine("QRType:" + resp.QrType);
            switch (resp.QrType)
            {
                case QRTypes.Activation:
                    var view = LayoutInflater.From(this).Inflate(Resource.Layout.alercusnameview, null);
                    var edacntName = view.FindViewById<EditText>(Resource.Id.edaccntname);
                    edacntName.InputType = Android.Text.InputTypes.TextFlagCapSentences;
                    // Both buttons are created with null handlers and wired after Show.
                    // AlertDialog buttons exist only once the dialog is shown, and a direct Click
                    // handler keeps the dialog open when input is rejected.
                    dialog = new Android.App.AlertDialog.Builder(this).
                                SetView(view).
                                SetMessage("Give a name to this account").SetPositiveButton("Ok", (EventHandler<DialogClickEventArgs>)null)
                                .SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null).Create();
                    dialog.Show();
                    var b = dialog.GetButton((int)DialogButtonType.Positive);
                    var cancel = dialog.GetButton((int)DialogButtonType.Negative);
                    b.Click += (sender, args) =>
                    {
                        string accntName = edacntName.Text.Trim();
                        // An empty name after trimming gives a toast. A name already stored
                        // locally, such as a second "Savings", gives another toast, and the dialog
                        // stays open for a new name.
                        if (accntName != "")
                        {
                            bool isExists = App.Resolve<DataLayer>().CheckAccountNameExists(accntName);
                            if (isExists)
                            {
                                Toast.MakeText(this, "this account name is already exist", ToastLength.Short).Show();
                            }
                            else
                            {
                                // The accepted name is saved as AccountName and the server's user
                                // name as MyName before the response is passed on as JSON.
                                dialog.Dismiss();
                                SharedPrefs.AccountName = accntName;
                                SharedPrefs.MyName = resp.UserName;

                                if (resp.QrType != QRTypes.Transaction)
                                {
                                    var intent = new Intent(this, typeof(ConfirmationActivity));
                                    intent.PutExtra("Response", JsonConvert.SerializeObject(resp));
                                    intent.PutExtra("AccountName", accntName);
                                    StartActivity(intent);
                                    Finish();
                                }
                            }

                        }

                        else
                        {
                            Toast.MakeText(this, "Please Give a name to this account", ToastLength.Short).Show();
                        }
                    };

                    cancel.Click += (sender, args) =>
                    {
                        dialog.Dismiss();
                        Finish();
                        StartActivity(typeof(ScanActivity));

                    };
                    break;
                case QRTypes.Login:
                case QRTypes.Payment:
                case QRTypes.Transaction:
                    // These types need no local name, and the response travels to
                    // ConfirmationActivity as a JSON string extra.
                    var intent1 = new Intent(this, typeof(ConfirmationActivity));
                    intent1.PutExtra("Response", JsonConvert.SerializeObject(resp));
                    intent1.PutExtra("AccountName", resp.UserName);
                    StartActivity(intent1);
                    Finish();
                    break;
                default:
                    break;
            }

        }

    }
}
