/*
 * Shows a full-screen, portrait-locked page that hosts a WebView loading one fixed web address,
 * with zoom controls and JavaScript turned on.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Webkit;
using Android.Views;
using SharedClient;

namespace SolleTec.Droid
{
    [Activity(Label = "InfoActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class InfoActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
            // Window features must be requested before SetContentView, or Android throws.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.InfoActivity);
            WebView webView = FindViewById<WebView>(Resource.Id.dss_webview);

            // Configure related browser settings
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.JavaScriptEnabled = true;
            // A plain WebViewClient keeps link clicks inside this WebView instead of opening an
            // external browser.
            webView.SetWebViewClient(new WebViewClient());
            // Load the URL
            webView.LoadUrl("https://www.authvendor.example");
        }
    }
}
