// Stand-in for Mono.Android's Android.Content (Context, Intent, BroadcastReceiver, shared preferences,
// ContentResolver, dialog events), Android.Content.PM (package info, permissions, manifest enums) and
// Android.Content.Res (Resources from the app's Resources folder). Preferences are kept as Android keeps
// them: an XML file per name under DATA/shared_prefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using StandIn;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000, ClearTop = 0x4000000, NewTask = 0x10000000, SingleTop = 0x20000000, NoHistory = 0x40000000,
    }
    public enum FileCreationMode { Private = 0 }
    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// The package and class names are dropped in this stub; Android's ComponentName keeps them
        /// and returns them through PackageName and ClassName.
        /// </summary>
        public ComponentName(string pkg, string cls) { }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";

        internal StandIn.Device Device => StandIn.Device.Current;

        public virtual Context ApplicationContext => Device.Application;
        public virtual string PackageName => Device.PackageName;
        public virtual PackageManager PackageManager => new PackageManager(Device);
        public virtual Resources Resources => Device.Resources;
        public virtual ContentResolver ContentResolver => Device.ContentResolver;
        public virtual Java.IO.File FilesDir => new Java.IO.File(Path.Combine(Device.DataDir, "files"));

        /// <summary>
        /// The mode argument is ignored, and the same file is opened whatever it is.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, [GeneratedEnum] FileCreationMode mode) => Device.Prefs(name);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return Device.SystemService(name, () => new NotificationManager());
                case ConnectivityService: return Device.SystemService(name, () => new Android.Net.ConnectivityManager());
                case TelephonyService: return Device.SystemService(name, () => new Android.Telephony.TelephonyManager());
                case LocationService: return Device.SystemService(name, () => new Android.Locations.LocationManager());
                default: return null;
            }
        }

        public string GetString(int resId) => Resources.GetString(resId);
        public Android.Graphics.Color GetColor(int id) => Resources.GetColor(id);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual void StartActivity(Intent intent) => Device.StartActivity(this, intent, -1);
        public virtual void SendBroadcast(Intent intent) => Device.SendBroadcast(intent);
        public virtual ComponentName StartService(Intent intent) => Device.StartService(intent);
        public virtual Permission CheckSelfPermission(string permission) => Device.Permissions.Check(permission);
    }

    public class ContextWrapper : Context { }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";

        Bundle extras;

        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { ComponentType = type; }
        public Intent(Intent o)
        {
            Action = o.Action; Data = o.Data; Flags = o.Flags; ComponentType = o.ComponentType;
            if (o.extras != null) extras = new Bundle(o.extras);
        }

        /// <summary>The component the intent names (an activity, receiver or service class of the app).</summary>
        internal Type ComponentType { get; set; }
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetClass(Context packageContext, Type type) { ComponentType = type; return this; }

        Bundle E => extras ??= new Bundle();
        public Intent PutExtra(string name, string value) { E.PutString(name, value); return this; }
        public Intent ReplaceExtras(Bundle bundle) { extras = bundle == null ? null : new Bundle(bundle); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);
        public IParcelable GetParcelableExtra(string name) => extras?.GetParcelable(name);

        /// <summary>Same action, data and class (extras are not compared), as Android matches intents.</summary>
        public bool FilterEquals(Intent other) => other != null && other.Action == Action && Equals(other.Data?.ToString(), Data?.ToString())
            && other.ComponentType == ComponentType;

        public override string ToString() => "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "")
            + (Flags != 0 ? "flg=" + Flags + " " : "") + (ComponentType != null ? "cmp=" + ComponentType.Name + " " : "") + "}";
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
    }

    public class ContentValues : Java.Lang.Object { }

    /// <summary>Content providers: inserting into a collection gives the new row's URI.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        int rows;
        internal ContentResolver() { }
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            var id = System.Threading.Interlocked.Increment(ref rows);
            return Android.Net.Uri.Parse(url.ToString().TrimEnd('/') + "/" + id);
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
    public enum Permission { Granted = 0, Denied = -1 }
    [Flags] public enum PackageInfoFlags { }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    /// <summary>Knows the one installed package: the app, from its AndroidManifest.xml.</summary>
    public class PackageManager : Java.Lang.Object
    {
        readonly Device device;
        internal PackageManager(Device device) { this.device = device; }

        /// <summary>
        /// The package name and flags are ignored, and the app's own version is always returned.
        /// Android throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, [GeneratedEnum] PackageInfoFlags flags) => new PackageInfo { VersionName = device.Res.VersionName };
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Portrait = 1, Landscape = 2 }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    /// <summary>The app's resources: strings and colours from Resources/values, drawables from Resources/drawable|mipmap.</summary>
    public class Resources : Java.Lang.Object
    {
        readonly Device device;
        internal Resources(Device device) { this.device = device; }

        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id) => device.Res.String(id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        public Android.Graphics.Color GetColor(int id) => device.Res.Color(id) ?? throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));
        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
            => new Android.Graphics.Drawables.Drawable(id, device.Res.Name("Drawable", id) ?? device.Res.Name("Mipmap", id) ?? throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x")));

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace StandIn
{
    /// <summary>One shared-preferences file, in Android's XML form (DATA/shared_prefs/NAME.xml).</summary>
    sealed class SharedPreferencesFile : Java.Lang.Object, Android.Content.ISharedPreferences
    {
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public SharedPreferencesFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (var e in XDocument.Load(path).Root.Elements())
            {
                var key = (string)e.Attribute("name");
                var v = (string)e.Attribute("value");
                object value = e.Name.LocalName switch
                {
                    "string" => e.Value,
                    "boolean" => bool.Parse(v),
                    "int" => int.Parse(v),
                    _ => null,
                };
                if (key != null && value != null) values[key] = value;
            }
        }

        T Get<T>(string key, T def) { lock (values) return values.TryGetValue(key, out var v) ? (T)v : def; }
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);
        public Android.Content.ISharedPreferencesEditor Edit() => new Editor(this);

        void Apply(bool clear, Dictionary<string, object> changes)
        {
            lock (values)
            {
                if (clear) values.Clear();
                foreach (var kv in changes) { if (kv.Value == null) values.Remove(kv.Key); else values[kv.Key] = kv.Value; }
                var doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("map", values.Select(kv => kv.Value switch
                {
                    string s => new XElement("string", new XAttribute("name", kv.Key), s),
                    bool b => new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b ? "true" : "false")),
                    int i => new XElement("int", new XAttribute("name", kv.Key), new XAttribute("value", i)),
                    _ => null,
                })));
                var tmp = path + ".tmp";
                using (var w = System.Xml.XmlWriter.Create(tmp, new System.Xml.XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false), Indent = true }))
                    doc.Save(w);
                File.Move(tmp, path, true);
            }
        }

        sealed class Editor : Java.Lang.Object, Android.Content.ISharedPreferencesEditor
        {
            readonly SharedPreferencesFile prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            bool clear;
            public Editor(SharedPreferencesFile prefs) { this.prefs = prefs; }
            Android.Content.ISharedPreferencesEditor Put(string key, object value) { lock (changes) changes[key] = value; return this; }
            public Android.Content.ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public Android.Content.ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public Android.Content.ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public Android.Content.ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public Android.Content.ISharedPreferencesEditor Clear() { clear = true; return this; }
            /// <summary>
            /// Commit always returns true here, and a failed write throws out of Apply instead.
            /// Android's commit returns false when the values could not be written to storage.
            /// </summary>
            public bool Commit()
            {
                lock (changes) { prefs.Apply(clear, changes); changes.Clear(); clear = false; }
                return true;
            }
        }
    }
}
