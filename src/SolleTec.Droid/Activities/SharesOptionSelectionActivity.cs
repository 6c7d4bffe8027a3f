/*
 * Lets the user choose how to create secure shares, by camera or by signature, after a server host
 * has been chosen. On create it shows a host dialog that cannot be cancelled by touching outside,
 * unless shares already exist and a mode was set. Choosing the public host or submitting a valid
 * URL stores it and builds the service container through RegisterServices. If shares and a device
 * ID already exist, it then jumps to ScanActivity. Each option button asks AppPermissions for
 * camera permission, then storage permission, and only then opens CamActivity or
 * SignaturePadActivity. Grants come back either through the static PermissionGranted event, keyed
 * by a tag string, or through OnRequestPermissionsResult, keyed by selectedOption.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Xamarin.Controls;
using SharedClient;
using Android.Graphics;
using Android.Views.Animations;
using System.IO;
using AndroidHUD;
using Android.Content;
using Microsoft.Practices.ServiceLocation;
using Java.Lang;
using Exception = System.Exception;
using Uri = Android.Net.Uri;
using Android.Support.V4.App;
using Android.Content.PM;
using ZXing.Mobile;
using System.Collections.Generic;
using Android.Support.V7.App;
using Android.Views;
using System.Security.Cryptography;
using Daldavik.Security.VisualCryptography;
using Xamarin;
using Android.Runtime;
using Autofac;

namespace SolleTec.Droid
{
    [Activity(Label = "SharesOptionSelectionActivity", Theme = "@style/AppTheme")]
    public class SharesOptionSelectionActivity : AppCompatActivity,ActivityCompat.IOnRequestPermissionsResultCallback
    {
        
        ImageButton btnCamera,btnSign;
        View layout;
        /// <summary>
        /// Holds "Camera" or "Signature" for the last button tapped. OnRequestPermissionsResult
        /// reads it because the system callback carries only a request code, not the tag string
        /// used with AppPermissions.
        /// </summary>
        string selectedOption;
       
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The secure flag keeps this window out of screenshots and out of the recent-apps
            // preview.
            Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
            // Window features must be requested before SetContentView, or Android throws.
            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.SharesOption);
             btnCamera = FindViewById<ImageButton>(Resource.Id.btnCamera);
             btnSign =  FindViewById<ImageButton>(Resource.Id.btnSign);
            layout = FindViewById<LinearLayout>(Resource.Id.sharesOptionlayout);
            // The host dialog is skipped only when shares have been generated and a server mode
            // has already been chosen; either flag missing brings it back.
            if (!SharedPrefs.SharesGenerated || !SharedPrefs.IsModeSelected) 
            {
                HostURLDialogBox();
            }
            // AppPermissions is static, so it is pointed at this activity before any permission
            // check runs.
            AppPermissions.Activity = this;
            // Removing the handler before adding it keeps a single subscription on the static
            // event, even if OnCreate runs again for this instance.
            AppPermissions.PermissionGranted -= AppPermissions_PermissionGranted;
            AppPermissions.PermissionGranted += AppPermissions_PermissionGranted;
            btnCamera.Click += BtnCamera_Click;
            btnSign.Click += BtnSign_Click;  
        }

        protected override void OnDestroy()
        {
            // Unsubscribing here stops the static event from calling back into, and holding on to,
            // a destroyed activity.
            AppPermissions.PermissionGranted -= AppPermissions_PermissionGranted;
            base.OnDestroy();
        }

        private void BtnCamera_Click(object sender, EventArgs e)
        {
            // The tag "Camera" is the value AppPermissions_PermissionGranted matches on to chain
            // into the storage check.
            AppPermissions.CheckCameraPermission(layout,"Camera",0);
            selectedOption = "Camera";
         }
        private void BtnSign_Click(object sender, EventArgs e)
        {
            selectedOption = "Signature";
            AppPermissions.CheckCameraPermission(layout, "Signature", 0);
         }

        /// <summary>
        /// Builds the mode dialog with two panes: public or enterprise buttons, and a hidden
        /// enterprise URL form. Every way out of the dialog either stores a host and registers
        /// services, or finishes the activity.
        /// </summary>
        private void HostURLDialogBox()
        {
            
            View view = this.LayoutInflater.Inflate(Resource.Layout.HostURLDialog, null);
            Android.App.AlertDialog builder = new Android.App.AlertDialog.Builder(this).Create();
            builder.SetView(view);
            ///hiding it by sets the parameters cancelable false
            builder.SetCanceledOnTouchOutside(false);
            builder.SetCancelable(false);
            LinearLayout modelayout = view.FindViewById<LinearLayout>(Resource.Id.modeselectionlayout);
            LinearLayout enterpriselayout = view.FindViewById<LinearLayout>(Resource.Id.enterpriseusrlayout);
            var btnenterprise = view.FindViewById<Button>(Resource.Id.btnenterprise);
            // Enterprise mode only swaps the mode buttons for the URL form; nothing is stored
            // until submit.
            btnenterprise.Click += (sender, e) => {
                modelayout.Visibility = ViewStates.Gone;
                enterpriselayout.Visibility = ViewStates.Visible;
            };
            var btnpublic = view.FindViewById<Button>(Resource.Id.btnpublic);
            btnpublic.Click += (sender, e) => {
                // Public mode uses a fixed host URL and needs no input.
                SharedPrefs.HostURL = "https://www.shares-host.example";
                SharedPrefs.IsModeSelected = true;
                builder.Dismiss();
                // The container is rebuilt only after the host URL and mode flag are stored.
                RegisterServices(this);
                // Returning users who already have shares and a device ID go straight to
                // ScanActivity. Otherwise this screen stays open so they can pick camera or
                // signature.
                if (SharedPrefs.SharesGenerated && SharedPrefs.DeviceID != null)
                {
                    StartActivity(typeof(ScanActivity));
                    this.Finish();
                }
                
            };
            
            var submit = view.FindViewById<Button>(Resource.Id.btnsubmit);
            var cancel = view.FindViewById<Button>(Resource.Id.btncancel);
            var edHostURL = view.FindViewById<EditText>(Resource.Id.edtHostURL); edHostURL.RequestFocus();
            cancel.Click += (object sender, EventArgs e) => {
                // Clearing the mode flag means the dialog appears again the next time this
                // activity is created.
                SharedPrefs.IsModeSelected = false;
                builder.Dismiss();
                this.Finish();
            };
            submit.Click += (object b, EventArgs c) =>
            {
                // Android's WebUrl pattern rejects empty or malformed input, which is reported
                // with a toast and leaves the dialog open for another try.
                if (!string.IsNullOrEmpty(edHostURL.Text) && Android.Util.Patterns.WebUrl.Matcher(edHostURL.Text).Matches())
                {
                    string hostURL = edHostURL.Text.Trim().ToLower();

                    /// to remove the '/',if it exists in the HOST URL
                    if (hostURL[hostURL.Length - 1].Equals('/'))
                    {
                        hostURL = hostURL.Remove(hostURL.Length - 1, 1) + " ";
                    }
                    //To check whether the URL starts with https:// or http:// or adding it if does not exist
                    if (!hostURL.StartsWith("http://", StringComparison.Ordinal) && !hostURL.StartsWith("https://", StringComparison.Ordinal))
                    {
                        hostURL = "https://" + hostURL;
                    }
                    // Trim removes the space appended when a trailing slash was cut, along with
                    // any surrounding whitespace.
                    SharedPrefs.HostURL = hostURL.Trim();
                    SharedPrefs.IsModeSelected = true;
                    builder.Dismiss();
                    RegisterServices(this);
                    if (SharedPrefs.SharesGenerated && SharedPrefs.DeviceID != null)
                    {
                        StartActivity(typeof(ScanActivity));
                        this.Finish();
                    }
                }
                else
                {
                    Toast.MakeText(this, "Invalid URL, try again", ToastLength.Short).Show();
                }
            };

            builder.Show();
        }

        /// <summary>
        /// Chains the two permission steps by tag. A camera grant ("Camera" or "Signature")
        /// triggers the matching storage check, and a storage grant ("StorageForCamera" or
        /// "StorageForSignature") opens the capture screen and finishes this one.
        /// </summary>
        private void AppPermissions_PermissionGranted(string permission)
        {
            if (permission.Equals("Camera"))
            {
                AppPermissions.CheckStoragePermission(layout, "StorageForCamera", 0);
            }
            if (permission.Equals("Signature"))
            {
                AppPermissions.CheckStoragePermission(layout, "StorageForSignature", 0);
            }
            if (permission.Equals("StorageForCamera"))
            {
                StartActivity(typeof(CamActivity));
                Finish();
            }
            if (permission.Equals("StorageForSignature"))
            {
                Intent intent = new Intent(this, typeof(SignaturePadActivity));
                // The signature pad is started with ClearTask and NoHistory flags.
                intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask | ActivityFlags.NoHistory);
                StartActivity(intent);
                Finish();
            }
        }
        /// <summary>
        /// Handles system permission results. Code 0 is the camera result and code 2 the storage
        /// result; the follow-up step is chosen from selectedOption.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Android delivers empty result arrays when the permission request is interrupted, so
            // nothing is indexed in that case.
            if (grantResults.Length == 0) return;
            switch (requestCode)
            {
                case 0:


                    if (grantResults[0] == Permission.Granted)
                    {
                        if (selectedOption.Equals("Camera"))
                        {
                            AppPermissions.CheckStoragePermission(layout, "StorageForCamera", 0);
                        }
                        if (selectedOption.Equals("Signature"))
                        {
                            AppPermissions.CheckStoragePermission(layout, "StorageForSignature", 0);
                           
                        }
                    }
                    else if (grantResults[0] == Permission.Denied)
                    {
                        // A false rationale after a denial means the user chose not to be asked
                        // again, so only the settings dialog can help. Otherwise the camera
                        // request is repeated.
                        bool response = ActivityCompat.ShouldShowRequestPermissionRationale(this, permissions[0]);
                        if (!response)
                        {
                            // user denied and we should not display permission explanation.  
                            // ask to change in the system settings  
                            AppPermissions.ShowPermissionInfoDialog(
                                "To capture photos and sacn qr, allow 3DID access to your camera" +
                                ".Please open settings, go to permissions and allow the camera permission.",
                                "Camera");

                        }
                        else
                        {
                            AppPermissions.CheckCameraPermission(layout, "Camera", 0);
                        }
                    }
                    break;

                // Storage result: a denial is handled like the camera case above, and a grant
                // opens the screen matching selectedOption.
                case 2:

                    if (grantResults[0] == Permission.Denied)
                    {
                        bool response = ActivityCompat.ShouldShowRequestPermissionRationale(this, permissions[0]);
                        if (!response)
                        {
                            // user denied and we should not display permission explanation.  
                            // ask to change in the system settings  
                            AppPermissions.ShowPermissionInfoDialog("Storage permissions are needed to save shares files, allow 3DID access to your storage.", "Storage");

                        }
                        else
                        {
                            AppPermissions.CheckStoragePermission(layout, "StorageForCamera", 0);
                        }
                    }
                    else if (grantResults[0] == Permission.Granted)
                    {
                        if (selectedOption.Equals("Camera"))
                        {
                            StartActivity(typeof(CamActivity));
                            Finish();
                        }
                        if (selectedOption.Equals("Signature"))
                        {
                            Intent intent = new Intent(this, typeof(SignaturePadActivity));
                            intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask | ActivityFlags.NoHistory);
                            StartActivity(intent);
                            Finish();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a new Autofac container on each call and stores it in App.Container, then
        /// initializes Insights and push registration with the given context.
        /// </summary>
        internal static void RegisterServices(Context context)
        {

            var builder = new Autofac.ContainerBuilder();
            // SQLite, serialization, crypto and DataLayer are singletons, so every resolve from
            // one container returns the same object.
            builder.RegisterType<SqliteAndroid>().As<ISQLite>().SingleInstance();
          
            // RegisterInstance also shares a single object, so event subscriptions made on the
            // resolved rest service persist between resolves.
            builder.RegisterInstance(new SolleTecRestService()).As<ISolleTecRestService>();
            builder.RegisterInstance(new ImageService()).As<IImageService>();
            builder.RegisterType<SerializationService>().As<ISerializationService>().SingleInstance();
            builder.RegisterType<CryptoService>().As<ICryptoService>().SingleInstance();
            builder.RegisterType<DataLayer>().SingleInstance();
            // The lambda reads App.Container only when the locator is requested, so setting the
            // provider before Build still yields the new container.
            ServiceLocator.SetLocatorProvider(() => new Autofac.Extras.CommonServiceLocator.AutofacServiceLocator(App.Container));
            App.Container = builder.Build();
            // Insights is initialized at most once per process, even though this method can run on
            // every dialog confirmation.
            if (!Insights.IsInitialized)
            {
                Insights.Initialize("YOUR_INSIGHTS_API_KEY", context.ApplicationContext);
            }
            PushHandlerService.Register(context);
        }
    }
}
