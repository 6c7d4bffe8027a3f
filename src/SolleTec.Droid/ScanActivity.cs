/*
 * Runs one ZXing scan per activity instance under a custom overlay whose bottom strip is replaced
 * by the home menu. It then decodes the scanned Base64 payload into a security level byte, a
 * length-prefixed fragment and the remaining bytes kept in qrData. Unprotected codes go straight
 * to the validation service, while protected ones first ask for a password; with no network, an
 * unprotected code instead yields an offline code built from its last three bytes.
 * ServiceAccess_ValidateSolleTecComplete maps the service's HTTP status to messages and passes a
 * successful response to ValidateSolleTecComplete, which routes by QR type. Most failures and
 * cancels finish this activity and start a fresh ScanActivity, because OnCreate scans only once.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZXing.Mobile;
using ZXing;
using ZXing.QrCode;
using ZXing.Common;
using Android.Graphics;
using Android.Media;

using System.Threading.Tasks;
using AndroidHUD;
using System.Text.RegularExpressions;
using System.Net;
using Newtonsoft.Json;
using SharedClient;
using Autofac;

namespace SolleTec.Droid
{
    [Activity(Theme = "@style/Theme.Splash", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ScanActivity : Activity
    {
        MobileBarcodeScanner scanner;
        private RelativeLayout bottomLayout;

        private ImageView ivinfo;
        private ImageView ivaccounts;
        private ImageView ivlogs;
        private ImageView ivsettings;
        private ImageView ivhome;
        /// <summary>
        /// Shared builder reused for the offline-code and timeout alerts; each use sets a new
        /// message and positive button on it before Show, replacing what the previous use set.
        /// </summary>
        private AlertDialog.Builder alertDialogBuilder;
        /// <summary>
        /// Holds whichever input dialog is open at the moment (password or account name), so the
        /// button handlers can dismiss it.
        /// </summary>
        private AlertDialog dialog;
        PendingIntent sentPI, deliveredPI;
        string SENT = "SMS_SENT";
        string DELIVERED = "SMS_DELIVERED";
        private EditText edQRPassword;
        private Button pswBtnOK, pswBtnCancel;
        /// <summary>
        /// Payload left after stripping the two header bytes and the fragment from the decoded
        /// scan; the password Ok handler reads it later, after the user has typed, so it is kept as
        /// a field.
        /// </summary>
        private byte[] qrData; 
        protected async override void OnCreate(Bundle bundle)
        {           
            base.OnCreate(bundle);
            // FLAG_SECURE keeps this window out of screenshots and non-secure displays such as the
            // recent-apps thumbnail.
            this.Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
            alertDialogBuilder = new AlertDialog.Builder(this);


            // The scanner needs the application registered before an instance is created and Scan
            // is called.
            MobileBarcodeScanner.Initialize(Application);
            scanner = new MobileBarcodeScanner();
            // With UseCustomOverlay set, the scanner shows the view assigned to CustomOverlay
            // below instead of its built-in overlay.
            scanner.UseCustomOverlay = true;            
            var overlay = LayoutInflater.FromContext(this).Inflate(Resource.Layout.QRCodeOverlay, null);
            bottomLayout = overlay.FindViewById<RelativeLayout>(Resource.Id.bottomLayout);

            var label = overlay.FindViewById<TextView>(Resource.Id.label);
            label.Text = "Scan your SecureCode";
            // The menu is inserted at the same child index that bottomLayout had, so it takes the
            // bottom strip's place in the parent's layout order.
            var container = (ViewGroup)bottomLayout.Parent;

            // Find index of widget
            var index = container.IndexOfChild(bottomLayout);

            // Remove the old one
            container.RemoveView(bottomLayout);

            // Inflating with the container as parent but attachToRoot false gives the menu the
            // container's layout params without attaching it; AddView below inserts it once.
            View v = base.LayoutInflater.Inflate(Resource.Layout.HomeMenu, container, false);
            container.AddView(v, index);
            ivinfo = v.FindViewById<ImageView>(Resource.Id.ivinfo);
            ivaccounts = v.FindViewById<ImageView>(Resource.Id.ivaccount);
            ivlogs = v.FindViewById<ImageView>(Resource.Id.ivlogs);
            ivsettings = v.FindViewById<ImageView>(Resource.Id.ivsettings);
            ivhome = v.FindViewById<ImageView>(Resource.Id.ivhome);            

            // Each menu icon starts its screen on top of this one without finishing this activity.
            ivinfo.Click += (object sender, EventArgs e) =>
            {            
                var intent = new Intent(this, typeof(InfoActivity));
                this.StartActivity(intent);
            };

            ivaccounts.Click += (object sender, EventArgs e) =>
            {
                var intent = new Intent(this, typeof(AccountsActivity));
                this.StartActivity(intent);
            };
            ivlogs.Click += (object sender, EventArgs e) =>
            {
                var intent = new Intent(this, typeof(LogsActivity));                               
                this.StartActivity(intent);
            };

            ivsettings.Click += (object sender, EventArgs e) =>
            {
                var intent = new Intent(this, typeof(SettingsActivity));               
                this.StartActivity(intent);
            };

            ivhome.Click += (object sender, EventArgs e) =>
            {
                var intent = new Intent(this, typeof(TransactionDetailActivity));
                this.StartActivity(intent);
            };

            // Assigned before Scan below so the scan uses this overlay with the menu already
            // wired.
            scanner.CustomOverlay = overlay;

            await Task.Delay(300);
            // Scan completes when a code is read or the scan is cancelled; a cancel gives null,
            // which HandleScanResult treats as leaving the screen.
            var result = await scanner.Scan();
            HandleScanResult(result);

        }
        /// <summary>
        /// Static so it survives the Finish-and-restart cycle. It holds the last code text that got
        /// past the duplicate check and is reset to empty only on the offline, no-network and
        /// timeout paths. After any other outcome, the same code is refused as already scanned
        /// until a different code is scanned or the process ends.
        /// </summary>
        static string scanResp=string.Empty;
        /// <summary>
        /// Runs on the continuation of the scan, so UI work is marshalled through RunOnUiThread;
        /// null or empty text counts as a cancelled scan and just finishes.
        /// </summary>
        protected void HandleScanResult(ZXing.Result result)
        {
            string msg = string.Empty;
            if (result != null && !string.IsNullOrEmpty(result.Text))
            {
                msg = "Found Barcode: " + result.Text;
                // Format check before decoding; text failing it restarts the scanner with a toast
                // and leaves scanResp unchanged.
                bool isvalid = IsBase64String(result.Text.Trim());
                if (isvalid == false)
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "This is not a Valid Code", ToastLength.Short).Show();
                        Finish();
                        StartActivity(typeof(ScanActivity));
                    });

                    return;
                }
                RunOnUiThread(() =>
                {
                    // Any exception while decoding or slicing ends in the catch below and is
                    // reported as an invalid code with a restart. Examples are fewer than two
                    // decoded bytes, a fragment length larger than the data (negative array size),
                    // or fewer than three data bytes on the offline path.
                    try
                    {
                        var scanValue = result.Text;//
                        if (scanResp != scanValue.ToString())
                        {

                            scanResp = scanValue;
                            System.Console.WriteLine("Scan Result:" + scanValue);
                            byte[] bytearray = Convert.FromBase64String(scanValue);
                            System.Console.WriteLine("length:" + bytearray.Length);
                            // Byte 0 is the security level, byte 1 the fragment length n, then n
                            // fragment bytes, then the data. Example: 40 decoded bytes with byte 1
                            // equal to 10 give qrData of 40 - (10 + 2) = 28 bytes, copied from
                            // indexes 12 to 39; the fragment itself is skipped.
                            QRSecurityLevel securityLevel = (QRSecurityLevel)bytearray[0];
                            int domainfrg_size = bytearray[1];
                            System.Console.WriteLine("domain length:" + domainfrg_size);
                            qrData = new byte[bytearray.Length - (domainfrg_size + 2)];
                            for (int i = 0; i < qrData.Length; i++)
                            {
                                qrData[i] = bytearray[i + (domainfrg_size + 2)];
                            }

                            // Protected codes need a password sent with the request; other codes
                            // go straight to validation or, offline, to the offline code.
                            if (securityLevel.Equals(QRSecurityLevel.PROTECTED))
                            {
                                View v = LayoutInflater.From(this).Inflate(Resource.Layout.EditTextLayout, null);
                                var edpwdName = v.FindViewById<EditText>(Resource.Id.ediNameText);
                                edpwdName.InputType = Android.Text.InputTypes.TextFlagCapSentences;

                                // Null listeners keep both buttons present, and the Click handlers
                                // attached after Show replace the default dismissal, so Ok leaves
                                // the dialog open for an empty entry or an Unauthorized reply.
                                // GetButton returns the buttons only once the dialog is shown.
                                dialog = new AlertDialog.Builder(this)
                                       .SetView(v)
                                       .SetMessage("Enter password to unlock the code")
                                       .SetPositiveButton("Ok", (EventHandler<DialogClickEventArgs>)null)
                                       .SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null)
                                       .Create();
                                dialog.Show();
                                Button positiveButton = dialog.GetButton((int)DialogButtonType.Positive);
                                Button negativeButton = dialog.GetButton((int)DialogButtonType.Negative);
                                positiveButton.Click += (object sender, EventArgs args) =>
                                {
                                    string qrpassword = edpwdName.Text.Trim();
                                    if (qrpassword != "")
                                    {
                                        // Without network the dialog stays open, so the user can
                                        // retry once connected.
                                        if (!Util.IsNetworkAvailable)
                                        {
                                            Toast.MakeText(this, "Please check your network", ToastLength.Short).Show();

                                            return;
                                        }
                                        var req = new SharedClient.ProcessQrRequest();
                                        req.DeviceId = SharedPrefs.DeviceID;
                                        req.QrData = qrData;                                      
                                        // Kept on Util as Base64 in addition to being sent as
                                        // bytes in the request.
                                        Util.ScannedQrData = Convert.ToBase64String(qrData);
                                        req.QrPassword = qrpassword;
                                        var service = App.Resolve<ISolleTecRestService>();
                                        // The completion handler is attached before the call so
                                        // the reply is observed; the handler detaches itself when
                                        // a completion arrives.
                                        service.ValidateSolleTecComplete +=ServiceAccess_ValidateSolleTecComplete;                            
                                        App.Resolve<ISolleTecRestService>().ValidateSolleTec(req);
                                    }
                                    else
                                    {
                                        Toast.MakeText(this, "Please Give a name to this account", ToastLength.Short).Show();
                                    }                                    
                                };
                                // Cancel discards the code and restarts scanning; scanResp keeps
                                // this text, so rescanning the same code is refused as already
                                // scanned.
                                negativeButton.Click += (object sender, EventArgs args) =>
                                {
                                    dialog.Dismiss();
                                    Finish();
                                    StartActivity(typeof(ScanActivity));
                                };
                            }
                            else
                            {
                                // Offline fallback for unprotected codes: no request is made, and
                                // scanResp is cleared so the same code can be scanned again later.
                                if (!Util.IsNetworkAvailable)
                                {
                                    scanResp = string.Empty;
                                    // Takes the last three data bytes in reverse order: for qrData
                                    // ending 0x0A 0x0B 0x0C, counterbytes becomes 0x0C 0x0B 0x0A.
                                    byte[] counterbytes = new byte[3];
                                    for (int i = 0; i < 3; i++)
                                    {
                                        counterbytes[i] = qrData[qrData.Length - 1 - i];
                                    }
                                    string mycaptcha = Util.EncodeCaptcha(counterbytes);
                                    alertDialogBuilder.SetMessage("Offline Code:   " + mycaptcha);
                                    // Ok restarts the scanner; between the two calls it writes to
                                    // the console the captcha decoded against the Base32-decoded
                                    // device ID.
                                    alertDialogBuilder.SetPositiveButton("Ok", (s, ev) =>
                                    {
                                        Finish();
                                        System.Console.WriteLine(BitConverter.ToString(Util.DecodeCaptcha(mycaptcha, System.Text.Base32.FromBase32String(SharedPrefs.DeviceID))));
                                        StartActivity(typeof(ScanActivity));
                                    });
                                    this.RunOnUiThread(() =>
                                    {
                                        alertDialogBuilder.Show();

                                    });

                                }
                                else
                                {
                                    System.Console.WriteLine("QRData:" + Convert.ToBase64String(qrData));
                                    Util.ScannedQrData = Convert.ToBase64String(qrData);
                                    var req = new SharedClient.ProcessQrRequest();
                                    req.DeviceId = SharedPrefs.DeviceID;
                                    req.QrData = qrData;
                                    // The HUD shown here is dismissed by the completion handler
                                    // whatever status comes back.
                                    if (Util.IsNetworkAvailable)
                                    {
                                        AndHUD.Shared.Show(this, "Please Wait...Validating 3did");
                                        var service = App.Resolve<ISolleTecRestService>();
                                        service.ValidateSolleTecComplete += ServiceAccess_ValidateSolleTecComplete;
                                        App.Resolve<ISolleTecRestService>().ValidateSolleTec(req);
                                    }
                                    else
                                    {
                                        scanResp = string.Empty;
                                        Toast.MakeText(this, "Please check your Network Connection and try again", ToastLength.Short).Show();
                                        Finish();
                                        StartActivity(typeof(ScanActivity));
                                    }                                    
                                }

                            }

                        }
                        else
                        {
                            // Same text as the last processed scan; restarts without contacting
                            // the service.
                            Toast.MakeText(this, "This Code is already scanned", ToastLength.Short).Show();
                            Finish();
                            StartActivity(typeof(ScanActivity));
                        }
                    }
                    catch (Exception e)
                    {
                        Toast.MakeText(this, "This is not a Valid Code", ToastLength.Short).Show();
                        Finish();
                        StartActivity(typeof(ScanActivity));
                    }

                });



            }
            else
            {
                msg = "Scanning Canceled!";
                Finish();
            }
        }
        /// <summary>
        /// Checks shape only: length a multiple of 4, Base64 alphabet characters, then at most
        /// three '=' signs. Example: "QUJD" passes and "QUJ" fails on length. A string that passes
        /// can still fail to decode, for instance with three '=' signs; Convert then throws inside
        /// the caller's catch.
        /// </summary>
        public static bool IsBase64String(string result)
        {
            result = result.Trim();
            bool rs = (result.Length % 4 == 0) && Regex.IsMatch(result, "^[a-zA-Z0-9\\+/]*={0,3}$", RegexOptions.None);
            return rs;
        }
        protected override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        /// Finish after the base call makes sure the activity is closed on back.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            Finish();
        }

        /// <summary>
        /// Completion callback for the validation request. The response object arrives as sender,
        /// and the status picks the outcome. It detaches itself from the resolved service first, so
        /// a later request does not run it again through this subscription.
        /// </summary>
        private void ServiceAccess_ValidateSolleTecComplete(object sender, ServiceResponseEventArgs e)
        {
            var service = App.Resolve<ISolleTecRestService>();
            service.ValidateSolleTecComplete -= ServiceAccess_ValidateSolleTecComplete;

            // Dismissed whatever the status, since the unprotected path shows the HUD before
            // sending the request.
            AndHUD.Shared.Dismiss(this);
            switch (e.StatusCode)
            {
                // Status 0, the enum default, is taken as no reply from the server; scanResp is
                // cleared so the same code can be retried.
                case default(HttpStatusCode):
                    scanResp = string.Empty;
                    alertDialogBuilder.SetMessage("Request Timedout!!Error:Unable to connect to server,Please try again");
                    alertDialogBuilder.SetPositiveButton("Ok", (s, ev) =>
                    {
                        Finish();
                        StartActivity(typeof(ScanActivity));
                    });
                    this.RunOnUiThread(() =>
                    {
                        alertDialogBuilder.Show();
                    });
                    break;
                // Internal server errors and any status without its own case share this branch and
                // restart scanning.
                case HttpStatusCode.InternalServerError:
                default:
                    this.RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Internal Server Error", ToastLength.Short).Show();
                        Finish();
                        StartActivity(typeof(ScanActivity));
                    });
                    break;
                case HttpStatusCode.NotFound:
                    this.RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Invalid Code", ToastLength.Short).Show();
                        Finish();
                        StartActivity(typeof(ScanActivity));
                    });
                    break;
                // Only a toast: the password dialog stays open, so another password can be tried
                // with the same qrData.
                case HttpStatusCode.Unauthorized:
                    this.RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Invalid Password", ToastLength.Short).Show();
                    });
                    break;
                case HttpStatusCode.OK:

                    // A 200 without a response object is treated as a failed connection.
                    if (sender == null)
                    {
                        this.RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Unable to connect to server,Please try again!!", ToastLength.Short).Show();
                            Finish();
                            StartActivity(typeof(ScanActivity));

                        });
                    }
                    else
                    {
                        this.RunOnUiThread(() =>
                        {
                            ValidateSolleTecComplete(sender as SolleTecInfo);
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Routes a validated response by QR type. Activation first asks for a local account name
        /// not already in DataLayer. Login, payment and transaction go straight to
        /// ConfirmationActivity with the response serialized as JSON and the user name as account
        /// name. Account reset and any other type do nothing here.
        /// </summary>
        private async void ValidateSolleTecComplete(SolleTecInfo resp)
        {
            System.Console.WriteLine("QRType:"+resp.QrType);
            switch (resp.QrType)
            {
                case QRTypes.Activation:
                    View v = LayoutInflater.From(this).Inflate(Resource.Layout.EditTextLayout, null);
                    var edacntName = v.FindViewById<EditText>(Resource.Id.ediNameText);
                    edacntName.InputType = Android.Text.InputTypes.TextFlagCapSentences;
                    dialog = new AlertDialog.Builder(this)
                           .SetView(v)
                           .SetMessage("Give a name to this account")
                           .SetPositiveButton("Ok", (EventHandler<DialogClickEventArgs>)null)
                           .SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null)
                           .Create();
                    dialog.Show();
                    Button positiveButton = dialog.GetButton((int)DialogButtonType.Positive);
                    Button negativeButton = dialog.GetButton((int)DialogButtonType.Negative);
                    // As with the password dialog, Ok keeps the dialog open until a non-empty name
                    // not already in DataLayer is entered.
                    positiveButton.Click += (object sender, EventArgs args) =>
                    {
                        string acntName = edacntName.Text.Trim();
                        if (acntName != "")
                        {
                            bool exists = App.Resolve<DataLayer>().CheckAccountNameExists(acntName);
                            if (exists)
                            {
                                Toast.MakeText(this, "this account name is already exist", ToastLength.Short).Show();                               
                            }
                            else
                            {
                                dialog.Dismiss();
                                // The chosen name and the response's user name are saved to
                                // preferences before handing off, and the name is also passed as
                                // an intent extra.
                                SharedPrefs.AccountName = acntName;
                                SharedPrefs.MyName = resp.UserName;
                                if (resp.QrType != QRTypes.Transaction)
                                {
                                    Intent intent = new Intent(this, typeof(ConfirmationActivity));
                                    intent.PutExtra("Response", JsonConvert.SerializeObject(resp));
                                    intent.PutExtra("AccountName", acntName);
                                    this.StartActivity(intent);
                                    // Finishing after starting confirmation removes this scanner
                                    // from the back stack.
                                    Finish();
                                }
                            }

                        }
                        else
                        {
                            Toast.MakeText(this, "Please Give a name to this account", ToastLength.Short).Show();
                        }

                    };
                    negativeButton.Click += (object sender, EventArgs args) =>
                    {
                        dialog.Dismiss();
                        Finish();
                        StartActivity(typeof(ScanActivity));
                    };


                    break;
                case QRTypes.Login:
                case QRTypes.Payment:
                case QRTypes.Transaction:
                    Intent intentx = new Intent(this, typeof(ConfirmationActivity));
                    intentx.PutExtra("Response", JsonConvert.SerializeObject(resp));
                    intentx.PutExtra("AccountName", resp.UserName);
                    this.StartActivity(intentx);
                    Finish();
                    break;
                case QRTypes.AccountReset:
                    break;
                default:
                    break;
            }

        }       
    }

}
