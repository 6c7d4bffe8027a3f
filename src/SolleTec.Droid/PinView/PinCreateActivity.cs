/*
 * Pin setup screen. On submit it trims both entries, requires each to be at least four characters
 * and requires them to match. It then stores the pin in SharedPrefs.AppPin and closes. Any failed
 * check shows a toast and keeps the screen open.
 */
using Android.App;
using Android.OS;
using SharedClient;
using System;
using Android.Widget;

namespace SolleTec.Droid
{
    [Activity(Label = "PinViewActivity",ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PinViewActivity : Activity
    {
        Button btnsubmit;
        EditText edpin;
        EditText edrepin;
        const int DIALOG_LOGIN = 1;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.pinview);
            edpin =FindViewById<EditText>(Resource.Id.edpin);
            edrepin =FindViewById<EditText>(Resource.Id.edrepin);
            btnsubmit = FindViewById<Button>(Resource.Id.btnsubmit);
            btnsubmit.Click += (sender,e) => {
                string pin = edpin.Text.Trim();
                string rePin = edrepin.Text.Trim();
                // Length is checked after trimming, so "12 4" counts as four characters but " 123
                // " trims to "123" and is rejected.
                if (pin.Length >= 4)  
                {
                    if (rePin.Length >= 4)
                    {
                        // Only an exact match passes; "1234" and "1243" both clear the length
                        // checks but fail here, and nothing is saved.
                        if (pin != rePin)
                        {
                            pin = "";
                            rePin = "";
                            Toast.MakeText(this, "Pins Do Not Match !! ", ToastLength.Short).Show();
                            return;
                        }
                        SharedPrefs.AppPin = pin;
                        Finish();
                    }
                    else
                    {
                        Toast.MakeText(this, "Pin must be of minimum 4 characters long !!", ToastLength.Short).Show();
                        edrepin.Text = "";
                        edrepin.RequestFocus();
                    }
                }
                else
                {
                    // When the first entry fails, only that field is cleared and focused; the
                    // repeat field keeps its text.
                    Toast.MakeText(this, "Pin must be of minimum 4 characters long !!", ToastLength.Short).Show();
                    edpin.Text = "";
                    edpin.RequestFocus();
                }
                
            };
        }
    }
}
