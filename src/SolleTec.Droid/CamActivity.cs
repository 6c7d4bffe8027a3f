/*
 * Runs a camera screen that previews, captures a photo, shrinks it and turns it into image shares
 * through a remote service, then registers the device. The surface callbacks open and configure
 * the camera at index camid, and flipit swaps between cameras 0 and 1. A capture flows from
 * OnPictureTaken through the three bitmap helpers to SharesProcessing, which uploads the image
 * bytes. ServiceAccess_GenerateSharesComplete then downloads two share images, hashes the first
 * with SHA-256, splits the hash with VCBinary and sends one part in a device ID request.
 * ServiceAccess_GenerateDeviceIDComplete stores the returned ID and opens ScanActivity. The
 * capture and switch buttons are disabled from the tap until an error branch re-enables them or
 * the flow leaves the screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using AndroidHUD;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using SharedClient;
using Android.Hardware;
using Android.Graphics;
using Android.Provider;
using System.Net;
using Java.Lang;
using Android.Media;
using Daldavik.Security.VisualCryptography;
using System.Threading.Tasks;
using Xamarin;

namespace SolleTec.Droid
{
    /// <summary>
    /// ConfigurationChanges covers ScreenSize and Orientation, so a rotation does not recreate the
    /// activity and the open camera and camid survive it. Orientation settings are applied only
    /// when a camera is opened, in SurfaceCreated or flipit.
    /// </summary>
    [Activity(Label = "CamActivity", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class CamActivity : Activity, Android.Hardware.Camera.IPictureCallback, Android.Hardware.Camera.IPreviewCallback, Android.Hardware.Camera.IShutterCallback, ISurfaceHolderCallback
    {
        SurfaceView surfaceview;
        Android.Hardware.Camera camera;
        /// <summary>
        /// True between a StartPreview and the next StopPreview. SurfaceChanged uses it to stop a
        /// running preview before pointing the camera at the surface again.
        /// </summary>
        bool previewing = false;
        ImageView ivframe, ivswitchcamera,ivcapture;
        RelativeLayout bottombarlayout, overlayView;
        /// <summary>
        /// The index passed to Camera.Open. flipit toggles it between 0 and 1, and OnPictureTaken
        /// uses it to choose between a 90 and a 270 degree turn for wide frames.
        /// </summary>
        int camid = 0;
        ISurfaceHolder holder;
        AlertDialog.Builder alertDialogBuilder;
        /// <summary>
        /// The share names from the service response, split on commas. Entries 0 and 1 become
        /// /Shares/&lt;name&gt;.bmp download URLs under the host.
        /// </summary>
        string[] shares;
        Android.Graphics.Bitmap signedBitmap;
        /// <summary>
        /// Wires the layout and registers this activity as the surface holder's callback, so the
        /// camera is opened later in SurfaceCreated rather than here.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.cameraActivity);

            alertDialogBuilder = new AlertDialog.Builder(this);
            surfaceview = FindViewById<SurfaceView>(Resource.Id.surfaceView1);
            holder = surfaceview.Holder;
            holder.AddCallback(this);
            signedBitmap = (Bitmap)this.Intent.GetParcelableExtra("signedBitmap");
            this.signedBitmap = signedBitmap ?? null;
            holder.SetType(SurfaceType.PushBuffers);
            overlayView = FindViewById<RelativeLayout>(Resource.Id.overlaylayoutlayout);
            bottombarlayout = overlayView.FindViewById<RelativeLayout>(Resource.Id.bottombarlayout);
            ivframe = overlayView.FindViewById<ImageView>(Resource.Id.ivframe);
            ivswitchcamera = overlayView.FindViewById<ImageView>(Resource.Id.ivswitchcamera);
            ivcapture = overlayView.FindViewById<ImageView>(Resource.Id.ivcapture);
            ivswitchcamera.Visibility = ViewStates.Visible;
            // A tap with no open camera is ignored. Otherwise this activity is passed as the
            // shutter, raw and JPEG callback, so OnPictureTaken can be called for both kinds of
            // data; it skips any call whose data is null.
            overlayView.FindViewById(Resource.Id.ivcapture).Click += delegate
            {
                if (camera == null) return;
                camera.TakePicture(this, this, this);
                // Both buttons are disabled here and are only turned back on by the failure
                // branches further down the capture flow.
                ivcapture.Enabled = false;
                ivswitchcamera.Enabled = false;
            };
            ivswitchcamera.Click += (sender, e) =>
            {
                flipit();
            };
        }
        protected override void OnResume()
        {
            base.OnResume();
        }

        #region front Camera code
        /// <summary>
        /// Acts only when at least two cameras exist and one is already open. It releases the
        /// current camera, opens the other index, applies the same orientation settings as
        /// SurfaceCreated and restarts the preview itself, because no surface change follows a
        /// swap.
        /// </summary>
        public void flipit()
        {
            if (Android.Hardware.Camera.NumberOfCameras >= 2)
            {
                if (camera != null)
                {
                    camera.StopPreview();
                    camera.SetPreviewCallback(null);
                    // The holder callback is removed during the swap and added back afterwards, so
                    // surface events do not reach this activity while the camera is being
                    // replaced.
                    surfaceview.Holder.RemoveCallback(this);
                    camera.Release();
                    previewing = false;
                    try
                    {
                        // camid holds only 0 or 1 here, so this alternates between the two: 0
                        // opens 1, and 1 opens 0.
                        switch (camid)
                        {
                            case 0:
                                camera = Android.Hardware.Camera.Open(1);
                                camid = 1;
                                break;
                            case 1:
                                camera = Android.Hardware.Camera.Open(0);
                                camid = 0;
                                break;
                        }
                        Android.Hardware.Camera.Parameters p = camera.GetParameters();
                        // Any orientation other than Landscape counts as portrait, which turns the
                        // preview 90 degrees and sets a rotation of 90 for captured pictures.
                        // Landscape uses 180 for both.
                        if (this.Resources.Configuration.Orientation != Android.Content.Res.Orientation.Landscape)
                        {
                            p.Set("orientation", "portrait");
                            camera.SetDisplayOrientation(90);
                            p.SetRotation(90);
                        }
                        else
                        {
                            p.Set("orientation", "landscape");
                            camera.SetDisplayOrientation(180);
                            p.SetRotation(180);
                        }
                        camera.SetParameters(p);
                        camera.SetPreviewDisplay(holder);
                        camera.SetPreviewCallback(this);
                        camera.StartPreview();
                        previewing = true;
                    }
                    catch (Java.Lang.Exception e)
                    {
                        // On failure the camera field becomes null and previewing is cleared, so
                        // capture taps do nothing until SurfaceCreated opens a camera again.
                        camera.Release();
                        camera = null;
                        previewing = false;
                    }
                    surfaceview.Holder.AddCallback(this);
                }
            }
            else
            {
                // Also shown on a device with a single camera, whichever way that camera faces.
                Toast.MakeText(this, "Front Camera not available", ToastLength.Short).Show();
            }
        }
        #endregion

        /// <summary>
        /// Releases the camera only if the surface callbacks have not already done so. After
        /// SurfaceDestroyed has run, camera is null and this block is skipped.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (camera != null)
            {
                camera.StopPreview();
                camera.SetPreviewCallback(null);
                camera.Release();
                camera = null;
            }
            Finish();
        }

        /// <summary>
        /// Writes the captured bytes to sharesPic.png in the app's files directory and builds a
        /// 360x350 version of the image. It then picks a rotation and hands the result to
        /// SharesProcessing. Any exception restarts the preview and re-enables both buttons.
        /// </summary>
        async void Android.Hardware.Camera.IPictureCallback.OnPictureTaken(byte[] data, Android.Hardware.Camera camera)
        {
            if (data != null)
            {
                AndHUD.Shared.Show(this, "Saving Image...", -1, MaskType.Black, TimeSpan.FromSeconds(5));
                Android.Net.Uri outboundUri = this.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, new ContentValues());
                string filePath = this.FilesDir.AbsolutePath + "/sharesPic.png";
                Java.IO.File file = new Java.IO.File(filePath);
                // fos is closed in finally so the stream is released on every path, including the
                // failure branches below.
                FileOutputStream fos = null;
                try
                {
                    fos = new FileOutputStream(file);
                    fos.Write(data, 0, data.Length);
                    // Reads only the dimensions of the saved file, which
                    // LoadScaledDownBitmapForDisplayAsync needs in order to choose a sample size.
                    Android.Graphics.BitmapFactory.Options options = await GetBitmapOptionsOfImageAsync(filePath);

                    //Loads a compressed (scaled down) bitmap into memory
                    Android.Graphics.Bitmap intialimage = await LoadScaledDownBitmapForDisplayAsync(filePath, options, 360, 350);
                    //Resize the initial bitmap to 360x350 
                    string redfilepath = await GetResizedBitmap(intialimage, 360, 350, filePath);
                    //Loads a compressed (scaled down) bitmap into memory
                    Android.Graphics.Bitmap realImage = await BitmapFactory.DecodeFileAsync(redfilepath);

                    //Decremant the image to 90 Degree to get the portrait captured image
                    ExifInterface ei = new ExifInterface(redfilepath);
                    // Normal is the fallback value when the resized file has no orientation tag.
                    int orientation = ei.GetAttributeInt(ExifInterface.TagOrientation, (int)Android.Media.Orientation.Normal);
                    Log.Debug("EXIF", "Exif: " + orientation);
                    Matrix matrix = new Matrix();
                    int degree = 0;
                    // Maps the EXIF tag to degrees. Tags other than Rotate90, Rotate180 and
                    // Rotate270, including the flip values, give 0.
                    switch (orientation)
                    {
                        case (int)Android.Media.Orientation.Rotate90:
                            degree = 90;
                            break;
                        case (int)Android.Media.Orientation.Rotate180:
                            degree = 180;
                            break;
                        case (int)Android.Media.Orientation.Rotate270:
                            degree = 270;
                            break;
                        default:
                            degree = 0;
                            break;
                    }
                    // With no EXIF rotation but a frame wider than it is tall, the turn depends on
                    // the camera: 90 for camera 0 and 270 for camera 1. For example, a 360x350
                    // image tagged Normal from camid 1 gets PostRotate(270), while a taller frame
                    // tagged Normal gets PostRotate(0).
                    if (degree == 0 && (realImage.Width > realImage.Height) && camid == 0)
                    {
                        matrix.PostRotate(90);
                    }
                    else if (degree == 0 && (realImage.Width > realImage.Height) && camid == 1)
                    {
                        matrix.PostRotate(270);
                    }
                    else
                    {
                        matrix.PostRotate(degree);
                    }

                    // Closes the saving HUD before SharesProcessing shows its own.
                    AndHUD.Shared.Dismiss(this);
                    await SharesProcessing(realImage, redfilepath, matrix);
                    fos.Flush();
                    fos.Close();
                }
                catch (Java.IO.FileNotFoundException e)
                {
                    System.Console.WriteLine(e.StackTrace);
                    // camera here is the callback's parameter, which hides the field of the same
                    // name.
                    camera.StartPreview();
                    ivcapture.Enabled = true;
                    ivswitchcamera.Enabled = true;
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e.StackTrace);
                    camera.StartPreview();
                    ivcapture.Enabled = true;
                    ivswitchcamera.Enabled = true;
                }
                finally
                {
                    if (fos != null) fos.Close();
                }
            }
        }

        /// <summary>
        /// Takes the bitmap recevied from camera and make the shares of a same and generates the device ID  
        /// </summary>
        /// <param name="realImage">Real image.</param>
        /// <param name="redfilepath">Redfilepath.</param>
        /// <param name="matrix">Matrix.</param>
        async Task<bool> SharesProcessing(Android.Graphics.Bitmap realImage, string redfilepath, Android.Graphics.Matrix matrix)
        {
            try
            {
                // OnPictureTaken always passes a matrix, so the image is rotated here. The preview
                // is restarted because taking a picture stops it.
                if (matrix != null)
                {
                    // Filtering is on. A 90 or 270 degree turn changes a 360x350 bitmap into
                    // 350x360.
                    realImage = Android.Graphics.Bitmap.CreateBitmap(realImage, 0, 0, realImage.Width, realImage.Height, matrix, true);
                    camera.StartPreview();
                }

                // Util.StoreImage is given the same path that GetByteArrayFromImage reads below.
                Util.StoreImage(realImage, redfilepath);
                ivframe.SetImageBitmap(realImage);
                if (Util.IsNetworkAvailable)
                {
                    AndHUD.Shared.Show(this, "Please Wait...Generating Secure Shares", -1, MaskType.Black, null, null, false);
                    byte[] data = await App.Resolve<IImageService>().GetByteArrayFromImage(redfilepath);
                    // The handler is attached before the request starts and detaches itself when
                    // it runs, so each capture adds one subscription. The handler does its view
                    // work inside RunOnUiThread.
                    App.Resolve<ISolleTecRestService>().GenerateSharesComplete += ServiceAccess_GenerateSharesComplete;
                    App.Resolve<ISolleTecRestService>().GenerateShares(data);
                }
                else
                {
                    Toast.MakeText(this, "Please check your network connection and try again!!", ToastLength.Short).Show();
                    ivframe.SetImageResource(Resource.Drawable.icon);
                    ivcapture.Enabled = true;
                    ivswitchcamera.Enabled = true;
                }
                // true only means the request was started or the offline message was shown; the
                // result of share generation arrives through the event.
                return true;
            }
            catch (System.Exception e)
            {
                // Dismisses the HUD as well, because the failure may come after the "Generating
                // Secure Shares" HUD was shown.
                AndHUD.Shared.Dismiss(this);
                Toast.MakeText(this, "Unable to generate SecureShares,Please try again!!", ToastLength.Short).Show();
                ivframe.SetImageResource(Resource.Drawable.icon);
                ivcapture.Enabled = true;
                ivswitchcamera.Enabled = true;
                return false;
            }
        }

        #region Share Generation  response
        /// <summary>
        /// Detaches itself first so the next capture starts with a single subscription, then
        /// branches on the status code. On success, sender carries the response string.
        /// </summary>
        void ServiceAccess_GenerateSharesComplete(object sender, ServiceResponseEventArgs e)
        {
            App.Resolve<ISolleTecRestService>().GenerateSharesComplete -= ServiceAccess_GenerateSharesComplete;
            AndHUD.Shared.Dismiss(this);
            switch (e.StatusCode)
            {
                // Status 0 is reported as a timeout. The dialog's Ok button re-enables the
                // buttons, so they stay disabled until the user taps it.
                case 0:
                    alertDialogBuilder.SetMessage("Request Timedout!!Error:Unable to connect to server,Please try again");
                    alertDialogBuilder.SetPositiveButton("Ok", (s, ev) =>
                    {
                        ivframe.SetImageResource(Resource.Drawable.icon);
                        ivcapture.Enabled = true;
                        ivswitchcamera.Enabled = true;
                    });
                    RunOnUiThread(() => { alertDialogBuilder.Show(); });
                    break;
                // InternalServerError and every other code except 0 and OK share this
                // toast-and-reset branch.
                case HttpStatusCode.InternalServerError:
                default:
                    RunOnUiThread(() =>
                    {
                        ivframe.SetImageResource(Resource.Drawable.icon);
                        Toast.MakeText(this, "Internal Server Error", ToastLength.Short).Show();
                        ivcapture.Enabled = true;
                        ivswitchcamera.Enabled = true;
                    });
                    break;

                case HttpStatusCode.OK:
                    if (sender == null)
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Unable to connect to server,Please try again!!", ToastLength.Short).Show();
                            ivframe.SetImageResource(Resource.Drawable.icon);
                            ivcapture.Enabled = true;
                            ivswitchcamera.Enabled = true;
                        });
                    }
                    else
                    {

                        RunOnUiThread(async () =>
                        {
                            string response = (string)sender;
                            System.Console.WriteLine("Generate Shares Response:" + response);
                            // The response is a comma-separated list of share names: "a,b" gives
                            // shares[0] = "a" and shares[1] = "b".
                            shares = response.Split(',');
                            // Each share is shown with a pair of slide animations, one before the
                            // image is set and one after, with a one-second pause after each.
                            ivframe.StartAnimation(Util.TranslateView(0, -200, 0, 0));
                            await Task.Delay(1000);
                            Bitmap imgsh1 = await (Util.GetImageBitmapFromUrl(SharedPrefs.HostURL + "/Shares/" + shares[0] + ".bmp"));
                            // Checks the first download and that a second name exists before
                            // shares[1] is used, so a response with one name stops here with the
                            // buttons re-enabled.
                            if (imgsh1 == null || shares.Length < 2)
                            {
                                Toast.MakeText(this, "Unable to connect to server,Please try again!!", ToastLength.Short).Show();
                                ivframe.SetImageResource(Resource.Drawable.icon);
                                ivcapture.Enabled = true;
                                ivswitchcamera.Enabled = true;
                                return;
                            }
                            ivframe.SetImageBitmap(imgsh1);
                            AndHUD.Shared.ShowToast(this, "SecureShare®1 Generated");
                            ivframe.StartAnimation(Util.TranslateView(250, 0, 0, 0));
                            await Task.Delay(1000);
                            ivframe.StartAnimation(Util.TranslateView(0, -200, 0, 0));
                            await Task.Delay(1000);
                            Android.Graphics.Bitmap imgsh2 = await Util.GetImageBitmapFromUrl(SharedPrefs.HostURL + "/Shares/" + shares[1] + ".bmp");
                            ivframe.SetImageBitmap(imgsh2);
                            AndHUD.Shared.ShowToast(this, "SecureShare®2 Generated");
                            ivframe.StartAnimation(Util.TranslateView(250, 0, 0, 0));
                            await Task.Delay(1000);


                            // share0 comes only from the first share. imgsh1 is re-encoded as PNG
                            // (Android ignores the quality value for PNG), hashed to 32 bytes with
                            // SHA-256, and the first element of CreateShares(hh, 2) is kept.
                            byte[] share0;
                            using (MemoryStream stream = new MemoryStream())
                            {
                                imgsh1.Compress(Bitmap.CompressFormat.Png, 0, stream);
                                byte[] image1 = stream.ToArray();
                                var Hash = SHA256.Create();
                                var hh = Hash.ComputeHash(image1);
                                VCBinary vc = new VCBinary(50);
                                byte[][] sharesList = new byte[2][];
                                sharesList = vc.CreateShares(hh, 2);
                                share0 = sharesList[0];
                            }
                            AndHUD.Shared.ShowToast(this, "SecureShares Successfully Generated");
                            AndHUD.Shared.Dismiss(this);
                            // Set before the device ID request, so it stays true even if that
                            // request later fails.
                            SharedPrefs.SharesGenerated = true;
                            ivframe.SetImageResource(Resource.Drawable.icon);
                            if (Util.IsNetworkAvailable)
                            {

                                AndHUD.Shared.Show(this, "Please Wait...Generating DeviceID", -1, MaskType.Black);
                                GenerateDeviceRequest request = new GenerateDeviceRequest();
                                // The request carries the hash share, the GCM registration ID and
                                // the device version.
                                request.share = share0;
                                request.RegId = SharedPrefs.GCMRegisterationId;
                                request.Deviceversion = Util.DeviceVersion;
                                // Uses the same attach-then-self-detach pattern as the share
                                // request.
                                App.Resolve<ISolleTecRestService>().GenerateDeviceIdComplete += ServiceAccess_GenerateDeviceIDComplete;
                                App.Resolve<ISolleTecRestService>().GenerateDeviceId(request);
                            }
                            else
                            {
                                Toast.MakeText(this, "Please check your network connection and try again!!", ToastLength.Short).Show();
                                ivframe.SetImageResource(Resource.Drawable.icon);
                                ivcapture.Enabled = true;
                                ivswitchcamera.Enabled = true;
                            }
                        });
                    }
                    break;
            }
        }
        #endregion

        #region GenerateDeviceId API response
        /// <summary>
        /// Detaches itself and dismisses the HUD, then branches on the status code. On OK with a
        /// response it stores the device ID and leaves for ScanActivity.
        /// </summary>
        void ServiceAccess_GenerateDeviceIDComplete(object sender, ServiceResponseEventArgs e)
        {
            App.Resolve<ISolleTecRestService>().GenerateDeviceIdComplete -= ServiceAccess_GenerateDeviceIDComplete;
            AndHUD.Shared.Dismiss(this);
            switch (e.StatusCode)
            {
                case 0:
                    alertDialogBuilder.SetMessage("Request Timedout!!Error:Unable to connect to server,Please try again");
                    alertDialogBuilder.SetPositiveButton("Ok", (s, ev) =>
                    {
                        ivcapture.Enabled = true;
                        ivswitchcamera.Enabled = true;
                    });
                    RunOnUiThread(() => { alertDialogBuilder.Show(); });
                    break;
                // Only 0, InternalServerError, NotFound and OK have branches here; any other code
                // does nothing beyond dismissing the HUD above.
                case HttpStatusCode.InternalServerError:
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Internal Server Error", ToastLength.Short).Show();
                        ivcapture.Enabled = true;
                        ivswitchcamera.Enabled = true;
                    });
                    break;

                // NotFound is shown to the user as the server refusing new users.
                case HttpStatusCode.NotFound:
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "New Users can not be assigned to this server", ToastLength.Short).Show();
                        ivcapture.Enabled = true;
                        ivswitchcamera.Enabled = true;
                    });
                    break;
                case HttpStatusCode.OK:
                    if (sender == null)
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Unable to connect to server,Please try again!!", ToastLength.Short).Show();
                            ivcapture.Enabled = true;
                            ivswitchcamera.Enabled = true;
                        });
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            string response = (string)sender;
                            System.Console.WriteLine("DeviceID Response:" + response);
                            SharedPrefs.DeviceID = response;
                            // The stored device ID is used as both the Insights user identifier
                            // and the DeviceId trait.
                            Insights.Identify(SharedPrefs.DeviceID, "DeviceId", SharedPrefs.DeviceID);
                            Intent intent = new Intent(this, typeof(ScanActivity));
                            // ClearTop removes any activities above an existing ScanActivity.
                            // Finish closes this camera screen in either case.
                            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                            StartActivity(intent);
                            Finish();
                        });
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Gets the BitmapFactory.Options of captured image
        /// </summary>
        /// <returns>The bitmap options of image async.</returns>
        /// <param name="pathName">Path name.</param>
        async Task<Android.Graphics.BitmapFactory.Options> GetBitmapOptionsOfImageAsync(string pathName)
        {
            // Read in the dimensions of the image on disk
            var options = new Android.Graphics.BitmapFactory.Options { InJustDecodeBounds = true };

            // With InJustDecodeBounds set, the decode returns no pixels (image is null) but fills
            // OutWidth and OutHeight on options, which is all that callers use.
            try
            {
                Bitmap image = await BitmapFactory.DecodeFileAsync(pathName, options);

                int outHeight = options.OutHeight;
                int outWidth = options.OutWidth;
                string isfinal = string.Format("Original Size= {0}x{1}", outWidth, outHeight);
                return options;
            }
            catch (System.Exception e)
            {
                Dictionary<string, string> ParameterList = new Dictionary<string, string>();
                ParameterList.Add("source file", "CamActiivty.cs");
                ParameterList.Add("method name", "GetBitmapOptionsOfImageAsync");
                ParameterList.Add("Issue", "While get the bitmap options for image");
                Insights.Report(e, ParameterList, Xamarin.Insights.Severity.Warning);
                // Returns null after reporting the exception to Insights.
                return null;
            }
        }

        /// <summary>
        /// Calculates the sample size for captured image.
        /// </summary>
        /// <returns>The in sample size.</returns>
        /// <param name="options">Options.</param>
        /// <param name="reqWidth">Req width.</param>
        /// <param name="reqHeight">Req height.</param>
        public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {

            // Halves of the source size are compared, so the result is the largest power of two
            // that keeps both decoded sides above the request. For example, 4000x3000 with a
            // request of 360x350 has halves 2000x1500: the size doubles to 2, 4 and then 8, and
            // stops when 2000/8 = 250 is no longer above 360, so the result is 8 and the decode is
            // about 500x375.
            float height = options.OutHeight;
            float width = options.OutWidth;
            double inSampleSize = 1D;

            // An image already within the requested size on both sides skips the loop and keeps a
            // sample size of 1.
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = (int)(height / 2);
                int halfWidth = (int)(width / 2);

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) > reqHeight
                        && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return (int)inSampleSize;
        }

        /// <summary>
        ///  Loads a compressed (downscaled) Bitmap into memory.
        /// </summary>
        /// <returns>The scaled down bitmap for display async.</returns>
        /// <param name="filePath">File path.</param>
        /// <param name="options">Options.</param>
        /// <param name="reqWidth">Req width.</param>
        /// <param name="reqHeight">Req height.</param>
        public async Task<Android.Graphics.Bitmap> LoadScaledDownBitmapForDisplayAsync(string filePath, BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            try
            {
                // Changes the caller's options object: it sets the sample size and turns
                // bounds-only decoding off so this decode returns pixels.
                options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);
                options.InJustDecodeBounds = false;
                Android.Graphics.Bitmap image = await BitmapFactory.DecodeFileAsync(filePath, options);
                return image;
            }
            catch (System.Exception e)
            {
                Dictionary<string, string> ParameterList = new Dictionary<string, string>();
                ParameterList.Add("source file", "CamActiivty.cs");
                ParameterList.Add("method name", "LoadScaledDownBitmapForDisplayAsync");
                ParameterList.Add("Issue", "While Scale down the captured image for display");
                Insights.Report(e, ParameterList, Xamarin.Insights.Severity.Warning);
                return null;
            }
        }

        /// <summary>
        /// Resizing the bitmap to 360x350.
        /// </summary>
        /// <returns>The resized bitmap.</returns>
        /// <param name="bm">Bm.</param>
        /// <param name="newWidth">New width.</param>
        /// <param name="newHeight">New height.</param>
        /// <param name="imagePath">Image path.</param>
        public Task<string> GetResizedBitmap(Android.Graphics.Bitmap bm, int newWidth, int newHeight, string imagePath)
        {
            // Runs on a thread-pool thread. The awaited result is imagePath on success, or an
            // empty string when storing fails or an exception is reported.
            return Task.Run(() =>
            {
                try
                {
                    int width = bm.Width;
                    int height = bm.Height;
                    // Separate x and y factors stretch the image to exactly newWidth x newHeight,
                    // ignoring its aspect ratio. For example, 500x375 gives 0.72 and about 0.933,
                    // which yields 360x350.
                    float scaleWidth = ((float)newWidth) / width;
                    float scaleHeight = ((float)newHeight) / height;
                    // createa matrix for the manipulation
                    Matrix matrix = new Matrix();
                    // resize the bit map
                    matrix.PostScale(scaleWidth, scaleHeight);
                    // recreate the new Bitmap
                    Android.Graphics.Bitmap resizedBitmap = Android.Graphics.Bitmap.CreateBitmap(bm, 0,
                                  0, width, height, matrix, false);
                    // imagePath is the same path the capture was first written to, so the resized
                    // image is stored there in its place.
                    bool imagestored = Util.StoreImage(resizedBitmap, imagePath);
                    if (imagestored)
                    {
                        return imagePath;
                    }
                    else { return ""; }
                }
                catch (System.Exception e)
                {
                    Dictionary<string, string> ParameterList = new Dictionary<string, string>();
                    ParameterList.Add("source file", "CamActiivty.cs");
                    ParameterList.Add("method name", "GetResizedBitmap");
                    ParameterList.Add("Issue", "While resizing the captured image");
                    Insights.Report(e, ParameterList, Xamarin.Insights.Severity.Warning);
                    return "";
                }
            });
        }

        #region Camera
        /// <summary>
        /// Registered through SetPreviewCallback in flipit; preview frames are ignored.
        /// </summary>
        void Android.Hardware.Camera.IPreviewCallback.OnPreviewFrame(byte[] b, Android.Hardware.Camera c)
        {
        }

        /// <summary>
        /// Passed to TakePicture as the shutter callback and does nothing.
        /// </summary>
        void Android.Hardware.Camera.IShutterCallback.OnShutter()
        {
        }
        #endregion

        #region surfaceview callbacks
        /// <summary>
        /// Opens the camera at camid with the same orientation settings as flipit. The preview
        /// itself starts in SurfaceChanged, which follows surface creation.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            try
            {
                camera = Android.Hardware.Camera.Open(camid);
                Android.Hardware.Camera.Parameters p = camera.GetParameters();
                if (this.Resources.Configuration.Orientation != Android.Content.Res.Orientation.Landscape)
                {
                    p.Set("orientation", "portrait");
                    camera.SetDisplayOrientation(90);
                    p.SetRotation(90);
                }
                else
                {
                    p.Set("orientation", "landscape");
                    camera.SetDisplayOrientation(180);
                    p.SetRotation(180);
                }
                camera.SetParameters(p);
                camera.SetPreviewDisplay(holder);
            }
            catch (System.Exception e)
            {
                // On failure camera may stay null, in which case the capture button ignores taps.
                Toast.MakeText(this, "Camera not available", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Releases the camera when the surface goes away. Because camera is then null, OnDestroy
        /// skips its own release.
        /// </summary>
        public void SurfaceDestroyed(ISurfaceHolder holder)
        {

            if (camera != null)
            {
                camera.StopPreview();
                camera.Release();
                camera = null;
                previewing = false;
            }
        }

        /// <summary>
        /// Stops any running preview, then attaches the camera to the holder and starts the preview
        /// again. An IOException leaves previewing false.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format f, int i, int j)
        {
            if (previewing)
            {
                camera.StopPreview();
                previewing = false;
            }
            if (camera != null)
            {
                try
                {
                    camera.SetPreviewDisplay(holder);
                    camera.StartPreview();
                    previewing = true;

                }
                catch (Java.IO.IOException e)
                {
                    e.PrintStackTrace();
                }
            }
        }
        #endregion
    }
}
