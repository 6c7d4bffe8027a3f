// Stand-in for the smaller parts of Mono.Android: Android.OS (Bundle, Build, Environment),
// Android.Util (Log, SparseBooleanArray, Patterns, DisplayMetrics), Android.Text (InputTypes),
// Android.Net (Uri, ConnectivityManager), Android.Locations, Android.Telephony, Android.Provider,
// Android.Media (ExifInterface), Android.Manifest, Android.Preferences. Network, location and phone
// identity come from StandIn.Device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string Vibrate = "android.permission.VIBRATE";
        }
    }
}

namespace Android.App
{
    public enum StartCommandResult { Sticky = 1, NotSticky = 2 }
    [Flags] public enum StartCommandFlags { }
}

namespace Android.OS
{
    public interface IParcelable { }

    public enum BuildVersionCodes { O = 26 }

    /// <summary>The device's make: an Android 8.0 (API 26) phone.</summary>
    public static class Build
    {
        /// <summary>
        /// Brand is a fixed value here, where Android reports the maker of the running device, and
        /// SdkInt and Release below always name Android 8.0.
        /// </summary>
        public static string Brand => "standin";
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
            public static string Release => "8.0.0";
            public static string Codename => "REL";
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
        public void PutBoolean(string key, bool value) => map[key] = value;
        public void PutByteArray(string key, byte[] value) => map[key] = value;
        public void PutParcelable(string key, IParcelable value) => map[key] = value;
        public void PutAll(Bundle b) { foreach (var kv in b.map) map[kv.Key] = kv.Value; }

        public string GetString(string key) => Get<string>(key, null);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public byte[] GetByteArray(string key) => Get<byte[]>(key, null);
        public IParcelable GetParcelable(string key) => Get<IParcelable>(key, null);

        public ICollection<string> KeySet() => map.Keys.ToList();
        public override string ToString() => "Bundle[{" + string.Join(", ", map.Select(kv => kv.Key + "=" + kv.Value)) + "}]";
    }

    /// <summary>External storage: DATA/sdcard.</summary>
    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(StandIn.Device.Current.DataDir, "sdcard"));
    }

}

namespace Android.Util
{
    public enum ComplexUnitType { Sp = 2 }

    /// <summary>The log goes to standard error.</summary>
    public static class Log
    {
        /// <summary>
        /// Each line goes to standard error as level letter, tag and message, and every call
        /// returns 0, where Android writes to logcat and returns the number of bytes written.
        /// </summary>
        static int Write(char level, string tag, string msg) { Console.Error.WriteLine(level + "/" + tag + ": " + msg); return 0; }
        public static int Verbose(string tag, string msg) => Write('V', tag, msg);
        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// A new DisplayMetrics starts at 1080 by 1920 here, where Android's constructor leaves
        /// every field zero.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }

    /// <summary>Integer keys to booleans, kept in key order.</summary>
    public class SparseBooleanArray : Java.Lang.Object
    {
        readonly SortedList<int, bool> map = new SortedList<int, bool>();
        public bool Get(int key) => map.TryGetValue(key, out var v) && v;
        public void Put(int key, bool value) => map[key] = value;
        public void Delete(int key) => map.Remove(key);
        public int Size() => map.Count;
        public int KeyAt(int index) => map.Keys[index];
        public bool ValueAt(int index) => map.Values[index];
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
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3,
        NumberFlagDecimal = 0x2000, NumberVariationPassword = 0x10,
        TextVariationUri = 0x10, TextVariationEmailAddress = 0x20,
        TextVariationPassword = 0x80, TextVariationVisiblePassword = 0x90,
        TextFlagCapSentences = 0x4000, TextFlagMultiLine = 0x20000,
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        /// <summary>
        /// The parts are joined exactly as given, unlike Android, which encodes the scheme-specific
        /// part and fragment when the URI is turned into text.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : ""));
        public override string ToString() => text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }
        /// <summary>
        /// Always true.
        /// </summary>
        public bool IsConnected => true;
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
    public enum Accuracy { Coarse = 2 }
    public enum Power { Medium = 2 }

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
    }

    /// <summary>The network provider's last fix is the device's `location LAT LON` (none until it is set).</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string NetworkProvider = "network";
        internal LocationManager() { }
        /// <summary>
        /// The criteria and enabledOnly are ignored and the network provider is always returned,
        /// where Android may return another provider or null.
        /// </summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly) => NetworkProvider;
        public Location GetLastKnownLocation(string provider)
        {
            var d = StandIn.Device.Current;
            if (d.Latitude == null || d.Longitude == null) return null;
            return new Location(provider) { Latitude = d.Latitude.Value, Longitude = d.Longitude.Value };
        }
    }
}

namespace Android.Telephony
{
    /// <summary>The phone's identity: fixed numbers of a test device.</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        internal TelephonyManager() { }
        /// <summary>
        /// Fixed numbers with no permission check, where Android 8.0 throws SecurityException to a
        /// caller without READ_PHONE_STATE.
        /// </summary>
        public string DeviceId => "358240051111110";
        public string SubscriberId => "310260000000000";
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }

    public static class MediaStore
    {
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
    public enum Orientation { Normal = 1, Rotate180 = 3, Rotate90 = 6, Rotate270 = 8 }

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
            // SkiaSharp reports top-left (1) for an image with no orientation tag, so this gives 1
            // there rather than defaultValue as Android does, and every tag other than orientation
            // gives defaultValue.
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
