/*
 * Shows one switch bound to SharedPrefs.IsPinEnabled: its state is read once when the screen
 * opens, and each toggle saves it at once; switching it on also opens the PIN screen.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace SolleTec.Droid
{
    [Activity(Label = "Settings", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SettingsActivity : Activity
    {
        Switch switchPin;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.Settings);
            switchPin = FindViewById<Switch>(Resource.Id.switchPin);
            // The saved state is set before the handler is attached, so opening the screen neither
            // writes it back nor starts the PIN screen.
            switchPin.Checked = SharedPrefs.IsPinEnabled;
            switchPin.CheckedChange += (sender, e) =>
            {
                SharedPrefs.IsPinEnabled = e.IsChecked;
                // a PIN is asked before approve, deny and delete once it is set
                if (e.IsChecked)
                {
                    StartActivity(typeof(PinViewActivity));
                }
            };
        }
    }
}
