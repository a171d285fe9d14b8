// Stand-in for the Android system itself (the part no Xamarin type exposes): the device state behind
// the platform stand-in - UI thread and its queue, activity stack, what is on the screen (dialogs,
// toasts, notifications, apps opened), storage folders, the network switch and the app's resources.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace StandIn
{
    /// <summary>The UI thread: one queue, run in order, with a SynchronizationContext so awaits come back here.</summary>
    public sealed class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int pending;

        public UiLoop()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;
        public bool Idle => Volatile.Read(ref pending) == 0;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Platform.Crash(e);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        public void Enqueue(Action action)
        {
            Interlocked.Increment(ref pending);
            try
            {
                queue.Add(action);
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref pending);
            }
        }

        public void Run(Action action)
        {
            if (IsCurrent)
                action();
            else
                Enqueue(action);
        }

        public void Invoke(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromSeconds(30)))
                    throw new TimeoutException("UI thread busy");
            }
            if (error != null)
                throw new InvalidOperationException(error.Message, error);
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
        public void Stop() => queue.CompleteAdding();
    }

    /// <summary>Proxy that sends every request to a closed loopback port while the network is off.</summary>
    sealed class NetworkSwitchProxy : IWebProxy
    {
        public ICredentials Credentials { get; set; }
        public Uri GetProxy(Uri destination) => Platform.NetworkOn ? destination : new Uri("http://127.0.0.1:9/");
        public bool IsBypassed(Uri host) => Platform.NetworkOn;
    }

    /// <summary>An app opened for an intent the app does not handle itself.</summary>
    public class ExternalApp
    {
        public Intent Intent;
        public Activity Caller;
        public int RequestCode = -1;
        public string Describe() => Platform.DescribeIntent(Intent);
    }

    public static class Platform
    {
        public static UiLoop Ui;
        public static string DeviceDir, DataDir, ExternalDir;
        public static volatile bool NetworkOn = true;
        public static Assembly AppAssembly;
        public static string PackageName = "drarolio.jack.mobile.droid";
        public static Application App;
        public static ResourceTable Res;
        public static Android.Content.Res.Resources Resources;
        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly List<object> Dialogs = new List<object>();
        public static readonly List<string> Log = new List<string>();
        public static readonly SortedDictionary<int, Notification> Notifications = new SortedDictionary<int, Notification>();
        public static readonly List<ExternalApp> Waiting = new List<ExternalApp>();
        public static readonly List<(string key, string value)> MediaStore = new List<(string, string)>();
        public static int BusyWork;
        static readonly Queue<Action> transitions = new Queue<Action>();
        static bool settling;

        public static void Reset(string deviceDir)
        {
            Ui?.Stop();
            DeviceDir = Path.GetFullPath(deviceDir);
            DataDir = Path.Combine(DeviceDir, "data");
            ExternalDir = Path.Combine(DeviceDir, "sdcard");
            Directory.CreateDirectory(DataDir);
            Directory.CreateDirectory(ExternalDir);
            // .NET's Personal folder on Linux is $HOME/Documents, and only when that folder exists.
            Environment.SetEnvironmentVariable("HOME", DeviceDir);
            Directory.CreateDirectory(Path.Combine(DeviceDir, "Documents"));
            NetworkOn = !File.Exists(Path.Combine(DeviceDir, "network-off"));
            App = null;
            Stack.Clear();
            Dialogs.Clear();
            Log.Clear();
            Notifications.Clear();
            Waiting.Clear();
            MediaStore.Clear();
            transitions.Clear();
            settling = false;
            BusyWork = 0;
            Android.Gms.Analytics.GoogleAnalytics.Hits.Clear();
            Plugin.Settings.CrossSettings.Reset();
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = null;
            WebRequest.DefaultWebProxy = new NetworkSwitchProxy();
            System.Net.Http.HttpClient.DefaultProxy = new NetworkSwitchProxy();
            Ui = new UiLoop();
        }

        /// <summary>The network switch; it stays as set across restarts of the device (like airplane mode).</summary>
        public static void SetNetwork(bool on, string deviceDir = null)
        {
            var flag = Path.Combine(Path.GetFullPath(deviceDir ?? DeviceDir), "network-off");
            Directory.CreateDirectory(Path.GetDirectoryName(flag));
            if (on)
                File.Delete(flag);
            else
                File.WriteAllText(flag, "");
            if (deviceDir == null || Path.GetFullPath(deviceDir) == DeviceDir)
                NetworkOn = on;
        }

        public static void LoadApp(Assembly app)
        {
            AppAssembly = app;
            Res = new ResourceTable(app);
            Resources = new Android.Content.Res.Resources();
            var manifest = Path.Combine(Res.Folder, "..", "AndroidManifest.xml");
            if (File.Exists(manifest))
            {
                var pkg = System.Xml.Linq.XDocument.Load(manifest).Root?.Attribute("package")?.Value;
                if (!string.IsNullOrEmpty(pkg))
                    PackageName = pkg;
            }
        }

        public static void Crash(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            lock (Log)
                Log.Add("crash: " + e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine("[device] uncaught exception on the UI thread: " + e);
        }

        public static void Say(string line)
        {
            lock (Log)
                Log.Add(line);
        }

        public static Type FindType(string javaOrClrName)
        {
            var name = javaOrClrName;
            if (name.StartsWith("com.google.android.gms.", StringComparison.Ordinal))
                name = "Android.Gms." + name.Substring("com.google.android.gms.".Length);
            foreach (var asm in new[] { AppAssembly, typeof(Platform).Assembly })
            {
                if (asm == null)
                    continue;
                foreach (var t in asm.GetTypes())
                {
                    if (string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                        return t;
                }
            }
            return null;
        }

        // ---- activities -------------------------------------------------------------------

        public static Activity Top => Stack.LastOrDefault(a => !a.finishing) ?? Stack.LastOrDefault();

        public static void Transition(Action change)
        {
            lock (transitions)
                transitions.Enqueue(change);
            Ui.Enqueue(Settle);
        }

        static void Settle()
        {
            if (settling)
                return;
            settling = true;
            try
            {
                while (true)
                {
                    Action next;
                    lock (transitions)
                    {
                        if (transitions.Count == 0)
                            break;
                        next = transitions.Dequeue();
                    }
                    next();
                    foreach (var gone in Stack.Where(a => a.finishing).ToList())
                        Destroy(gone);
                }
                var top = Stack.LastOrDefault();
                if (top != null && !top.resumed && !Waiting.Any(w => w.Caller == top))
                    top.PerformResume();
            }
            finally
            {
                settling = false;
            }
        }

        static void Destroy(Activity a)
        {
            a.PerformPause();
            a.PerformStop();
            a.PerformDestroy();
            Stack.Remove(a);
            if (a.caller != null && a.requestCode >= 0)
                a.caller.pendingResults.Add((a.requestCode, a.resultCode, a.resultData));
        }

        public static void StartActivity(Intent intent, Activity from, int requestCode)
        {
            intent = new Intent(intent);
            Transition(() => Launch(intent, from, requestCode));
        }

        static void Launch(Intent intent, Activity from, int requestCode)
        {
            var type = intent.Component?.type;
            // An intent without an explicit component is always treated as opening another app
            // here, even when one of the app's own activities declares a matching intent filter;
            // Android resolves implicit intents against the filters of installed apps, this one
            // included, and offers a chooser when several match.
            if (type == null)
            {
                var ext = new ExternalApp { Intent = intent, Caller = from, RequestCode = requestCode };
                Say("opened: " + ext.Describe());
                // Only an app opened for a result pauses and stops the caller here; one opened
                // with StartActivity leaves the caller resumed on top, whereas on Android any
                // other app's activity that covers the screen pauses and then stops it.
                if (requestCode >= 0 && from != null)
                {
                    Waiting.Add(ext);
                    from.PerformPause();
                    from.PerformStop();
                }
                return;
            }
            var attr = type.GetCustomAttribute<ActivityAttribute>();
            var top = Stack.LastOrDefault(a => !a.finishing);
            if (top != null && top.GetType() == type && attr != null && attr.LaunchMode == Android.Content.PM.LaunchMode.SingleTop && requestCode < 0)
            {
                top.PerformPause();
                top.DeliverNewIntent(intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Setup(intent, attr);
            if (requestCode >= 0 && from != null)
            {
                activity.caller = from;
                activity.requestCode = requestCode;
            }
            foreach (var below in Stack.Where(a => a.resumed))
                below.PerformPause();
            Stack.Add(activity);
            // The saved-state bundle is always null here, since an activity is never recreated;
            // Android passes the state saved by OnSaveInstanceState when it recreates an activity
            // after a configuration change or the loss of its process.
            activity.PerformCreate(null);
            if (activity.finishing)
                return;
            activity.PerformResume();
            foreach (var below in Stack.Where(a => a != activity && !a.finishing).ToList())
            {
                below.PerformStop();
                if (below.noHistory)
                    below.finishing = true;
            }
        }

        public static bool Answer(string file)
        {
            var ext = Waiting.LastOrDefault();
            if (ext == null)
                return false;
            Waiting.Remove(ext);
            var result = Result.Canceled;
            Intent data = null;
            if (file != null)
            {
                result = Result.Ok;
                var inner = ext.Intent.Action == Intent.ActionChooser ? ext.Intent.GetParcelableExtra(Intent.ExtraIntent) as Intent ?? ext.Intent : ext.Intent;
                var output = inner.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
                if (output != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(output.Path));
                    File.Copy(file, output.Path, true);
                }
                else
                {
                    // A content URI (a document of another volume or provider) is handed over as is.
                    data = new Intent();
                    data.SetData(file.StartsWith("content://") ? Android.Net.Uri.Parse(file) : Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(file))));
                }
            }
            Transition(() =>
            {
                var caller = ext.Caller;
                if (caller != null && Stack.Contains(caller))
                {
                    caller.pendingResults.Add((ext.RequestCode, result, data));
                }
            });
            return true;
        }

        public static string DescribeIntent(Intent i)
        {
            if (i.Action == Intent.ActionChooser)
            {
                var inner = i.GetParcelableExtra(Intent.ExtraIntent) as Intent;
                return "chooser \"" + i.GetStringExtra(Intent.ExtraTitle) + "\" for " + (inner == null ? "?" : DescribeIntent(inner));
            }
            var parts = new List<string> { ShortAction(i.Action) };
            if (i.Data != null)
                parts.Add(i.Data.ToString());
            if (i.Type != null)
                parts.Add("type=" + i.Type);
            if (i.extras != null)
                foreach (var kv in i.extras.map)
                    parts.Add(kv.Key.Replace("android.intent.extra.", "") + "=" + Show(kv.Value));
            return string.Join(" ", parts);
        }

        static string ShortAction(string action) => action == null ? "(no action)" : action.Replace("android.intent.action.", "").Replace("android.media.action.", "");

        static string Show(object v) => v is string[] a ? "[" + string.Join(",", a) + "]" : v?.ToString() ?? "null";

        // ---- background work --------------------------------------------------------------

        public static void Background(Action work)
        {
            Interlocked.Increment(ref BusyWork);
            System.Threading.Tasks.Task.Run(() =>
            {
                try { work(); }
                catch (Exception e) { Crash(e); }
                finally { Interlocked.Decrement(ref BusyWork); }
            });
        }

        // ---- storage ----------------------------------------------------------------------

        /// <summary>Maps Android absolute paths (/sdcard, /storage/emulated/0, /data/data) into the device folder.</summary>
        public static string MapPath(string path)
        {
            if (path == null || DeviceDir == null)
                return path;
            foreach (var prefix in new[] { "/sdcard", "/storage/emulated/0", "/mnt/sdcard" })
                if (path == prefix || path.StartsWith(prefix + "/", StringComparison.Ordinal))
                    return ExternalDir + path.Substring(prefix.Length);
            if (path.StartsWith("/data/data/", StringComparison.Ordinal))
                return DataDir + path.Substring("/data/data".Length);
            return path;
        }

        public static string AppDataDir(string sub)
        {
            var dir = Path.Combine(DataDir, sub);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
