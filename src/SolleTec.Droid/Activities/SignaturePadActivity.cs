/*
 * Captures a drawn signature, turns it into two server-generated secure shares, and then registers
 * the device to get a device ID. The save button scales the drawing, stores it as sharesPic.png in
 * app storage, and SharesProcessing uploads its bytes through the rest service.
 * ServiceAccess_GenerateSharesComplete downloads and animates both share images. It then hashes
 * the first share, splits the hash into two visual-cryptography shares, and sends the first one in
 * a device request. ServiceAccess_GenerateDeviceIDComplete stores the returned ID and opens
 * ScanActivity in a fresh task. Each completion handler unsubscribes itself before acting, so a
 * later request on the shared rest service does not trigger it twice.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Xamarin.Controls;
using SharedClient;
using Android.Graphics;
using System.Threading.Tasks;
using Android.Views.Animations;
using System.IO;
using AndroidHUD;
using System.Net;
using Android.Content;
using Daldavik.Security.VisualCryptography;
using System.Security.Cryptography;
using ZXing.Mobile;
using Xamarin;
using Android.Content.PM;
using Android.Views;

namespace SolleTec.Droid
{
    [Activity(Label = "SignaturePadActivity",ScreenOrientation =ScreenOrientation.Portrait)]
    public class SignaturePadActivity : Activity
    {
        private System.Drawing.PointF[] points;
        private Button btnSave;
        private ImageView ivShares;
        /// <summary>
        /// A builder shared by both completion handlers for timeout alerts; each use overwrites its
        /// message and button.
        /// </summary>
        AlertDialog.Builder alertDialogBuilder;
       
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
            Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.SignaturePad);

            SignaturePadView signature = FindViewById<SignaturePadView>(Resource.Id.signatureView1);
            btnSave = FindViewById<Button>(Resource.Id.btnSave);
            ivShares = FindViewById<ImageView>(Resource.Id.imgshares);
            alertDialogBuilder = new AlertDialog.Builder(this);
            // A text size of zero leaves the caption and prompt with no visible text while keeping
            // their views in place.
            signature.Caption.SetTextSize(Android.Util.ComplexUnitType.Sp, 0);
            signature.SignaturePrompt.SetTextSize(Android.Util.ComplexUnitType.Sp, 0);
            signature.BackgroundColor = Color.Rgb(142, 37, 37);
            signature.StrokeColor = Color.White;
            signature.StrokeWidth = 8;
            TextView caption = signature.Caption;
            caption.SetPadding(caption.PaddingLeft, 1, caption.PaddingRight, 25);
            signature.SignatureLine.Visibility = ViewStates.Gone;

            btnSave.Click += async (object sender, EventArgs e) => {
                if (signature.IsBlank)
                {
                    AlertDialog.Builder alertDiag = new AlertDialog.Builder(this);
                    alertDiag.SetMessage("No signature to save.");
                    alertDiag.SetNeutralButton("Okay", delegate
                    {

                        return;
                    });
                    alertDiag.Create().Show();
                }
                else
                {
                    // Points and the bitmap are read before Clear wipes the pad.
                    points = signature.Points;
                    Bitmap originalBitmap = signature.GetImage(false, true);
                    // Example: the drawing is scaled first to 220x220 without filtering, then to
                    // 360x350 with filtering, so the stored image is 360 by 350 pixels.
                    originalBitmap = Bitmap.CreateScaledBitmap(originalBitmap, 220, 220, false);


                    ivShares.Visibility = ViewStates.Visible;

                    // This HUD times out after five seconds; SharesProcessing replaces it with one
                    // that has no timeout.
                    AndHUD.Shared.Show(this, "Saving Image...", -1, MaskType.Clear, TimeSpan.FromSeconds(5));
                    signature.Clear();
                    btnSave.Enabled = true;


                    string realfilename = "sharesPic.png";
                    // A fixed file name means each save overwrites the previous signature image.
                    string realfilepath = this.FilesDir.AbsolutePath + "/" + realfilename;
                    Bitmap realImage = Bitmap.CreateScaledBitmap(originalBitmap, 360, 350, true);
                    await SharesProcessing(realImage, realfilepath, null);



                }
            };
        }

        /// <summary>
        /// Optionally rotates the image by the matrix, stores it at the path and shows it, then
        /// starts share generation if the network is up. It returns false only when an exception is
        /// caught, after dismissing the HUD and hiding the preview.
        /// </summary>
        private async Task<bool> SharesProcessing(Bitmap realImage, string redfilepath, Matrix matrix)
        {
            try
            {
                if (matrix != null)
                {
                    ///Rotating
                    realImage = Bitmap.CreateBitmap(realImage, 0, 0, realImage.Width, realImage.Height, matrix, true);
                }


                Util.StoreImage(realImage, redfilepath);

                ivShares.SetImageBitmap(realImage);


                if (Util.IsNetworkAvailable)
                {
                    // A null timeout keeps this HUD up until a completion handler or the catch
                    // block dismisses it.
                    AndHUD.Shared.Show(this, "Please Wait...Generating Secure Shares", -1, MaskType.Clear, default(TimeSpan?));

                    var imageBytes = await App.Resolve<IImageService>().GetByteArrayFromImage(redfilepath);
                    // The handler is attached before GenerateShares is called so the completion
                    // cannot be missed.
                    App.Resolve<ISolleTecRestService>().GenerateSharesComplete += ServiceAccess_GenerateSharesComplete;
                    App.Resolve<ISolleTecRestService>().GenerateShares(imageBytes);
                }
                else
                {
                    Toast.MakeText(this, "Please check your network connection and try again!!", ToastLength.Short).Show();
                    ivShares.Visibility = ViewStates.Gone;
                }

                return true;

            }
            catch (Exception ex)
            {
                AndHUD.Shared.Dismiss(this);
                Toast.MakeText(this, "Unable to generate SecureShares,Please try again!!", ToastLength.Short).Show();
                ivShares.Visibility = ViewStates.Gone;
                return false;
            }
        }

        /// <summary>
        /// Handles the share-generation reply. On OK, the sender is a comma-separated list of share
        /// names, and anything else ends with a message and a hidden preview.
        /// </summary>
        void ServiceAccess_GenerateSharesComplete(object sender, ServiceResponseEventArgs e)
        {


            App.Resolve<ISolleTecRestService>().GenerateSharesComplete -= ServiceAccess_GenerateSharesComplete;

            AndHUD.Shared.Dismiss(this);

            switch (e.StatusCode)
            {
                // Zero is not an HTTP status and is handled here as a timeout or no connection.
                case 0:

                    alertDialogBuilder.SetMessage("Request Timedout!!Error:Unable to connect to server,Please try again");
                    alertDialogBuilder.SetPositiveButton("Ok", delegate
                    {
                        ivShares.Visibility = ViewStates.Gone;
                        return;
                    });
                    // UI work is posted with RunOnUiThread so it runs on the UI thread whichever
                    // thread raises the event.
                    RunOnUiThread(() =>
                    {

                        alertDialogBuilder.Show();
                        return;
                    });
                    break;

                case HttpStatusCode.InternalServerError:

                    RunOnUiThread(() =>
                    {
                        ivShares.Visibility = ViewStates.Gone;
                        Toast.MakeText(this, "Internal Server Error", ToastLength.Short).Show();
                        return;
                    });
                    break;


                case HttpStatusCode.OK:

                    if (sender != null)
                    {


                        RunOnUiThread(async () =>
                        {


                            string shareurl = (string)sender;
                            Console.WriteLine("Generate Shares Response:" + shareurl);
                            // Example: "a1,b2" yields shares[0] "a1" and shares[1] "b2",
                            // downloaded from HostURL + "/Shares/a1.bmp" and "/Shares/b2.bmp".
                            string[] shares = shareurl.Split(new Char[] { ',' });


                            // Each share is shown between slide-out and slide-in animations, with
                            // one-second pauses so each animation can finish.
                            ivShares.StartAnimation(Util.TranslateView(0, -200, 0, 0));
                            await Task.Delay(1000);
                            Bitmap imgsh1 = await Util.GetImageBitmapFromUrl(SharedPrefs.HostURL + "/Shares/" + shares[0] + ".bmp"); ;
                            // Split always returns at least one element, so shares[0] is safe
                            // above. The length check guards shares[1] below.
                            if (imgsh1 == null || shares.Length < 2)
                            {
                                Toast.MakeText(this, "Unable to connect to server,Please try again!!", ToastLength.Short).Show();
                                ivShares.Visibility = ViewStates.Gone;
                                return;
                            }
                            ivShares.SetImageBitmap(imgsh1);
                            AndHUD.Shared.ShowToast(this, "SecureShare®1 Generated", MaskType.Clear);

                            ivShares.StartAnimation(Util.TranslateView(250, 0, 0, 0));
                            await Task.Delay(1000);
                            ivShares.StartAnimation(Util.TranslateView(0, -200, 0, 0));
                            await Task.Delay(1000);

                            Bitmap imgsh2 = await Util.GetImageBitmapFromUrl(SharedPrefs.HostURL + "/Shares/" + shares[1] + ".bmp");
                            ivShares.SetImageBitmap(imgsh2);
                            AndHUD.Shared.ShowToast(this, "SecureShare®2 Generated", MaskType.Clear);

                            ivShares.StartAnimation(Util.TranslateView(250, 0, 0, 0));
                            await Task.Delay(1000);



                            byte[] fetchsamplefromShares;
                            using (var stream = new MemoryStream())
                            {
                                // PNG is lossless, so Android ignores the quality value of 0 here.
                                imgsh1.Compress(Bitmap.CompressFormat.Png, 0, stream);

                                var realbytes = stream.ToArray();
                                using (SHA256 mySHA256 = SHA256.Create())
                                {
                                    byte[] hashValue = mySHA256.ComputeHash(realbytes);
                                    // The SHA-256 hash of the first share image is split into two
                                    // visual-cryptography shares, and only the first goes to the
                                    // server.
                                    VCBinary visualCryptBinary = new VCBinary(50);
                                    var sharesList = new byte[2][];
                                    sharesList = visualCryptBinary.CreateShares(hashValue, 2);
                                    fetchsamplefromShares = sharesList[0];


                                }
                            }
                            AndHUD.Shared.ShowToast(this, "SecureShares Successfully Generated", MaskType.Clear);
                            AndHUD.Shared.Dismiss(this);
                            // Once SharedPrefs.SharesGenerated is set and a device ID is stored,
                            // SharesOptionSelectionActivity skips straight to ScanActivity.
                            SharedPrefs.SharesGenerated = true;
                            ivShares.Visibility = ViewStates.Gone;
                            ///to generate device id
                            if (Util.IsNetworkAvailable)
                            {
                                AndHUD.Shared.Show(this, "Please Wait...Generating DeviceID", -1, MaskType.Clear, default(TimeSpan?), null, true);
                                // As with share generation, the handler is attached before the
                                // request is sent.
                                App.Resolve<ISolleTecRestService>().GenerateDeviceIdComplete += ServiceAccess_GenerateDeviceIDComplete;

                                GenerateDeviceRequest deviceRequest = new GenerateDeviceRequest();
                                deviceRequest.share = fetchsamplefromShares;
                                // The request carries the push registration ID and device version
                                // along with the share.
                                deviceRequest.RegId = SharedPrefs.GCMRegisterationId;
                                deviceRequest.Deviceversion = Util.DeviceVersion;
                                App.Resolve<ISolleTecRestService>().GenerateDeviceId(deviceRequest);
                            }
                            else
                            {
                                Toast.MakeText(this, "Please check your network connection and try again!!", ToastLength.Short).Show();
                                ivShares.Visibility = ViewStates.Gone;
                            }

                            return;
                        });
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Unable to connect to server,Please try again!!", ToastLength.Short).Show();
                            ivShares.Visibility = ViewStates.Gone;
                            return;
                        });
                    }
                    break;
                default:
                    break;
            }
        }


      


        /// <summary>
        /// Handles the device-ID reply. NotFound means the server accepts no new users; OK with a
        /// sender stores the ID and moves on.
        /// </summary>
        void ServiceAccess_GenerateDeviceIDComplete(object sender, ServiceResponseEventArgs e)
        {

            App.Resolve<ISolleTecRestService>().GenerateDeviceIdComplete -= ServiceAccess_GenerateDeviceIDComplete;
            AndHUD.Shared.Dismiss(this);

            switch (e.StatusCode)
            {
                case 0:

                    alertDialogBuilder.SetMessage("Request Timedout!!Error:Unable to connect to server,Please try again");
                    alertDialogBuilder.SetPositiveButton("Ok", delegate
                    {
                        return;
                    });
                    RunOnUiThread(() =>
                    {

                        alertDialogBuilder.Show();
                        return;
                    });
                    break;

                case HttpStatusCode.InternalServerError:

                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Internal Server Error", ToastLength.Short).Show();
                        return;
                    });
                    break;

                case HttpStatusCode.NotFound:
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "New Users can not be assigned to this server", ToastLength.Short).Show();
                        return;
                    });
                    break;
                case HttpStatusCode.OK:

                    if (sender != null)
                    {

                        RunOnUiThread(() =>
                        {
                            string deviceID = (string)sender;
                            Console.WriteLine("DeviceID Response:" + deviceID);

                            //To Set DeviceID
                            SharedPrefs.DeviceID = deviceID;
                            // The device ID also tags this user in Insights reports.
                            Insights.Identify(SharedPrefs.DeviceID, "DeviceId", SharedPrefs.DeviceID);

                            Intent intent = new Intent(this, typeof(ScanActivity));
                            // ClearTask with NewTask removes the earlier screens, so Back from
                            // ScanActivity does not return to the signature pad.
                            intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask | ActivityFlags.NewTask);
                            this.StartActivity(intent);
                            Finish();
                        });
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Unable to connect to server,Please try again!!", ToastLength.Short).Show();
                            return;
                        });
                    }
                    break;
                default:
                    break;
            }
        }

    }
}
