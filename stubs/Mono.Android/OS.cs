// Stand-in for the smaller parts of Mono.Android: Android.OS (Bundle, Build, Environment, Handler,
// Looper), Android.Util (Log, SparseBooleanArray, Patterns, DisplayMetrics), Android.Text (InputTypes),
// Android.Net (Uri, ConnectivityManager), Android.Locations, Android.Telephony, Android.Provider,
// Android.Media (ExifInterface), Android.Manifest, Android.Preferences. Network, location and phone
// identity come from StandIn.Device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using StandIn;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string Internet = "android.permission.INTERNET";
            public const string Vibrate = "android.permission.VIBRATE";
            public const string WakeLock = "android.permission.WAKE_LOCK";
        }
    }
}

namespace Android.App
{
    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
}

namespace Android.OS
{
    public interface IParcelable { }
    public interface IBinder { }

    public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29 }

    /// <summary>The device's make: an Android 8.0 (API 26) phone.</summary>
    public static class Build
    {
        public static string Brand => "standin";
        public static string Manufacturer => "StandIn";
        public static string Model => "StandIn Phone";
        public static string Device => "standin";
        public static string Product => "standin";
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
            public static string Release => "8.0.0";
            public static string Codename => "REL";
            public static string Incremental => "1";
        }
    }

    public class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle b) { if (b != null) PutAll(b); }

        internal void Put(string key, object value) => map[key] = value;
        T Get<T>(string key, T def) => map.TryGetValue(key, out var v) && v is T t ? t : def;

        public void PutString(string key, string value) => map[key] = value;
        public void PutInt(string key, int value) => map[key] = value;
        public void PutLong(string key, long value) => map[key] = value;
        public void PutBoolean(string key, bool value) => map[key] = value;
        public void PutByteArray(string key, byte[] value) => map[key] = value;
        public void PutParcelable(string key, IParcelable value) => map[key] = value;
        public void PutAll(Bundle b) { foreach (var kv in b.map) map[kv.Key] = kv.Value; }

        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public long GetLong(string key) => Get(key, 0L);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public byte[] GetByteArray(string key) => Get<byte[]>(key, null);
        public IParcelable GetParcelable(string key) => Get<IParcelable>(key, null);
        public Java.Lang.Object Get(string key) => map.TryGetValue(key, out var v) ? Java.Lang.Object.Box(v) : null;

        public ICollection<string> KeySet() => map.Keys.ToList();
        public bool ContainsKey(string key) => map.ContainsKey(key);
        public void Remove(string key) => map.Remove(key);
        public void Clear() => map.Clear();
        public int Size() => map.Count;
        public bool IsEmpty => map.Count == 0;
        public override string ToString() => "Bundle[{" + string.Join(", ", map.Select(kv => kv.Key + "=" + kv.Value)) + "}]";
    }

    /// <summary>External storage: DATA/sdcard.</summary>
    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
        public const string MediaMounted = "mounted";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(StandIn.Device.Current.DataDir, "sdcard"));
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }

    /// <summary>The UI thread's message loop.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        Looper() { }
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => StandIn.Device.Current?.IsUiThread == true ? MainLooper : null;
    }

    /// <summary>Posts work to the UI thread (the only looper here).</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }
        public bool Post(System.Action action) { StandIn.Device.Current.Post(action); return true; }
        public bool PostDelayed(System.Action action, long delayMillis)
        {
            var device = StandIn.Device.Current;
            Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => device.Post(action));
            return true;
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    /// <summary>The log goes to standard error.</summary>
    public static class Log
    {
        static int Write(char level, string tag, string msg) { Console.Error.WriteLine(level + "/" + tag + ": " + msg); return 0; }
        public static int Verbose(string tag, string msg) => Write('V', tag, msg);
        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3f;
        public int DensityDpi { get; set; } = 480;
        public float ScaledDensity { get; set; } = 3f;
    }

    /// <summary>Integer keys to booleans, kept in key order.</summary>
    public class SparseBooleanArray : Java.Lang.Object
    {
        readonly SortedList<int, bool> map = new SortedList<int, bool>();
        public bool Get(int key) => map.TryGetValue(key, out var v) && v;
        public bool Get(int key, bool valueIfKeyNotFound) => map.TryGetValue(key, out var v) ? v : valueIfKeyNotFound;
        public void Put(int key, bool value) => map[key] = value;
        public void Append(int key, bool value) => map[key] = value;
        public void Delete(int key) => map.Remove(key);
        public void Clear() => map.Clear();
        public int Size() => map.Count;
        public int KeyAt(int index) => map.Keys[index];
        public bool ValueAt(int index) => map.Values[index];
        public int IndexOfKey(int key) => map.IndexOfKey(key);
    }

    public static class Patterns
    {
        const string Ip = @"(?:(?:25[0-5]|2[0-4][0-9]|1[0-9]{2}|[1-9]?[0-9])\.){3}(?:25[0-5]|2[0-4][0-9]|1[0-9]{2}|[1-9]?[0-9])";
        const string Label = @"[a-zA-Z0-9\u00A0-\uFFFF](?:[a-zA-Z0-9\u00A0-\uFFFF\-]{0,61}[a-zA-Z0-9\u00A0-\uFFFF])?";
        const string Host = "(?:(?:" + Label + @"\.)+[a-zA-Z\u00A0-\uFFFF]{2,63}|" + Ip + ")";
        const string Scheme = @"(?:[hH][tT][tT][pP][sS]?|[rR][tT][sS][pP])://";
        const string UserChar = @"(?:[a-zA-Z0-9$\-_.+!*'(),;?&=]|%[0-9a-fA-F]{2})";
        const string UserInfo = "(?:" + UserChar + "{1,64}(?::" + UserChar + "{1,25})?@)?";
        /// <summary>A web address: optional scheme (http, https, rtsp) and user info, a host name with a
        /// top-level domain or an IPv4 address, optional port, path, query and fragment.</summary>
        public static Java.Util.Regex.Pattern WebUrl { get; } = Java.Util.Regex.Pattern.Compile(
            "(?:" + Scheme + UserInfo + ")?" + Host + @"(?::\d{1,5})?(?:[/?#][^\s]*)?");
        public static Java.Util.Regex.Pattern EmailAddress { get; } = Java.Util.Regex.Pattern.Compile(
            @"[a-zA-Z0-9+._%\-]{1,256}@[a-zA-Z0-9][a-zA-Z0-9\-]{0,64}(?:\.[a-zA-Z0-9][a-zA-Z0-9\-]{0,25})+");
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        NumberFlagSigned = 0x1000, NumberFlagDecimal = 0x2000, NumberVariationPassword = 0x10,
        TextVariationUri = 0x10, TextVariationEmailAddress = 0x20, TextVariationPersonName = 0x60,
        TextVariationPassword = 0x80, TextVariationVisiblePassword = 0x90, TextVariationWebPassword = 0xe0,
        TextFlagCapCharacters = 0x1000, TextFlagCapWords = 0x2000, TextFlagCapSentences = 0x4000,
        TextFlagMultiLine = 0x20000, TextFlagNoSuggestions = 0x80000,
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : ""));
        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.AbsolutePath : null;
        public override string ToString() => text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }
        public bool IsConnected => true;
        public bool IsAvailable => true;
        public string TypeName => "WIFI";
    }

    /// <summary>One network, switched by the device's `network on|off`.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager() { }
        public NetworkInfo ActiveNetworkInfo => StandIn.Device.Current.NetworkOn ? new NetworkInfo() : null;
    }
}

namespace Android.Locations
{
    public enum Accuracy { NoRequirement = 0, Fine = 1, Coarse = 2, Low = 1, Medium = 2, High = 3 }
    public enum Power { NoRequirement = 0, Low = 1, Medium = 2, High = 3 }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public long Time { get; set; }
    }

    /// <summary>The network provider's last fix is the device's `location LAT LON` (none until it is set).</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string NetworkProvider = "network";
        public const string GpsProvider = "gps";
        internal LocationManager() { }
        public string GetBestProvider(Criteria criteria, bool enabledOnly) => NetworkProvider;
        public IList<string> GetProviders(bool enabledOnly) => new List<string> { NetworkProvider };
        public Location GetLastKnownLocation(string provider)
        {
            var d = StandIn.Device.Current;
            if (d.Latitude == null || d.Longitude == null) return null;
            return new Location(provider) { Latitude = d.Latitude.Value, Longitude = d.Longitude.Value, Time = DateTimeOffset.Now.ToUnixTimeMilliseconds() };
        }
    }
}

namespace Android.Telephony
{
    /// <summary>The phone's identity: fixed numbers of a test device.</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        internal TelephonyManager() { }
        public string DeviceId => "358240051111110";
        public string SubscriberId => "310260000000000";
        public string Line1Number => "+15555215554";
        public string NetworkOperatorName => "StandIn";
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionSettings = "android.settings.SETTINGS";
    }

    public static class MediaStore
    {
        public const string ExtraOutput = "output";
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }
}

namespace Android.Media
{
    public enum Orientation { Undefined = 0, Normal = 1, FlipHorizontal = 2, Rotate180 = 3, FlipVertical = 4, Transpose = 5, Rotate90 = 6, Transverse = 7, Rotate270 = 8 }

    /// <summary>Reads an image file's EXIF orientation.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        readonly string path;
        public ExifInterface(string filename)
        {
            if (!System.IO.File.Exists(filename)) throw new Java.IO.IOException(filename + ": No such file or directory");
            path = filename;
        }
        public int GetAttributeInt(string tag, int defaultValue)
        {
            if (tag != TagOrientation) return defaultValue;
            using var codec = SkiaSharp.SKCodec.Create(path);
            return codec == null ? defaultValue : (int)codec.EncodedOrigin;
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        /// <summary>The preferences named PACKAGE_preferences, as Android names the default ones.</summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
            => context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
    }
}
