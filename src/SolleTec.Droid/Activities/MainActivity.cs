/*
 * Launch screen that shows nothing itself: it blocks screenshots, then opens ScanActivity when
 * shares exist, a device ID is stored and a mode is selected, otherwise
 * SharesOptionSelectionActivity.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Net;
using Android;
using Android.Webkit;
using Android.Content;
using RestSharp;
using AndroidHUD;
using Android.Support.V4.View;
using Android.Views;

namespace SolleTec.Droid
{
    [Activity(Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class MainActivity : Activity
	{
		int count = 1;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			// The Secure flag keeps window content out of screenshots and the recent-apps preview.
			Window.SetFlags(WindowManagerFlags.Secure,WindowManagerFlags.Secure);

			// if pin is enabled show splash screen will be skip
			Util.IsBackgrounded = SharedPrefs.IsPinEnabled ? false : true;

			if(SharedPrefs.SharesGenerated && SharedPrefs.DeviceID != null && SharedPrefs.IsModeSelected)
			{
				StartActivity(typeof(ScanActivity));
				Finish();
			}
			else{
				StartActivity(typeof(SharesOptionSelectionActivity));
				Finish();
			}
		}
	}
}
