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
    /// <summary>The attributes of a view's XML element (android: prefix left off).</summary>
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string name);
    }
}

namespace StandIn
{
    sealed class AppResources
    {
        public const string AndroidNs = "http://schemas.android.com/apk/res/android";
        public readonly string ResDir;
        public string PackageName = "com.app";
        public string VersionName = "1.0";
        public int VersionCode = 1;
        public readonly HashSet<string> Permissions = new HashSet<string>();
        readonly Dictionary<string, Dictionary<string, int>> byName = new Dictionary<string, Dictionary<string, int>>();
        readonly Dictionary<string, Dictionary<int, string>> byId = new Dictionary<string, Dictionary<int, string>>();
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        readonly Dictionary<string, string> colors = new Dictionary<string, string>();
        readonly ConcurrentDictionary<string, XDocument> xml = new ConcurrentDictionary<string, XDocument>();

        public AppResources(Assembly app, string resDir)
        {
            ResDir = resDir ?? FindResources(app.GetName().Name)
                ?? throw new DirectoryNotFoundException("no Resources folder found for " + app.GetName().Name + " (pass resourcesDir)");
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
                        if (e.Name.LocalName == "string") strings[name] = e.Value.Replace("\\'", "'").Replace("\\n", "\n");
                        else if (e.Name.LocalName == "color") colors[name] = e.Value.Trim();
                    }
            var manifest = new[] { Path.Combine(ResDir, "..", "Properties", "AndroidManifest.xml"), Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml") }
                .FirstOrDefault(File.Exists);
            if (manifest != null)
            {
                var root = XDocument.Load(manifest).Root;
                XNamespace a = AndroidNs;
                PackageName = (string)root.Attribute("package") ?? PackageName;
                VersionName = (string)root.Attribute(a + "versionName") ?? VersionName;
                VersionCode = int.TryParse((string)root.Attribute(a + "versionCode"), out var vc) ? vc : VersionCode;
                foreach (var p in root.Elements("uses-permission")) Permissions.Add((string)p.Attribute(a + "name"));
            }
            foreach (var p in app.GetCustomAttributes<Android.App.UsesPermissionAttribute>()) Permissions.Add(p.Name);
        }

        static string FindResources(string appName)
        {
            var here = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (Directory.Exists(Path.Combine(here, "layout"))) return here;
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    foreach (var c in new[] { Path.Combine(d.FullName, "src", appName, "Resources"), Path.Combine(d.FullName, appName, "Resources") })
                        if (Directory.Exists(Path.Combine(c, "layout"))) return c;
            return null;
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

        /// <summary>Resolves @string/x and @color/x references; other text is returned as it is.</summary>
        public string Text(string value)
        {
            if (value != null && value.StartsWith("@string/") && strings.TryGetValue(value.Substring(8), out var s)) return s;
            return value;
        }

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

        /// <summary>The id value of @+id/x, @id/x (and @android:id/x, numbered here).</summary>
        public int IdOf(string value)
        {
            var name = value.Substring(value.IndexOf('/') + 1);
            if (value.StartsWith("@android:")) return 0x01020000 + (name.GetHashCode() & 0xffff);
            if (Lookup("Id", name) is int v) return v;
            Console.Error.WriteLine("[device] id " + name + " is not in the Resource class");
            return View.NoId;
        }
    }

    sealed class XmlAttributes : Java.Lang.Object, Android.Util.IAttributeSet
    {
        readonly List<XAttribute> attrs;
        public XmlAttributes(XElement e) { attrs = e.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList(); }
        public int AttributeCount => attrs.Count;
        public string GetAttributeName(int index) => attrs[index].Name.LocalName;
        public string GetAttributeValue(int index) => attrs[index].Value;
        public string GetAttributeValue(string namespaceUri, string name)
            => attrs.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
    }

    /// <summary>The framework's layout inflater: XML elements become views, their android: attributes set.</summary>
    static class Inflater
    {
        static readonly XNamespace A = AppResources.AndroidNs;
        static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();

        public static View Inflate(Context context, int layout, ViewGroup root, bool attach)
        {
            var res = Device.Current.Res;
            var top = res.Xml("layout", "Layout", layout).Root;
            if (top.Name.LocalName == "merge")
            {
                if (root == null || !attach) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                foreach (var c in top.Elements()) Build(context, c, root, res);
                return root;
            }
            var view = Build(context, top, null, res);
            if (root != null && attach) { root.AddView(view); return root; }
            return view;
        }

        static View Build(Context context, XElement e, ViewGroup parent, AppResources res)
        {
            var name = e.Name.LocalName;
            if (name == "requestFocus") return null;
            View view;
            if (name == "include")
            {
                var layout = (string)e.Attribute("layout");
                var id = res.Lookup("Layout", layout.Substring(layout.IndexOf('/') + 1)) ?? throw new InflateException("no layout " + layout);
                view = Inflate(context, id, null, false);
                Apply(view, e, res);
                parent?.AddView(view);
                return view;
            }
            if (name == "view") name = (string)e.Attribute("class");
            var type = Resolve(name) ?? throw new InflateException("Binary XML file: Error inflating class " + name);
            var attrs = new XmlAttributes(e);
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) });
            view = ctor != null ? (View)ctor.Invoke(new object[] { context, attrs })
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
            string Attr(string n) => (string)e.Attribute(A + n);
            if (Attr("id") is string id) view.Id = res.IdOf(id);
            switch (Attr("visibility")) { case "gone": view.Visibility = ViewStates.Gone; break; case "invisible": view.Visibility = ViewStates.Invisible; break; case "visible": view.Visibility = ViewStates.Visible; break; }
            if (Attr("enabled") == "false") view.Enabled = false;
            if (Attr("contentDescription") is string cd) view.ContentDescription = res.Text(cd);
            if (view is TextView tv)
            {
                if (Attr("text") is string text) tv.Text = res.Text(text);
                if (Attr("hint") is string hint) tv.Hint = res.Text(hint);
                if (Attr("inputType") is string it) tv.InputType = InputTypeOf(it);
                if (Attr("password") == "true") tv.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
            }
            if (view is CompoundButton cb && Attr("checked") == "true") cb.Checked = true;
            if (view is ImageView iv && Attr("src") is string src && src.StartsWith("@"))
            {
                var kind = src.StartsWith("@mipmap/") ? "Mipmap" : "Drawable";
                if (res.Lookup(kind, src.Substring(src.IndexOf('/') + 1)) is int img) iv.SetImageResource(img);
            }
        }

        static Android.Text.InputTypes InputTypeOf(string value)
        {
            Android.Text.InputTypes t = 0;
            foreach (var part in value.Split('|'))
                t |= part.Trim() switch
                {
                    "text" => Android.Text.InputTypes.ClassText,
                    "textPassword" => Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword,
                    "textVisiblePassword" => Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationVisiblePassword,
                    "textCapSentences" => Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagCapSentences,
                    "textEmailAddress" => Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress,
                    "textUri" => Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationUri,
                    "textMultiLine" => Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine,
                    "number" => Android.Text.InputTypes.ClassNumber,
                    "numberPassword" => Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberVariationPassword,
                    "numberDecimal" => Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal,
                    "phone" => Android.Text.InputTypes.ClassPhone,
                    _ => 0,
                };
            return t;
        }

        public static void InflateMenu(Context context, int menuRes, IMenu menu)
        {
            var res = Device.Current.Res;
            foreach (var item in res.Xml("menu", "Menu", menuRes).Root.Descendants("item"))
            {
                var id = (string)item.Attribute(A + "id");
                menu.Add(0, id == null ? View.NoId : res.IdOf(id), 0, res.Text((string)item.Attribute(A + "title")));
            }
        }
    }
}
