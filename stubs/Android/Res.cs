// Stand-in for Android.Content.Res: the app's resource table (ids of IxroRia.Resource, embedded XML) and Resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.Graphics.Drawables;

namespace Android.Content.Res
{
    public static class ResourceTable
    {
        internal static readonly XNamespace NsAndroid = "http://schemas.android.com/apk/res/android", NsApp = "http://schemas.android.com/apk/res-auto";
        static readonly object sLock = new object();
        static Assembly sApp;
        static readonly Dictionary<int, (string Kind, string Name)> sNames = new Dictionary<int, (string, string)>();
        static readonly Dictionary<(string, string), int> sIds = new Dictionary<(string, string), int>();
        static readonly Dictionary<string, string> sStrings = new Dictionary<string, string>(), sColors = new Dictionary<string, string>();
        static readonly Dictionary<int, XDocument> sXml = new Dictionary<int, XDocument>();

        public static void Load(Assembly app)
        {
            lock (sLock)
            {
                if (sApp == app) return;
                sNames.Clear(); sIds.Clear(); sStrings.Clear(); sColors.Clear(); sXml.Clear();
                var res = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
                foreach (var kind in res.GetNestedTypes())
                {
                    var k = kind.Name == "Animation" ? "anim" : kind.Name.ToLowerInvariant();
                    foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                    {
                        var id = (int)f.GetRawConstantValue();
                        sNames[id] = (k, f.Name);
                        sIds[(k, f.Name)] = id;
                    }
                }
                foreach (var n in app.GetManifestResourceNames().Where(n => n.StartsWith("Resources/values/")))
                    using (var s = app.GetManifestResourceStream(n))
                        foreach (var e in XDocument.Load(s).Root.Elements())
                            if (e.Name.LocalName == "string") sStrings[(string)e.Attribute("name")] = Unescape(e.Value);
                            else if (e.Name.LocalName == "color") sColors[(string)e.Attribute("name")] = e.Value.Trim();
                sApp = app;
            }
        }

        static void EnsureLoaded()
        {
            if (sApp != null) return;
            var app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Any(n => n.StartsWith("Resources/")))
                ?? throw new InvalidOperationException("ResourceTable.Load was not called");
            Load(app);
        }

        public static string Name(int id)
        {
            EnsureLoaded();
            return sNames.TryGetValue(id, out var r) ? r.Name : null;
        }

        internal static string Ref(int id)
        {
            EnsureLoaded();
            return sNames.TryGetValue(id, out var r) ? "@" + r.Kind + "/" + r.Name : "0x" + id.ToString("x8");
        }

        public static int Id(string kind, string name)
        {
            EnsureLoaded();
            return name != null && sIds.TryGetValue((kind, name), out var id) ? id : 0;
        }

        public static XDocument Xml(int id)
        {
            EnsureLoaded();
            lock (sLock)
            {
                if (sXml.TryGetValue(id, out var doc)) return doc;
                if (!sNames.TryGetValue(id, out var r)) return null;
                using (var s = sApp.GetManifestResourceStream("Resources/" + r.Kind + "/" + r.Name + ".xml"))
                    return sXml[id] = s == null ? null : XDocument.Load(s);
            }
        }

        public static string GetString(int id)
        {
            EnsureLoaded();
            if (sNames.TryGetValue(id, out var r) && r.Kind == "string" && sStrings.TryGetValue(r.Name, out var v))
                return v.StartsWith("@string/") ? GetString(Id("string", v.Substring(8))) : v;
            // An unknown id, or an id of another kind, throws KeyNotFoundException here, where
            // Android's Resources throws Resources.NotFoundException. Color below does the same.
            throw new KeyNotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        public static int Color(int id)
        {
            EnsureLoaded();
            if (sNames.TryGetValue(id, out var r) && r.Kind == "color" && sColors.TryGetValue(r.Name, out var v)) return ParseColor(v);
            throw new KeyNotFoundException("Color resource ID #0x" + id.ToString("x"));
        }

        // Resource values: "#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB", "@color/x", "@android:color/x".
        internal static int ParseColor(string v)
        {
            if (v.StartsWith("@color/")) return Color(Id("color", v.Substring(7)));
            if (v.StartsWith("@android:color/")) return v.EndsWith("transparent") ? 0 : Graphics.Color.ParseColor(v.Substring(15));
            var h = v.TrimStart('#');
            if (h.Length <= 4) h = string.Concat(h.Select(c => new string(c, 2)));
            var x = Convert.ToUInt32(h, 16);
            return unchecked((int)(h.Length == 6 ? x | 0xFF000000 : x));
        }

        // aapt's rules: backslash escapes, quoted runs kept as they are, other whitespace collapsed.
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) { c = s[++i]; sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c); }
                else if (c == '"') quoted = !quoted;
                else if (!quoted && char.IsWhiteSpace(c)) { if (sb.Length > 0 && sb[sb.Length - 1] != ' ') sb.Append(' '); }
                else sb.Append(c);
            }
            return sb.ToString().TrimEnd(' ');
        }
    }

    public class Resources : Java.Lang.Object
    {
        public string GetString(int id) => ResourceTable.GetString(id);
        public Drawable GetDrawable(int id) => ForId(id);
        /// <summary>
        /// An id with no XML resource, even an unknown one, still yields a ResourceDrawable here
        /// instead of the Resources.NotFoundException that Android throws.
        /// </summary>
        internal static Drawable ForId(int id) => ResourceTable.Xml(id)?.Root.Name.LocalName == "animation-list" ? new AnimationDrawable { ResId = id } : new ResourceDrawable { ResId = id };
    }
}
