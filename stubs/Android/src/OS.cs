// Stand-in for Android.OS, Android.Net, Android.Provider, Android.Media, Android.Database and
// Android.Preferences (Xamarin.Android): Bundle keeps typed values, storage lives in the device
// folder, connectivity follows the device's network switch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;

namespace Android.OS
{
    /// <summary>
    /// Imitates the OS-level types. Bundle keeps typed values in a dictionary, and Uri splits its
    /// text into scheme, authority and path. Storage paths and preferences resolve to the device
    /// folder through Platform, and Wi-Fi connectivity follows the network switch.
    /// </summary>
    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Bundle : Java.Lang.Object, IParcelable
    {
        internal readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public Bundle() { }

        public Bundle(Bundle other)
        {
            if (other != null)
                foreach (var kv in other.map)
                    map[kv.Key] = kv.Value;
        }

        T Get<T>(string key, T def) => map.TryGetValue(key, out var v) && v is T t ? t : def;

        public void PutString(string key, string value) => map[key] = value;
        public void PutInt(string key, int value) => map[key] = value;
        public void PutBoolean(string key, bool value) => map[key] = value;
        public void PutAll(Bundle other) => other.map.ToList().ForEach(kv => map[kv.Key] = kv.Value);
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public Java.Lang.Object Get(string key) => map.TryGetValue(key, out var v) ? Java.Lang.Object.Box(v) : null;
        public bool ContainsKey(string key) => map.ContainsKey(key);
        public ICollection<string> KeySet() => map.Keys.ToList();
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 22 (LollipopMr1), whatever the device.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.LollipopMr1;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
        public const string MediaMounted = "mounted";
        /// <summary>
        /// Always reports mounted storage.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Platform.ExternalDir);
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Platform.ExternalDir, type));
    }

}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
            var colon = text.IndexOf(':');
            var slash = text.IndexOf('/');
            if (colon > 0 && (slash < 0 || colon < slash))
            {
                Scheme = text.Substring(0, colon);
                SchemeSpecificPart = text.Substring(colon + 1);
            }
            else
            {
                SchemeSpecificPart = text;
            }
            var rest = SchemeSpecificPart.Split('#')[0].Split('?')[0];
            if (rest.StartsWith("//", StringComparison.Ordinal))
            {
                var end = rest.IndexOf('/', 2);
                Authority = end < 0 ? rest.Substring(2) : rest.Substring(2, end - 2);
                rest = end < 0 ? "" : rest.Substring(end);
                Path = System.Uri.UnescapeDataString(rest);
            }
            else if (rest.StartsWith("/", StringComparison.Ordinal) || Scheme == null)
            {
                Path = System.Uri.UnescapeDataString(rest);
            }
        }

        public string Scheme { get; }
        public string SchemeSpecificPart { get; }
        public string Authority { get; }
        public string Host => Authority?.Split('@').Last().Split(':')[0];
        public string Path { get; }
        public IList<string> PathSegments => (Path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
        public string LastPathSegment => PathSegments.LastOrDefault();

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + string.Join("/", file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString)));

        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type, bool connected)
        {
            Type = type;
            IsConnected = connected;
        }

        public ConnectivityType Type { get; }
        public bool IsConnected { get; }
    }

    /// <summary>Wi-Fi follows the device's network switch; there is no mobile data.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo GetNetworkInfo(ConnectivityType networkType) =>
            networkType == ConnectivityType.Wifi ? new NetworkInfo(networkType, Platform.NetworkOn) : new NetworkInfo(networkType, false);
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        void Close();
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows = new List<object[]>();
        int position = -1;

        public MatrixCursor(string[] columnNames)
        {
            columns = columnNames;
        }

        public void AddRow(object[] columnValues) => rows.Add(columnValues);
        public int Count => rows.Count;

        public bool MoveToFirst()
        {
            position = 0;
            return rows.Count > 0;
        }

        public bool MoveToNext() => ++position < rows.Count;
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

        public int GetColumnIndexOrThrow(string columnName)
        {
            var i = GetColumnIndex(columnName);
            return i >= 0 ? i : throw new ArgumentException("column '" + columnName + "' does not exist");
        }

        public string GetString(int columnIndex) => rows[position][columnIndex]?.ToString();
        public long GetLong(int columnIndex) => Convert.ToInt64(rows[position][columnIndex]);
        public void Close() { }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts
                {
                    public const string Id = "_id";
                    public const string Data = "_data";
                }
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }

        public static class Audio
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }
    }

    public static class DocumentsContract
    {
        /// <summary>
        /// Only the shape of the URI is checked, and the context is ignored. The real check also
        /// requires the authority to belong to an installed documents provider.
        /// </summary>
        public static bool IsDocumentUri(Android.Content.Context context, Android.Net.Uri uri) =>
            uri != null && uri.Scheme == "content" && uri.PathSegments.Count >= 2 && uri.PathSegments[0] == "document";

        public static string GetDocumentId(Android.Net.Uri documentUri) => documentUri.PathSegments[1];
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
    }

    /// <summary>Opens the file by its path as Android does, so a missing one throws; the tags are neither read nor written.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        public ExifInterface(string filename)
        {
            if (!System.IO.File.Exists(Platform.MapPath(filename)))
                throw new Java.IO.IOException(filename + ": open failed: ENOENT (No such file or directory)");
        }

        public string GetAttribute(string tag) => null;
        public void SetAttribute(string tag, string value) { }
        public void SaveAttributes() { }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) =>
            StandIn.Prefs.Get(Platform.PackageName + "_preferences");
    }
}
