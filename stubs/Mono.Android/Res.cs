// Stand-in for the Android resource system the app's Resources folder feeds (aapt and the framework's
// inflater): resource IDs are read by reflection from the app assembly's Resource class
// (Resource.Designer.cs), layouts and menus from Resources/layout|menu/NAME.xml, strings and colours
// from Resources/values, the package name, version and permissions from Properties/AndroidManifest.xml.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Util
{
    /// <summary>The attributes of a view's XML element.</summary>
    public interface IAttributeSet { }
}

namespace StandIn
{
    sealed class AppResources
    {
        public const string AndroidNs = "http://schemas.android.com/apk/res/android";
        public readonly string ResDir;
        public string PackageName = "com.app";
        public string VersionName = "1.0";
        public readonly HashSet<string> Permissions = new HashSet<string>();
        readonly Dictionary<string, Dictionary<string, int>> byName = new Dictionary<string, Dictionary<string, int>>();
        readonly Dictionary<string, Dictionary<int, string>> byId = new Dictionary<string, Dictionary<int, string>>();
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        readonly Dictionary<string, string> colors = new Dictionary<string, string>();
        readonly ConcurrentDictionary<string, XDocument> xml = new ConcurrentDictionary<string, XDocument>();

        public AppResources(Assembly app, string resDir)
        {
            ResDir = resDir ?? Path.Combine(AppContext.BaseDirectory, "Resources");
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            if (resource != null)
                foreach (var kind in resource.GetNestedTypes())
                {
                    var names = byName[kind.Name] = new Dictionary<string, int>();
                    var ids = byId[kind.Name] = new Dictionary<int, string>();
                    foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var v = (int)f.GetValue(null);
                        names[f.Name] = v;
                        ids.TryAdd(v, f.Name);
                    }
                }
            var values = Path.Combine(ResDir, "values");
            if (Directory.Exists(values))
                foreach (var file in Directory.GetFiles(values, "*.xml"))
                    foreach (var e in XDocument.Load(file).Root.Elements())
                    {
                        var name = (string)e.Attribute("name");
                        if (name == null) continue;
                        // Only the \' and \n escapes are undone, so other escapes, quoting and
                        // markup that aapt would process stay as written.
                        if (e.Name.LocalName == "string") strings[name] = e.Value.Replace("\\'", "'").Replace("\\n", "\n");
                        else if (e.Name.LocalName == "color") colors[name] = e.Value.Trim();
                    }
            var manifest = Path.Combine(ResDir, "..", "Properties", "AndroidManifest.xml");
            if (File.Exists(manifest))
            {
                var root = XDocument.Load(manifest).Root;
                XNamespace a = AndroidNs;
                PackageName = (string)root.Attribute("package") ?? PackageName;
                VersionName = (string)root.Attribute(a + "versionName") ?? VersionName;
                foreach (var p in root.Elements("uses-permission")) Permissions.Add((string)p.Attribute(a + "name"));
            }
        }

        public Dictionary<string, int> Ids => byName.TryGetValue("Id", out var d) ? d : new Dictionary<string, int>();
        public string Name(string kind, int id) => byId.TryGetValue(kind, out var d) && d.TryGetValue(id, out var n) ? n : null;
        public int? Lookup(string kind, string name) => byName.TryGetValue(kind, out var d) && d.TryGetValue(name, out var v) ? v : (int?)null;

        /// <summary>A library's own view id (aapt merges those into the app's ids): the app's when it has
        /// the name, else a new number kept from now on.</summary>
        public int LibraryId(string name)
        {
            lock (byName)
            {
                if (Lookup("Id", name) is int v) return v;
                if (!byName.ContainsKey("Id")) { byName["Id"] = new Dictionary<string, int>(); byId["Id"] = new Dictionary<int, string>(); }
                int id = byId["Id"].Keys.DefaultIfEmpty(0x7f0a0000).Max() + 1;
                byName["Id"][name] = id; byId["Id"][id] = name;
                return id;
            }
        }

        public string String(int id) => Name("String", id) is string n && strings.TryGetValue(n, out var s) ? s : null;
        public Android.Graphics.Color? Color(int id) => Name("Color", id) is string n && colors.TryGetValue(n, out var c) ? Android.Graphics.Color.ParseColor(c) : (Android.Graphics.Color?)null;

        public XDocument Xml(string folder, string kind, int id)
        {
            var name = Name(kind, id) ?? throw new Android.Content.Res.Resources.NotFoundException(kind + " resource ID #0x" + id.ToString("x"));
            return xml.GetOrAdd(folder + "/" + name, _ =>
            {
                var path = Path.Combine(ResDir, folder, name + ".xml");
                if (!File.Exists(path)) throw new Android.Content.Res.Resources.NotFoundException("no file " + path);
                return XDocument.Load(path);
            });
        }

        /// <summary>The image file of a drawable or mipmap resource.</summary>
        public string ImagePath(int id)
        {
            foreach (var (kind, folder) in new[] { ("Drawable", "drawable"), ("Mipmap", "mipmap") })
                if (Name(kind, id) is string n)
                    foreach (var ext in new[] { ".png", ".jpg", ".webp" })
                    {
                        var p = Path.Combine(ResDir, folder, n + ext);
                        if (File.Exists(p)) return p;
                    }
            return null;
        }

        /// <summary>The id value of @+id/x.</summary>
        public int IdOf(string value)
        {
            var name = value.Substring(value.IndexOf('/') + 1);
            if (Lookup("Id", name) is int v) return v;
            Console.Error.WriteLine("[device] id " + name + " is not in the Resource class");
            return View.NoId;
        }
    }

    /// <summary>
    /// Carries no attributes, so a view built through it can read nothing from its XML element,
    /// unlike Android's AttributeSet.
    /// </summary>
    sealed class XmlAttributes : Java.Lang.Object, Android.Util.IAttributeSet { }

    /// <summary>The framework's layout inflater: XML elements become views, their android: attributes set.</summary>
    static class Inflater
    {
        static readonly XNamespace A = AppResources.AndroidNs;
        static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();

        public static View Inflate(Context context, int layout, ViewGroup root, bool attach)
        {
            var res = Device.Current.Res;
            var view = Build(context, res.Xml("layout", "Layout", layout).Root, null, res);
            // Without attach the root is not used, whereas Android still takes the new view's
            // layout parameters from it.
            if (root != null && attach) { root.AddView(view); return root; }
            return view;
        }

        static View Build(Context context, XElement e, ViewGroup parent, AppResources res)
        {
            var name = e.Name.LocalName;
            // Tags with no matching View type fail here, including include, merge and fragment,
            // which Android's inflater handles itself.
            var type = Resolve(name) ?? throw new InflateException("Binary XML file: Error inflating class " + name);
            var attrs = new XmlAttributes();
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) });
            var view = ctor != null ? (View)ctor.Invoke(new object[] { context, attrs })
                : (View)(type.GetConstructor(new[] { typeof(Context) }) ?? throw new InflateException("no constructor (Context, IAttributeSet) on " + name)).Invoke(new object[] { context });
            Apply(view, e, res);
            parent?.AddView(view);
            if (view is ViewGroup g) foreach (var c in e.Elements()) Build(context, c, g, res);
            return view;
        }

        static Type Resolve(string name) => types.GetOrAdd(name, n =>
        {
            if (!n.Contains('.'))
                foreach (var ns in new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." })
                    if (typeof(View).Assembly.GetType(ns + n) is Type t && typeof(View).IsAssignableFrom(t)) return t;
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(t => t != null); } })
                .FirstOrDefault(t => string.Equals(t.FullName, n, StringComparison.OrdinalIgnoreCase) && typeof(View).IsAssignableFrom(t));
        });

        static void Apply(View view, XElement e, AppResources res)
        {
            // Only the attributes below are applied and each value is taken literally, so text
            // such as @string/name shows as written, invisible is ignored and size, layout and
            // style attributes are dropped, where Android resolves references and applies them
            // all.
            string Attr(string n) => (string)e.Attribute(A + n);
            if (Attr("id") is string id) view.Id = res.IdOf(id);
            if (Attr("visibility") == "gone") view.Visibility = ViewStates.Gone;
            if (Attr("contentDescription") is string cd) view.ContentDescription = cd;
            if (view is TextView tv)
            {
                if (Attr("text") is string text) tv.Text = text;
                if (Attr("hint") is string hint) tv.Hint = hint;
                if (Attr("inputType") == "numberPassword") tv.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberVariationPassword;
            }
        }

        public static void InflateMenu(Context context, int menuRes, IMenu menu)
        {
            var res = Device.Current.Res;
            // Descendants gathers the items of nested menus into this one menu with group and
            // order 0, where Android builds submenus for them.
            foreach (var item in res.Xml("menu", "Menu", menuRes).Root.Descendants("item"))
            {
                var id = (string)item.Attribute(A + "id");
                menu.Add(0, id == null ? View.NoId : res.IdOf(id), 0, (string)item.Attribute(A + "title"));
            }
        }
    }
}
