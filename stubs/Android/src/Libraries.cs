// Stand-in for the Android-only libraries the app uses, as their Xamarin bindings name them: Picasso
// (Square.Picasso), Google Play Services (Maps, Ads, Analytics), PushSharp.Client, Xam.Plugins.Settings
// (Plugin.Settings) and the edmodo image cropper. Picasso really fetches files and loopback URLs; the
// device has no route to other hosts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Squareup.Picasso
{
    public interface ICallback
    {
        void OnSuccess();
        void OnError();
    }

    public interface ITransformation
    {
        Bitmap Transform(Bitmap source);
        string Key();
    }

    public class Picasso : Java.Lang.Object
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(5) };
        internal readonly Dictionary<ImageView, RequestCreator> targets = new Dictionary<ImageView, RequestCreator>();

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }

            public Picasso Build() => new Picasso();
        }

        public RequestCreator Load(string path) => new RequestCreator(this, path, 0);
        public RequestCreator Load(Android.Net.Uri uri) => new RequestCreator(this, uri?.ToString(), 0);
        public RequestCreator Load(Java.IO.File file) => new RequestCreator(this, file == null ? null : "file://" + file.AbsolutePath, 0);
        public RequestCreator Load(int resourceId) => new RequestCreator(this, null, resourceId);

        public void CancelRequest(ImageView view)
        {
            lock (targets)
                targets.Remove(view);
        }

        /// <summary>The bytes behind a path, or null when they cannot be had (no file, network off, not loopback).</summary>
        internal static byte[] Fetch(string path)
        {
            var uri = Android.Net.Uri.Parse(path);
            if (uri.Scheme == null || uri.Scheme == "file")
            {
                var file = Platform.MapPath(uri.Scheme == null ? path : uri.Path);
                return File.Exists(file) ? File.ReadAllBytes(file) : null;
            }
            if (uri.Scheme == "content")
            {
                using (var s = new ContentResolver().OpenInputStream(uri))
                using (var m = new MemoryStream())
                {
                    s.CopyTo(m);
                    return m.ToArray();
                }
            }
            var host = uri.Host ?? "";
            var loopback = host == "localhost" || host.StartsWith("127.") || host == "[::1]";
            if (!Platform.NetworkOn || !loopback)
                return null;
            var response = http.GetAsync(path).GetAwaiter().GetResult();
            return response.IsSuccessStatusCode ? response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult() : null;
        }
    }

    public class RequestCreator : Java.Lang.Object
    {
        readonly Picasso picasso;
        readonly string path;
        readonly int resourceId;
        readonly List<ITransformation> transformations = new List<ITransformation>();
        int width, height;

        internal RequestCreator(Picasso picasso, string path, int resourceId)
        {
            if (path != null && path.Trim().Length == 0)
                throw new ArgumentException("Path must not be empty.");
            this.picasso = picasso;
            this.path = path;
            this.resourceId = resourceId;
        }

        public RequestCreator Resize(int targetWidth, int targetHeight) { width = targetWidth; height = targetHeight; return this; }
        /// <summary>
        /// Fit, CenterCrop and NoFade change nothing here. Real Picasso fits the image to the
        /// view's size and crops it to the resize box, and it throws at Into when CenterCrop is
        /// used without a positive Resize.
        /// </summary>
        public RequestCreator Fit() => this;
        public RequestCreator CenterCrop() => this;
        public RequestCreator NoFade() => this;
        public RequestCreator Transform(ITransformation transformation) { transformations.Add(transformation); return this; }

        public void Into(ImageView target) => Into(target, null);

        public void Into(ImageView target, ICallback callback)
        {
            lock (picasso.targets)
                picasso.targets[target] = this;
            if (path == null && resourceId == 0)
            {
                picasso.CancelRequest(target);
                return;
            }
            Platform.Background(() =>
            {
                byte[] bytes = null;
                string origin = path;
                try
                {
                    if (resourceId != 0)
                    {
                        origin = Platform.Res.Type(resourceId) + "/" + Platform.Res.Name(resourceId);
                        // A resource yields empty bytes here, not its real drawable content.
                        bytes = Platform.Res.Name(resourceId) == null ? null : new byte[0];
                    }
                    else
                    {
                        bytes = Picasso.Fetch(path);
                    }
                }
                catch (Exception)
                {
                    bytes = null;
                }
                Platform.Ui.Enqueue(() =>
                {
                    lock (picasso.targets)
                        if (!picasso.targets.TryGetValue(target, out var current) || current != this)
                            return;
                    if (bytes == null)
                    {
                        callback?.OnError();
                        return;
                    }
                    var bitmap = BitmapFactory.Decode(bytes, null, origin);
                    // A zero side keeps the source's size here: Resize(100, 0) on a 400×200 bitmap
                    // gives 100×200, where Picasso would scale that side in proportion and give
                    // 100×50. There is also no memory cache, so every Into fetches and decodes
                    // again.
                    if (width > 0 || height > 0)
                        bitmap = Bitmap.CreateScaledBitmap(bitmap, width > 0 ? width : bitmap.Width, height > 0 ? height : bitmap.Height, true);
                    foreach (var t in transformations)
                        bitmap = t.Transform(bitmap);
                    target.SetImageBitmap(bitmap);
                    callback?.OnSuccess();
                });
            });
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() => Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker() => new BitmapDescriptor();
        public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor();
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng position;
        internal string title, snippet;
        internal bool visible = true;

        public MarkerOptions SetPosition(LatLng latlng) { position = latlng; return this; }
        public MarkerOptions SetTitle(string title) { this.title = title; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) => this;
        public MarkerOptions Visible(bool visible) { this.visible = visible; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options)
        {
            Position = options.position;
            Title = options.title;
            Visible = options.visible;
        }

        public LatLng Position { get; set; }
        public string Title { get; set; }
        public bool Visible { get; set; }
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal LatLng target;
        internal float? zoom;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate { target = latLng, zoom = zoom };
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; } = true;
    }

    /// <summary>Keeps its markers and camera; the screen shows them.</summary>
    public class GoogleMap : Java.Lang.Object
    {
        internal readonly List<Marker> markers = new List<Marker>();
        internal LatLng target;
        internal float zoom = 2;

        public UiSettings UiSettings { get; } = new UiSettings();
        public bool MyLocationEnabled { get; set; }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            markers.Add(marker);
            return marker;
        }

        public void Clear() => markers.Clear();

        public void MoveCamera(CameraUpdate update)
        {
            target = update.target ?? target;
            zoom = update.zoom ?? zoom;
        }

        internal string Describe() => "camera " + (target?.ToString() ?? "-") + " zoom " + zoom + (markers.Count == 0 ? "" : "; markers: " + string.Join("; ", markers.Where(m => m.Visible).Select(m => "\"" + m.Title + "\" at " + m.Position)));
    }

    public class SupportMapFragment : Android.Support.V4.App.Fragment
    {
        readonly GoogleMap map = new GoogleMap();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState) => new MapSurface(Activity, map);

        public void GetMapAsync(IOnMapReadyCallback callback) => Platform.Ui.Enqueue(() => callback.OnMapReady(map));

        class MapSurface : FrameLayout
        {
            readonly GoogleMap map;

            public MapSurface(Context context, GoogleMap map) : base(context)
            {
                this.map = map;
            }

            internal override string ScreenState => map.Describe();
        }
    }
}

namespace Android.Gms.Ads
{
    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder AddTestDevice(string deviceId) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    /// <summary>Keeps the requests it was given; shows no ad (the device has no network beyond loopback).</summary>
    public class AdView : FrameLayout
    {
        public AdView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal int Requests { get; private set; }
        public void LoadAd(AdRequest request) => Requests++;
        internal override string ScreenState => "(ad requests: " + Requests + ")";
    }
}

namespace Android.Gms.Analytics
{
    public interface IExceptionParser
    {
        string GetDescription(string threadName, Java.Lang.Throwable t);
    }

    /// <summary>Hits are kept in memory, never sent.</summary>
    public class GoogleAnalytics : Java.Lang.Object
    {
        public static readonly List<IDictionary<string, string>> Hits = new List<IDictionary<string, string>>();

        /// <summary>
        /// Gives a new instance on every call, where the real GetInstance returns one shared
        /// instance.
        /// </summary>
        public static GoogleAnalytics GetInstance(Context context) => new GoogleAnalytics();
        public Tracker NewTracker(string trackingId) => new Tracker();
    }

    public class Tracker : Java.Lang.Object
    {
        public void EnableExceptionReporting(bool enable)
        {
            if (enable && !(Java.Lang.Thread.DefaultUncaughtExceptionHandler is ExceptionReporter))
                Java.Lang.Thread.DefaultUncaughtExceptionHandler = new ExceptionReporter();
        }

        public void EnableAutoActivityTracking(bool enabled) { }

        public void Send(IDictionary<string, string> parms)
        {
            lock (GoogleAnalytics.Hits)
                GoogleAnalytics.Hits.Add(parms);
        }
    }

    public class ExceptionReporter : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
    {
        public IExceptionParser ExceptionParser { get; set; }
        /// <summary>
        /// Swallows the exception. The real reporter sends it and then passes it on to the handler
        /// that was installed before.
        /// </summary>
        public void UncaughtException(Java.Lang.Thread thread, Java.Lang.Throwable ex) { }
    }

    public class HitBuilders : Java.Lang.Object
    {
        public class ExceptionBuilder : Java.Lang.Object
        {
            readonly Dictionary<string, string> hit = new Dictionary<string, string> { ["&t"] = "exception" };

            public ExceptionBuilder SetDescription(string description) { hit["&exd"] = description; return this; }
            public ExceptionBuilder SetFatal(bool fatal) { hit["&exf"] = fatal ? "1" : "0"; return this; }
            public IDictionary<string, string> Build() => new Dictionary<string, string>(hit);
        }

    }
}

namespace PushSharp.Client
{
    using Android.App;

    /// <summary>Registration gives one id per device folder, kept there; the person delivers messages with the device's `push`.</summary>
    public static class PushClient
    {
        const string Prefs = "push_client";

        /// <summary>
        /// Both checks do nothing here. The real ones throw when the device or the manifest cannot
        /// use push.
        /// </summary>
        public static void CheckDevice(Context context) { }
        public static void CheckManifest(Context context) { }

        public static void Register(Context context, params string[] senderIds)
        {
            var id = GetRegistrationId(context);
            // The sender ids are ignored and no server is contacted. The id is made once, then
            // read back from the preferences on later calls.
            if (id.Length == 0)
                id = "standin-" + Guid.NewGuid().ToString("N");
            StandIn.Prefs.Get(Prefs).Edit().PutString("registration_id", id).Commit();
            Platform.Background(() => Service()?.Registered(context, id));
        }

        public static string GetRegistrationId(Context context) => StandIn.Prefs.Get(Prefs).GetString("registration_id", "");

        public static bool Deliver(Android.OS.Bundle extras)
        {
            var service = Service();
            if (service == null)
                return false;
            Platform.Background(() => service.Message(Platform.App, new Intent().PutExtras(extras)));
            return true;
        }

        static PushHandlerServiceBase Service()
        {
            var type = Platform.AppAssembly?.GetTypes().FirstOrDefault(t => typeof(PushHandlerServiceBase).IsAssignableFrom(t) && !t.IsAbstract);
            return type == null ? null : (PushHandlerServiceBase)Activator.CreateInstance(type);
        }
    }

    public abstract class PushHandlerBroadcastReceiverBase<TService> : BroadcastReceiver where TService : PushHandlerServiceBase
    {
    }

    public abstract class PushHandlerServiceBase : IntentService
    {
        protected PushHandlerServiceBase(params string[] senderIds) { }

        internal void Registered(Context context, string id) => OnRegistered(context, id);
        internal void UnRegistered(Context context, string id) => OnUnRegistered(context, id);
        internal void Message(Context context, Intent intent) => OnMessage(context, intent);

        protected abstract void OnRegistered(Context context, string registrationId);
        protected abstract void OnUnRegistered(Context context, string registrationId);
        protected abstract void OnMessage(Context context, Intent intent);
        protected abstract void OnError(Context context, string errorId);
        protected virtual bool OnRecoverableError(Context context, string errorId) => true;
        /// <summary>
        /// Does nothing here, where the real base dispatches incoming intents to OnRegistered,
        /// OnMessage and the other callbacks. This stub reaches those callbacks through Registered
        /// and Message instead.
        /// </summary>
        protected override void OnHandleIntent(Intent intent) { }
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, Guid value, string fileName = null);
        void Remove(string key, string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        static ISettings current;

        public static ISettings Current => current ?? (current = new SettingsImplementation());

        internal static void Reset() => current = null;
    }

    /// <summary>Backed by the app's default shared preferences, so values persist in the device folder.</summary>
    public class SettingsImplementation : ISettings
    {
        static ISharedPreferences Prefs(string fileName) => StandIn.Prefs.Get(fileName ?? Platform.PackageName + "_preferences");
        static string Text(string key, string fileName) => Prefs(fileName).GetString(key, null);

        static bool Put(string key, object value, string fileName)
        {
            // Every type is stored as invariant text, where the real plugin stores ints and bools
            // as typed preferences.
            Prefs(fileName).Edit().PutString(key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)).Commit();
            return true;
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Text(key, fileName) ?? defaultValue;
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => int.TryParse(Text(key, fileName), out var v) ? v : defaultValue;
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => bool.TryParse(Text(key, fileName), out var v) ? v : defaultValue;
        public Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null) => Guid.TryParse(Text(key, fileName), out var v) ? v : defaultValue;
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Put(key, value, fileName);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Put(key, value, fileName);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Put(key, value, fileName);
        public bool AddOrUpdateValue(string key, Guid value, string fileName = null) => Put(key, value, fileName);
        public void Remove(string key, string fileName = null) => Prefs(fileName).Edit().Remove(key).Commit();
        public bool Contains(string key, string fileName = null) => Prefs(fileName).Contains(key);
    }
}

namespace Com.Edmodo.Cropper
{
    /// <summary>The cropper keeps the image it was given and gives it back whole as the cropped bitmap.</summary>
    public class CropImageView : FrameLayout
    {
        Android.Net.Uri image;
        Bitmap bitmap;

        public CropImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ImageView.ScaleType ScaleType { get; set; }
        /// <summary>
        /// These cropper settings are accepted and ignored.
        /// </summary>
        public void SetGuidelines(int guidelines) { }
        public void SetFixedAspectRatio(bool fixedAspectRatio) { }
        public void SetCropShape(CropShape cropShape) { }

        public void SetImageUri(Android.Net.Uri uri)
        {
            image = uri;
            bitmap = null;
        }

        public Bitmap GetCroppedImage()
        {
            if (bitmap != null)
                return bitmap;
            if (image == null)
                return null;
            var bytes = Squareup.Picasso.Picasso.Fetch(image.ToString());
            return bytes == null ? null : BitmapFactory.Decode(bytes, null, image.ToString());
        }

        internal override string ScreenState => image != null ? "[" + image + "]" : bitmap != null ? "[" + bitmap.Describe() + "]" : null;

        public sealed class CropShape : Java.Lang.Object
        {
            CropShape() { }

            public static readonly CropShape RECTANGLE = new CropShape();
        }
    }
}
