using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Util;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;

namespace SolleTec.Droid
{
    /// <summary>
    /// Static helper shared by the app. Activity must be set before any member is used, because
    /// TAG, the permission checks and the dialogs all read it.
    /// </summary>
    public class AppPermissions
    {
        /// <summary>
        /// Request codes passed to RequestPermissions. The result returns to the activity's
        /// OnRequestPermissionsResult with the same code, so the codes must stay distinct.
        /// </summary>
        public static readonly int REQUEST_CAMERA = 0;
        public static readonly int REQUEST_MULTIPLE = 1;
        public static readonly int REQUEST_STORAGE = 2;
        /// <summary>
        /// Used as the request code for StartActivityForResult on the settings screen.
        /// </summary>
        const int REQUEST_PERMISSION_SETTING = 3;

        private static Activity _activity;
        public static Activity Activity
        {
            get { return _activity; }
            set { _activity = value; }
        }
        /// <summary>
        /// Read through Activity, so this throws if Activity has not been set.
        /// </summary>
        public static string TAG
        {
            get { return Activity.Resources.GetString(Resource.String.app_permissions); }
        }

        static string[] PERMISSIONS_STORAGE = {
            Manifest.Permission.WriteExternalStorage,
            Manifest.Permission.ReadExternalStorage
        };
        /// <summary>
        /// Raised only by the Check methods, and only when the permission is already held. A grant
        /// made later in the system dialog does not raise it from this class.
        /// </summary>
        public static event OnPermissionsGranted PermissionGranted;

        public static void CheckCameraPermission(View layout, string action, int vaporTime= 0)
        {
            // Check if the Camera permission has been granted
            Log.Info(TAG, "Show camera button pressed. Checking permission.");
            if (ContextCompat.CheckSelfPermission(Activity, Manifest.Permission.Camera) != (int)Permission.Granted)
            {
                // Camera permission is not granted. If necessary display rationale & request.
                RequestCameraPermission(layout);
            }
            else
            {
                // Camera permissions is already available, show the camera preview.
                Log.Info(TAG, "CAMERA permission has already been granted. Displaying camera preview.");
                // The event is null when nothing has subscribed.
                if (PermissionGranted != null)
                {
                    PermissionGranted(action);
                }
            }
        }

        /// <summary>
        /// Requests the Camera permission.
        /// If the permission has been denied previously, a SnackBar will prompt the user to grant the
        /// permission, otherwise it is requested directly.
        /// </summary>
        private static void RequestCameraPermission(View layout)
        {
            Log.Info(TAG, "CAMERA permission has NOT been granted. Requesting permission.");

            // BEGIN_INCLUDE(camera_permission_request)
            if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity,
                    Manifest.Permission.Camera))
            {
                // Provide an additional rationale to the user if the permission was not granted
                // and the user would benefit from additional context for the use of the permission.
                // For example if the user has previously denied the permission.
                Log.Info(TAG, "Displaying camera permission rationale to provide additional context.");


                // An indefinite Snackbar stays until dismissed, so the request is sent only when
                // the user taps OK.
                Snackbar Sanckbar = Snackbar.Make(layout, Resource.String.permission_camera_rationale,
                        Snackbar.LengthIndefinite);
                Sanckbar.SetActionTextColor(ContextCompat.GetColor(Activity, Resource.Color.secondaryColor));
                // Get the Snackbar text Add Color to the text
                var SnackbarText = Sanckbar.View.FindViewById<TextView>(Resource.Id.snackbar_text);
                SnackbarText.SetTextColor(global::Android.Graphics.Color.White);
                var SnackbarView = Sanckbar.View;
                SnackbarView.SetBackgroundColor(global::Android.Graphics.Color.Gray);
                Sanckbar.SetAction(Resource.String.ok, new Action<View>(delegate (View obj) {
                    ActivityCompat.RequestPermissions(Activity,
                        new String[] { Manifest.Permission.Camera }, REQUEST_CAMERA);
                })).Show();

                // The permission request is deferred to the Snackbar action, so it must not also
                // be made directly here.
                return;
            }
            else
            {
                // Camera permission has not been granted yet. Request it directly.
                ActivityCompat.RequestPermissions(Activity,
                        new String[] { Manifest.Permission.Camera }, REQUEST_CAMERA);
            }
            // END_INCLUDE(camera_permission_request)
        }

        public static void CheckStoragePermission(View layout, string action, int vaporTime = 0)
        {
            // Check if the Storage permission has been granted
            Log.Info(TAG, "Checking permission.");
            // Storage counts as granted only when both write and read are held.
            if (!HasPermissions(PERMISSIONS_STORAGE))
            {
                // Storage permission is not granted. If necessary display rationale & request.
                RequestStoragePermission(layout);
            }
            else
            {
                // Storage permissions are already available.
                Log.Info(TAG, "STORAGE permission has already been granted.");
                if (PermissionGranted != null)
                {
                    PermissionGranted(action);
                }
            }
        }

        private static void RequestStoragePermission(View layout)
        {
            Log.Info(TAG, "Storage permission has NOT been granted. Requesting permission.");

            // Shows the rationale if either storage permission was denied before.
            if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity,
                    Manifest.Permission.WriteExternalStorage) || ActivityCompat.ShouldShowRequestPermissionRationale(Activity,
                    Manifest.Permission.ReadExternalStorage))
            {
                // Provide an additional rationale to the user if the permission was not granted
                // and the user would benefit from additional context for the use of the permission.
                // For example if the user has previously denied the permission.
                Log.Info(TAG, "storage permission rationale to provide additional context.");

                Snackbar Sanckbar = Snackbar.Make(layout, Resource.String.permission_storage_rationale,
                       Snackbar.LengthIndefinite);
                Sanckbar.SetActionTextColor(ContextCompat.GetColor(Activity, Resource.Color.secondaryColor));
                // Get the Snackbar text Add Color to the text
                var SnackbarText = Sanckbar.View.FindViewById<TextView>(Resource.Id.snackbar_text);
                SnackbarText.SetTextColor(global::Android.Graphics.Color.White);
                var SnackbarView = Sanckbar.View;
                SnackbarView.SetBackgroundColor(global::Android.Graphics.Color.Gray);
                Sanckbar.SetAction(Resource.String.ok, new Action<View>(delegate (View obj) {
                    ActivityCompat.RequestPermissions(Activity, PERMISSIONS_STORAGE, REQUEST_STORAGE);
                })).Show();
            }
            else
            {
                // Storage permission has not been granted yet. Request it directly.
                ActivityCompat.RequestPermissions(Activity, PERMISSIONS_STORAGE, REQUEST_STORAGE);
            }
        }

        /// <summary>
        /// Stops at the first permission not granted. An empty array returns true.
        /// </summary>
        public static bool HasPermissions(string[] permissions)
        {
            foreach (var permission in permissions)
            {
                if (ContextCompat.CheckSelfPermission(Activity, permission) != (int)Permission.Granted)
                {
                    return false;
                }
            }
            return true;
        }
        public static void ShowPermissionInfoDialog(string message, string action)
        {
            // Dialog with two buttons: "Settings" opens the application settings screen
            // so the user can change the permission manually.
            var builder = new Android.App.AlertDialog.Builder(Activity, Resource.Style.AlertDialogTheme);
            builder.SetMessage(message);

            builder.SetPositiveButton("Settings", (s, ex) =>
            {
                var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                // The "package" scheme with this app's package name opens this app's own details
                // page.
                var uri = Android.Net.Uri.FromParts("package", Activity.PackageName, null);
                intent.SetData(uri);
                Activity.StartActivityForResult(intent, REQUEST_PERMISSION_SETTING);
            });
            builder.SetNegativeButton("NoT Now", (s, ex) =>
            {
                // Tapping the button already closes the dialog, so nothing else is needed.
                return;
            });
            
            // The user must choose one of the two buttons. Back or tapping outside does not close
            // the dialog.
            builder.SetCancelable(false);
            var dilaog = builder.Create();
            dilaog.Show();
            DisplayMetrics metrics = Activity.Resources.DisplayMetrics;
            int width = metrics.WidthPixels;
            // -1 is MatchParent and -2 is WrapContent, giving full width and height sized to the
            // content. It is applied after Show so that it acts on the shown window.
            dilaog.Window.SetLayout(-1, -2);

        }
    }
}
