// Stand-in for Android.Content and Android.Content.PM (Xamarin.Android): contexts backed by the
// stand-in device, intents whose extras round-trip, shared preferences persisted in the device folder,
// a content resolver over the device's media store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.OS;
using StandIn;

namespace StandIn
{
    /// <summary>SharedPreferences files, one JSON file per name under the device's data/shared_prefs.</summary>
    public static class Prefs
    {
        static readonly Dictionary<string, Android.Content.SharedPreferences> open = new Dictionary<string, Android.Content.SharedPreferences>();
        static string openFor;

        public static Android.Content.SharedPreferences Get(string name)
        {
            lock (open)
            {
                if (openFor != Platform.DeviceDir)
                {
                    open.Clear();
                    openFor = Platform.DeviceDir;
                }
                if (!open.TryGetValue(name, out var p))
                    open[name] = p = new Android.Content.SharedPreferences(Path.Combine(Platform.AppDataDir("shared_prefs"), name + ".json"));
                return p;
            }
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
    }

    public interface IDialogInterface
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnCancelListener
    {
        void OnCancel(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        public virtual Android.Content.Res.Resources Resources => Platform.Resources;
        public virtual string PackageName => Platform.PackageName;
        public virtual PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual Java.IO.File FilesDir => new Java.IO.File(Platform.AppDataDir("files"));
        public virtual Java.IO.File CacheDir => new Java.IO.File(Platform.AppDataDir("cache"));
        public virtual Java.IO.File ExternalCacheDir => GetExternal("cache");

        Java.IO.File GetExternal(string sub)
        {
            var dir = Path.Combine(Platform.ExternalDir, "Android", "data", Platform.PackageName, sub);
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case NotificationService: return new Android.App.NotificationManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                // Names other than these three give null in this stub, unlike Android, which also
                // returns managers for its other system services.
                default: return null;
            }
        }

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void StartActivity(Intent intent)
        {
            Platform.StartActivity(intent, null, -1);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public virtual void SendBroadcast(Intent intent)
        {
            // Only media-scanner requests that carry a path have an effect in this stub; any other
            // broadcast is dropped, unlike Android, which delivers it to matching receivers.
            if (intent.Action == Intent.ActionMediaScannerScanFile && intent.Data?.Path != null)
                ContentResolver.Scan(intent.Data.Path);
        }

        /// <summary>
        /// The mode is ignored in this stub, unlike current Android, which throws a
        /// SecurityException for the world-readable and world-writeable modes.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Prefs.Get(name);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }

        /// <summary>
        /// The given context is ignored in this stub, unlike Android, where a ContextWrapper passes
        /// its calls on to the context it wraps.
        /// </summary>
        public ContextWrapper(Context context) { }

        public ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
    }

    public class ComponentName : Java.Lang.Object
    {
        internal readonly Type type;

        /// <summary>
        /// Only the type is kept, and the context is ignored in this stub, unlike Android, which
        /// takes the package name from it.
        /// </summary>
        public ComponentName(Context context, Type type)
        {
            this.type = type;
        }
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        internal Bundle extras;

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Component = other.Component;
            if (other.extras != null)
                extras = new Bundle(other.extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ComponentName Component { get; set; }
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        Bundle E => extras ?? (extras = new Bundle());

        public Intent PutExtra(string name, string value) { E.map[name] = value; return this; }
        public Intent PutExtra(string name, int value) { E.map[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { E.map[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { E.map[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { E.map[name] = value; return this; }

        public Intent PutExtras(Bundle extras)
        {
            E.PutAll(extras);
            return this;
        }

        T Get<T>(string name, T def) => extras != null && extras.map.TryGetValue(name, out var v) && v is T t ? t : def;

        public string GetStringExtra(string name) => Get<string>(name, null);
        public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => Get<object>(name, null) as Java.Lang.Object;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }

        public static Intent CreateChooser(Intent target, Java.Lang.ICharSequence title) => CreateChooser(target, title?.ToString());
    }

    public class BroadcastReceiver : Java.Lang.Object
    {
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
    }

    /// <summary>Serves the device's media store (rows of _id and _data) and file or media streams.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        static List<(string key, string value)> Rows => Platform.MediaStore;
        static int nextId;

        internal void Scan(string path)
        {
            var files = Directory.Exists(path) ? Directory.GetFiles(path) : File.Exists(path) ? new[] { path } : new string[0];
            lock (Rows)
                foreach (var f in files.Select(Path.GetFullPath))
                    if (!Rows.Any(r => r.value == f))
                        Rows.Add(((++nextId).ToString(), f));
        }

        IEnumerable<(string key, string value)> Match(Android.Net.Uri uri, string selection, string[] args)
        {
            IEnumerable<(string key, string value)> rows = Rows.ToList();
            if (uri.Authority != "media")
                return new (string, string)[0];
            if (long.TryParse(uri.LastPathSegment, out _))
                rows = rows.Where(r => r.key == uri.LastPathSegment);
            if (!string.IsNullOrEmpty(selection))
            {
                var column = selection.Split('=')[0].Trim();
                var value = args?.FirstOrDefault();
                rows = rows.Where(r => (column == "_id" ? r.key : r.value) == value);
            }
            return rows.ToList();
        }

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            projection = projection ?? new[] { "_id", "_data" };
            var cursor = new Android.Database.MatrixCursor(projection);
            lock (Rows)
                foreach (var r in Match(uri, selection, selectionArgs))
                    cursor.AddRow(projection.Select(c => c == "_id" ? (object)long.Parse(r.key) : c == "_data" ? r.value : null).ToArray());
            return cursor;
        }

        public int Delete(Android.Net.Uri uri, string where, string[] selectionArgs)
        {
            lock (Rows)
            {
                var gone = Match(uri, where, selectionArgs).ToList();
                Rows.RemoveAll(r => gone.Contains(r));
                return gone.Count;
            }
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri.Scheme == "file")
                return File.OpenRead(Platform.MapPath(uri.Path));
            lock (Rows)
            {
                var row = Match(uri, null, null).FirstOrDefault();
                if (row.value == null)
                    throw new Java.IO.IOException("No content provider: " + uri);
                return File.OpenRead(row.value);
            }
        }
    }

    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>A preferences file: its values in JSON, each kept as "type:text".</summary>
    public class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly string file;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal SharedPreferences(string file)
        {
            this.file = file;
            if (File.Exists(file))
                foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)))
                    values[kv.Key] = kv.Value[0] == 'i' ? int.Parse(kv.Value.Substring(2)) : kv.Value[0] == 'b' ? bool.Parse(kv.Value.Substring(2)) : (object)kv.Value.Substring(2);
        }

        T Get<T>(string key, T def)
        {
            lock (values)
                return values.TryGetValue(key, out var v) && v is T t ? t : def;
        }

        public IDictionary<string, object> All
        {
            get
            {
                lock (values)
                    return new Dictionary<string, object>(values);
            }
        }

        public bool Contains(string key) => All.ContainsKey(key);
        public string GetString(string key, string defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly List<Action<Dictionary<string, object>>> changes = new List<Action<Dictionary<string, object>>>();

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            ISharedPreferencesEditor Change(Action<Dictionary<string, object>> change)
            {
                changes.Add(change);
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Change(d => { if (value == null) d.Remove(key); else d[key] = value; });
            public ISharedPreferencesEditor PutInt(string key, int value) => Change(d => d[key] = value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Change(d => d[key] = value);
            public ISharedPreferencesEditor Remove(string key) => Change(d => d.Remove(key));
            /// <summary>
            /// Clear runs in call order among the other changes, so puts made before it are wiped,
            /// unlike Android, which applies a clear first whatever the order of the calls.
            /// </summary>
            public ISharedPreferencesEditor Clear() => Change(d => d.Clear());
            /// <summary>
            /// Apply writes the file at once and synchronously in this stub, unlike Android, which
            /// updates memory at once and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (prefs.values)
                {
                    // The recorded changes stay in the list after a commit, so committing the same
                    // editor again replays them all, unlike Android, which empties the editor's
                    // pending changes on commit.
                    changes.ForEach(c => c(prefs.values));
                    File.WriteAllText(prefs.file, JsonSerializer.Serialize(prefs.values.ToDictionary(kv => kv.Key, kv => (kv.Value is int ? "i:" : kv.Value is bool ? "b:" : "s:") + kv.Value)));
                }
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4,
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 16,
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenLayout = 256,
        ScreenSize = 1024,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 65536,
    }

    public class ResolveInfo : Java.Lang.Object
    {
    }

    /// <summary>Knows that the device has a camera, a gallery, a browser, a dialer and a mail app.</summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Returns one entry for any intent and flags in this stub, unlike Android, which lists
        /// only the activities that can handle the intent and may return an empty list.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo> { new ResolveInfo() };
    }
}
