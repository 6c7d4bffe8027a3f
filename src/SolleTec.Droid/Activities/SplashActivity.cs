/*
 * Launcher entry that marks its window secure, immediately starts MainActivity and finishes, so
 * the splash theme shows only while the app starts.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;

namespace SolleTec.Droid
{
    [Activity(Theme = "@style/Theme.Splash",ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait,
        MainLauncher = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
            StartActivity(typeof(MainActivity));
            Finish();
        }
    }
}
