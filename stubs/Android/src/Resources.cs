// Stand-in for Android's resource system (Android.Content.Res.Resources, the platform class
// Android.Resource and the aapt resource table): ids come from the app's generated
// DRAROLIO.Jack.Mobile.Droid.Resource class, values and layouts from the Resources/ folder copied next
// to the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics;
using Android.Util;

namespace StandIn
{
    public class ResourceTable
    {
        public readonly string Folder;
        readonly Dictionary<int, (string type, string name)> byId = new Dictionary<int, (string, string)>();
        readonly Dictionary<(string type, string name), int> byName = new Dictionary<(string, string), int>();
        readonly Dictionary<(string type, string name), XElement> values = new Dictionary<(string, string), XElement>();

        static readonly Dictionary<int, (string, string)> framework = new Dictionary<int, (string, string)>
        {
            [Android.Resource.Id.Home] = ("id", "android:home"),
            [Android.Resource.Id.List] = ("id", "android:list"),
            [Android.Resource.Id.Empty] = ("id", "android:empty"),
            [Android.Resource.Id.Text1] = ("id", "android:text1"),
            [Android.Resource.Layout.SimpleSpinnerItem] = ("layout", "android:simple_spinner_item"),
            [Android.Resource.Layout.SimpleSpinnerDropDownItem] = ("layout", "android:simple_spinner_dropdown_item"),
            [Android.Resource.Layout.SimpleListItem1] = ("layout", "android:simple_list_item_1"),
            [Android.Resource.Integer.ConfigShortAnimTime] = ("integer", "android:config_shortAnimTime"),
        };

        static readonly Dictionary<string, string> typeNames = new Dictionary<string, string>
        {
            ["Animation"] = "anim", ["Attribute"] = "attr", ["Boolean"] = "bool", ["Dimension"] = "dimen",
        };

        public ResourceTable(Assembly app)
        {
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null && t.GetNestedType("Layout") != null);
            if (resource != null)
            {
                foreach (var nested in resource.GetNestedTypes())
                {
                    var type = typeNames.TryGetValue(nested.Name, out var n) ? n : nested.Name.ToLowerInvariant();
                    foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var id = (int)f.GetValue(null);
                        byId[id] = (type, f.Name);
                        byName[(type, f.Name)] = id;
                    }
                }
            }
            Folder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(app.Location) ?? ".", "Resources");
            var valuesDir = System.IO.Path.Combine(Folder, "values");
            if (Directory.Exists(valuesDir))
            {
                foreach (var file in Directory.GetFiles(valuesDir, "*.xml"))
                {
                    foreach (var e in XDocument.Load(file).Root.Elements())
                    {
                        var name = (string)e.Attribute("name");
                        if (name == null)
                            continue;
                        var type = e.Name.LocalName == "item" ? (string)e.Attribute("type") ?? "item" : e.Name.LocalName;
                        if (type == "string-array" || type == "integer-array")
                            type = "array";
                        values[(type, name.Replace('.', '_'))] = e;
                    }
                }
            }
        }

        public string Name(int id) => byId.TryGetValue(id, out var r) || framework.TryGetValue(id, out r) ? r.name : null;
        public string Type(int id) => byId.TryGetValue(id, out var r) || framework.TryGetValue(id, out r) ? r.type : null;
        public int Id(string type, string name) => byName.TryGetValue((type, name), out var id) ? id : 0;

        public int Ref(string reference)
        {
            if (string.IsNullOrEmpty(reference) || reference[0] != '@')
                return 0;
            var body = reference.TrimStart('@', '+');
            var slash = body.IndexOf('/');
            if (slash < 0)
                return 0;
            var type = body.Substring(0, slash);
            var name = body.Substring(slash + 1);
            if (type.StartsWith("android:", StringComparison.Ordinal))
            {
                var full = "android:" + name;
                return framework.FirstOrDefault(kv => kv.Value.Item2 == full).Key;
            }
            return Id(type, name);
        }

        public string File(string folder, int id)
        {
            var name = Name(id);
            if (name == null)
                return null;
            var path = System.IO.Path.Combine(Folder, folder, name + ".xml");
            return System.IO.File.Exists(path) ? path : null;
        }

        public XElement Value(string type, int id)
        {
            var name = Name(id);
            return name != null && values.TryGetValue((type, name), out var e) ? e : null;
        }

        public string Text(string type, int id)
        {
            var e = Value(type, id);
            if (e == null)
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + type + ")");
            return Resolve(e.Value.Trim());
        }

        public string Resolve(string text)
        {
            for (int depth = 0; depth < 8 && text.StartsWith("@", StringComparison.Ordinal); depth++)
            {
                var id = Ref(text);
                var type = Type(id);
                if (type == null || !values.TryGetValue((type, Name(id)), out var e))
                    break;
                text = e.Value.Trim();
            }
            return Unescape(text);
        }

        static string Unescape(string s)
        {
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                return s.Substring(1, s.Length - 2);
            return s.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n").Replace("\\@", "@");
        }
    }
}

namespace Android
{
    /// <summary>The platform's own resource ids (android.R).</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
            public const int List = 16908298;
            public const int Empty = 16908292;
            public const int Text1 = 16908308;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }

        public static class Integer
        {
            public const int ConfigShortAnimTime = 17694720;
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation = Orientation.Portrait;
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        static StandIn.ResourceTable T => StandIn.Platform.Res;

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();

        public string GetString(int id)
        {
            return T.Text("string", id);
        }

        public Color GetColor(int id)
        {
            return Color.FromResource(T.Text("color", id));
        }

        /// <summary>
        /// The theme is ignored here, unlike Android, which resolves theme attributes in color
        /// resources against it.
        /// </summary>
        public Color GetColor(int id, Theme theme) => GetColor(id);

        public int GetInteger(int id)
        {
            // A fixed value here, not one read from the device's framework resources.
            if (id == Android.Resource.Integer.ConfigShortAnimTime)
                return 200;
            return int.Parse(T.Text("integer", id));
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored, and a qualified "package:type/entry" name gives 0 here;
            // Android accepts that form.
            return T.Id(defType, name);
        }

        /// <summary>
        /// An empty class here; Android's Theme holds style attributes and offers
        /// ObtainStyledAttributes.
        /// </summary>
        public class Theme : Java.Lang.Object
        {
        }
    }
}
