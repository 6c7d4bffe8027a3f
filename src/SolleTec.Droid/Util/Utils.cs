/*
 * Static helpers shared by the Android screens: device identifiers, network and location lookups,
 * a share-based captcha codec, image download and storage, and a move animation. Most getters read
 * system services through the static context, so a screen must assign Util.context first;
 * ValidateQRActivity does this in OnCreate. Several values are kept in static fields between
 * calls, and the location getters fall back to the last value they read. QRShareClicked lets one
 * component hand a bitmap to whatever has subscribed.
 */
using SharedClient;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Telephony;
using System.Net.NetworkInformation;
using Android.Content;
using System.Net;
using Android.Net;
using Android.Locations;
using Android.Util;
using Android.Graphics;
using System.IO;
using Android.App;
using Daldavik.Security.VisualCryptography;
using ZXing;
using Android.Graphics.Drawables;
using System.Net.Http;
using Newtonsoft.Json;
using Android.Hardware;
using Android.Provider;
using System.Text;
using Xamarin;
using Android.Preferences;
using Android.Views.Animations;

namespace SolleTec.Droid
{
    public static class Util
    {
        public delegate void OnQRShareClicked(Android.Graphics.Bitmap bitmap);
        public static event OnQRShareClicked QRShareClicked;

        /// <summary>
        /// With no subscriber the call does nothing; otherwise every attached handler receives bmp.
        /// </summary>
        public static void ShareQR(Android.Graphics.Bitmap bmp)
        {
            if (QRShareClicked != null)
            {
                QRShareClicked(bmp);
            }
        }
        public const string SenderID = "YOUR_GCM_SENDER_ID";
        public static string ScannedQrData;
        static Android.Telephony.TelephonyManager telephony;
        static Android.Content.Context _context;
        static string _clientIpAddress;
        static string _serverIpAddress;
        static string _clientBrowser;
        static string _serverDomain;
        public static NotificationManager notificationManager;
        static string _imei;
        static string _imsi;
        static string _ip;
        static double _latitude;
        static double _longitude;
        public static Android.Content.Context context
        {
            get
            {
                return _context;
            }
            set
            {
                if (_context != value)
                {
                    _context = value;
                }
            }
        }

        public static string Imei
        {
            get
            {
                // The device id is read anew on every access, unlike Imsi.
                telephony = (Android.Telephony.TelephonyManager)context.GetSystemService(Context.TelephonyService);
                _imei = telephony.DeviceId;
                return _imei;
            }
        }


        public static string Imsi
        {
            get
            {
                telephony = (Android.Telephony.TelephonyManager)context.GetSystemService(Context.TelephonyService);
                // Cached after the first non-null read; a null SubscriberId leaves the cache
                // empty, so the next access asks again.
                if (_imsi == null)
                {
                    _imsi = telephony.SubscriberId;
                }
                return _imsi;
            }
        }

        /// <summary>
        /// Plain flag with no side effects; nothing in this class sets it.
        /// </summary>
        static bool _isBackgrounded;
        public static bool IsBackgrounded
        {
            get
            {
                return _isBackgrounded;
            }
            set
            {
                _isBackgrounded = value;
            }
        }

        public static string IpAddress
        {
            get
            {
                // Resolves the local host name and keeps the last address in the list, whatever
                // its family. With an empty list the previous value is returned, which starts as
                // null.
                System.Net.IPAddress[] ipAdd = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
                foreach (var ip in ipAdd)
                {
                    _ip = ip.ToString();
                }
                return _ip;
            }
        }

        public static bool IsNetworkAvailable
        {
            get
            {
                // True only when an active network exists and reports connected; no active network
                // gives false instead of throwing.
                var ConnectivityManager = (Android.Net.ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
                var ActiveConnection = ConnectivityManager.ActiveNetworkInfo;
                return ((ActiveConnection != null) && ActiveConnection.IsConnected);
            }
        }

        public static double Latitude
        {
            get
            {
                // Picks the best enabled provider for coarse accuracy at medium power and uses
                // only its last known fix, so no new location is requested.
                try
                {
                    LocationManager locationManager = (LocationManager)_context.GetSystemService(Context.LocationService);
                    Criteria criteria = new Criteria();
                    criteria.Accuracy = Android.Locations.Accuracy.Coarse;
                    criteria.PowerRequirement = Android.Locations.Power.Medium;
                    string bestProvider = locationManager.GetBestProvider(criteria, true);
                    if (bestProvider != null)
                    {
                        Android.Locations.Location location = locationManager.GetLastKnownLocation(bestProvider);
                        if (location != null)
                            _latitude = location.Latitude;

                    }
                    else
                    {
                        Console.WriteLine("Location:No Location providers available");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Latitude Exception", ex.ToString());
                }
                // With no provider, no stored fix or an exception, the last successful value is
                // returned again; before any success that value is 0.0.
                return _latitude;
            }
        }

        /// <summary>
        /// Same lookup as Latitude but with its own cache, so the two values can come from
        /// different fixes if one read fails.
        /// </summary>
        public static double Longitude
        {
            get
            {
                try
                {
                    LocationManager locationManager = (LocationManager)_context.GetSystemService(Context.LocationService);
                    Criteria criteria = new Criteria();
                    criteria.Accuracy = Android.Locations.Accuracy.Coarse;
                    criteria.PowerRequirement = Android.Locations.Power.Medium;
                    string bestProvider = locationManager.GetBestProvider(criteria, true);
                    if (bestProvider != null)
                    {
                        Android.Locations.Location location = locationManager.GetLastKnownLocation(bestProvider);
                        if (location != null)
                            _longitude = location.Longitude;

                    }
                    else
                    {
                        Console.WriteLine("Location:No Location providers available");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Longitude Exception", ex.ToString());
                }
                return _longitude;
            }
        }

        /// <summary>
        /// Builds a captcha string from the first three bytes of data, which must hold at least
        /// three bytes; extra bytes are ignored. VCBinary splits them into two shares keyed by the
        /// Base32-decoded SharedPrefs.DeviceID. Share 0 is copied to offset 0 and share 1 to offset
        /// 3 of a six-byte buffer, which is returned Base32-encoded.
        /// </summary>
        public static string EncodeCaptcha(byte[] data)
        {
            VCBinary vcb = new VCBinary(52);
            byte[] finalOut = new byte[3];
            for (var j = 0; j < 3; j++)
            {
                finalOut[j] = data[j];
            }
            byte[] bCaptcha = new byte[6];
            byte[][] share = new byte[2][];
            share = vcb.CreateShares(finalOut, 2, Base32.FromBase32String(SharedPrefs.DeviceID));
            share[0].CopyTo(bCaptcha, 0);
            share[1].CopyTo(bCaptcha, 3);
            return Base32.ToBase32String(bCaptcha);
        }
        /// <summary>
        /// Reverses EncodeCaptcha, but the key is passed in here rather than read from SharedPrefs.
        /// The decoded bytes are split into two equal halves; for example, six bytes give share 0
        /// from bytes 0 to 2 and share 1 from bytes 3 to 5, which VCBinary joins with deviceID.
        /// </summary>
        public static byte[] DecodeCaptcha(string enCaptha, byte[] deviceID)
        {
            VCBinary vcb = new VCBinary(52);
            byte[] bCaptcha = Base32.FromBase32String(enCaptha);
            byte[][] share = new byte[2][];
            share[0] = new byte[bCaptcha.Length / 2];
            share[1] = new byte[bCaptcha.Length / 2];
            for (var j = 0; j < bCaptcha.Length / 2; j++)
            {
                share[0][j] = bCaptcha[j];
            }
            for (var j = bCaptcha.Length / 2; j < bCaptcha.Length; j++)
            {
                share[1][j - bCaptcha.Length / 2] = bCaptcha[j];
            }
            return vcb.JoinShares(share, deviceID);
        }

        public static String DeviceVersion
        {
            get
            {
                string deviceversion = Android.OS.Build.VERSION.Release;
                string name = "Android:" + deviceversion;
                return name;
            }
        }

        /// <summary>
        /// Downloads on a thread-pool task so callers can await it off the UI thread. Empty data,
        /// undecodable bytes or any download error yield a null bitmap instead of an exception.
        /// </summary>
        public static Task<Bitmap> GetImageBitmapFromUrl(string url)
        {
            return Task.Run(() =>
            {
                Bitmap imageBitmap = null;
                try
                {
                    using (var webClient = new WebClient())
                    {
                        var data = webClient.DownloadData(url);
                        if (data != null && data.Length > 0)
                        {
                            imageBitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exceptioon at downloading the shares images:" + ex.Message);
                }
                return imageBitmap;
            });
        }

        /// <summary>
        /// Writes the bitmap as PNG and replaces any existing file at filePath, returning true on
        /// success. On any exception it reports to Insights as a warning, logs the message and
        /// returns false.
        /// </summary>
        public static bool StoreImage(Bitmap imageData, String filePath)
        {
            var file = new Java.IO.File(filePath);
            try
            {
                using (var fs = new FileStream(file.AbsolutePath, FileMode.Create))
                {
                    imageData.Compress(Bitmap.CompressFormat.Png, 100, fs);
                }
                return true;
            }
            catch (Exception e)
            {
                if (e != null)
                {
                    Insights.Report(e, new Dictionary<String, String> {
    { "source file","CamActiivty.cs"},{"method name","StoreImage" },{ "Issue","While saving image"}       },
    Insights.Severity.Warning);
                }
                System.Console.Write(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes sure an Edhan folder exists under external storage and returns the full path of
        /// sharedQr.png inside it. The file itself is not created here; a writer such as StoreImage
        /// must create it.
        /// </summary>
        public static string CreateLocalQRPath()
        {
            var sdcardDir = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "/Edhan/");
            var filedir = new Java.IO.File(sdcardDir.AbsolutePath);
            if (!filedir.Exists())
            {
                filedir.Mkdirs();
            }
            var file = new Java.IO.File(filedir, "sharedQr.png");
            return file.AbsolutePath;

        }

        /// <summary>
        /// Builds a one-second translation that stays at its end position, because FillAfter
        /// together with FillEnabled keeps the final transform applied after it finishes.
        /// </summary>
        public static Android.Views.Animations.TranslateAnimation TranslateView(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta)
        {
            Android.Views.Animations.TranslateAnimation Translate_anim = new Android.Views.Animations.TranslateAnimation(fromXDelta, toXDelta, fromYDelta, toYDelta);
            Translate_anim.Duration = 1000;
            Translate_anim.FillAfter = true;
            Translate_anim.FillEnabled = true;
            return Translate_anim;
        }
    }
}
