// Stand-in device for the Android app: starts it as Android would (the [Application] class, then the
// MainLauncher activity), takes a person's typed commands and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Activity = Android.App.Activity;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using StandIn;

namespace AndroidHost
{
    public class Device : IDisposable
    {
        static readonly HttpWatch http = new HttpWatch();
        static int idleThreads;
        readonly string folder;
        int shownLog;

        /// <summary>A device whose storage (files, preferences, pictures, HOME) lives in this folder.</summary>
        public Device(string folder)
        {
            this.folder = folder;
        }

        public static string Help =>
            "commands: click <id>[#row] | type <id>[#row] <text> | check <id>[#row] on|off | select <id> <index or text> | item <id> <row>\n" +
            "          swipe <pager id> left|right\n" +
            "          menu <title or id> | dialog <button or item> | back | up | start <Activity> [key=value ...] | push key=value ...\n" +
            "          network on|off | photo <file or content:// link>|cancel | notification <n> | quit";

        /// <summary>Boots the app and returns the first screen.</summary>
        public string Start()
        {
            idleThreads = Enumerable.Range(0, 10).Min(i => { Thread.Sleep(10); return BusyThreads(); });
            Platform.Reset(folder);
            Platform.LoadApp(Assembly.Load("Jack.Mobile.Droid"));
            var types = Platform.AppAssembly.GetTypes();
            var appType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var launcher = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no [Activity(MainLauncher = true)] in the app");
            Platform.Ui.Invoke(() =>
            {
                var app = appType == null
                    ? new Application(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer)
                    : (Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                app.OnCreate();
                // The intent carries the MAIN action but no LAUNCHER category, unlike an Android
                // launcher, which adds that category.
                Platform.StartActivity(new Intent(app, launcher).SetAction("android.intent.action.MAIN"), null, -1);
            });
            WaitIdle();
            return Screen();
        }

        /// <summary>Runs one command, waits for the app to settle and returns the screen.</summary>
        public string Run(string command)
        {
            if (Platform.Ui == null || Platform.DeviceDir != System.IO.Path.GetFullPath(folder))
            {
                var words = command.Trim().Split(' ');
                if (words[0] != "network" || words.Length < 2)
                    return "error: the device is not started";
                Platform.SetNetwork(words[1] != "off", folder);
                return "(network " + (words[1] != "off" ? "on" : "off") + ")";
            }
            string error = null;
            try
            {
                Platform.Ui.Invoke(() => error = Execute(command.Trim()));
            }
            catch (InvalidOperationException e) when (e.InnerException != null)
            {
                Platform.Crash(e.InnerException);
            }
            WaitIdle();
            var screen = Screen();
            return error == null ? screen : "error: " + error + "\n" + screen;
        }

        public void Dispose()
        {
            WaitIdle();
            Platform.Ui?.Stop();
        }

        // ---- waiting ----------------------------------------------------------------------

        /// <summary>Waits until the UI queue, the thread pool, Picasso and HTTP have been quiet for 300 ms (10 s at most).</summary>
        static void WaitIdle()
        {
            var clock = Stopwatch.StartNew();
            TimeSpan? quietSince = null;
            while (clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(20);
                if (Quiet())
                {
                    quietSince ??= clock.Elapsed;
                    if (clock.Elapsed - quietSince >= TimeSpan.FromMilliseconds(300))
                        return;
                }
                else
                {
                    quietSince = null;
                }
            }
        }

        static bool Quiet()
        {
            return Platform.Ui.Idle && Platform.BusyWork == 0 && BusyThreads() <= idleThreads && ThreadPool.PendingWorkItemCount == 0 && http.InFlight == 0;
        }

        /// <summary>
        /// Pool threads at work besides the caller; the host's own (a test runner's, an in-process
        /// server's) are counted once before the app starts, as idleThreads.
        /// </summary>
        static int BusyThreads()
        {
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var available, out _);
            return max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
        }

        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            int inFlight;

            public HttpWatch()
            {
                DiagnosticListener.AllListeners.Subscribe(this);
            }

            public int InFlight => Volatile.Read(ref inFlight);

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref inFlight);
                else if (e.Key == "System.Net.Http.Response")
                    Interlocked.Decrement(ref inFlight);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        // ---- commands ---------------------------------------------------------------------

        string Execute(string line)
        {
            var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return null;
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            var top = Platform.Top;
            switch (parts[0].ToLowerInvariant())
            {
                case "click":
                    return Click(Find(rest));
                case "type":
                {
                    var args = rest.Split(' ', 2);
                    if (!(Find(args[0]) is TextView t))
                        return "'" + args[0] + "' is not a text field on the screen";
                    // One SetText replaces the whole text, so TextChanged fires once with the full
                    // old and new lengths, unlike typing on Android, where each keyboard edit
                    // raises the events.
                    t.Text = args.Length > 1 ? args[1] : "";
                    return null;
                }
                case "check":
                {
                    var args = rest.Split(' ');
                    if (!(Find(args[0]) is CompoundButton b) || args.Length < 2)
                        return "usage: check <id> on|off (a switch or check box on the screen)";
                    // Sets Checked directly, so only CheckedChange fires, unlike a tap on Android,
                    // which goes through performClick and also runs the Click handlers.
                    if (b.Enabled)
                        b.Checked = args[1] == "on";
                    return b.Enabled ? null : "'" + args[0] + "' is disabled";
                }
                case "select":
                {
                    var args = rest.Split(' ', 2);
                    if (!(Find(args[0]) is Spinner s) || args.Length < 2)
                        return "usage: select <spinner id> <index or text>";
                    var index = Enumerable.Range(0, s.Count).FirstOrDefault(i => string.Equals(s.RowText(i), args[1], StringComparison.OrdinalIgnoreCase), -1);
                    if (index < 0 && !int.TryParse(args[1], out index) || index < 0 || index >= s.Count)
                        return "no item '" + args[1] + "' in " + args[0];
                    s.SetSelection(index);
                    return null;
                }
                case "swipe":
                {
                    // A finger moving left shows the next page, moving right the previous one.
                    var args = rest.Split(' ');
                    if (!(Find(args[0]) is Android.Support.V4.View.ViewPager pager) || args.Length < 2)
                        return "usage: swipe <pager id> left|right";
                    pager.SetCurrentItem(pager.CurrentItem + (args[1] == "left" ? 1 : -1), true);
                    return null;
                }
                case "item":
                {
                    var args = rest.Split(' ');
                    if (args.Length < 2 || !int.TryParse(args[1], out var row))
                        return "usage: item <list id> <row>";
                    return Click(Find(args[0] + "#" + row));
                }
                case "menu":
                {
                    var item = top?.optionsMenu?.items.FirstOrDefault(i => i.IsVisible && (string.Equals(i.Title, rest, StringComparison.OrdinalIgnoreCase) || Platform.Res.Name(i.ItemId) == rest));
                    if (item == null)
                        return "no menu item '" + rest + "'";
                    if (!item.IsEnabled)
                        return "menu item '" + rest + "' is disabled";
                    top.SelectOptionsItem(item);
                    return null;
                }
                case "up":
                    if (top == null)
                        return "no activity";
                    top.SelectOptionsItem(new MenuItemImpl { ItemId = Android.Resource.Id.Home, Title = "home" });
                    return null;
                case "dialog":
                {
                    var dialog = Dialogs().LastOrDefault();
                    if (dialog is Android.App.AlertDialog alert)
                        return alert.Press(rest) ? null : "the dialog has no button or item '" + rest + "'";
                    if (dialog is PopupMenu popup)
                        return popup.Press(rest) ? null : "the menu has no item '" + rest + "'";
                    return dialog == null ? "no dialog open" : "this dialog has no buttons of its own: use click";
                }
                case "back":
                    return Back(top);
                case "start":
                    return StartActivity(rest, top);
                case "push":
                {
                    var extras = new Bundle();
                    foreach (var (k, v) in Pairs(rest))
                        extras.PutString(k, v);
                    return PushSharp.Client.PushClient.Deliver(extras) ? null : "the app has no push service";
                }
                case "network":
                    Platform.SetNetwork(rest != "off");
                    return null;
                case "photo":
                    // A content URI stands for a document another app serves, not a file here.
                    if (rest != "cancel" && !rest.StartsWith("content://") && !System.IO.File.Exists(rest))
                        return "no file " + rest;
                    return Platform.Answer(rest == "cancel" ? null : rest) ? null : "no app is waiting for a photo";
                case "notification":
                {
                    Notification n;
                    var id = int.TryParse(rest, out var number) ? number : -1;
                    lock (Platform.Notifications)
                        Platform.Notifications.TryGetValue(id, out n);
                    if (n == null)
                        return "no notification " + rest;
                    if (n.autoCancel)
                        lock (Platform.Notifications)
                            Platform.Notifications.Remove(id);
                    n.contentIntent?.Send();
                    return null;
                }
                default:
                    return "unknown command '" + parts[0] + "'\n" + Help;
            }
        }

        static IEnumerable<(string key, string value)> Pairs(string text) =>
            System.Text.RegularExpressions.Regex.Matches(text, @"([\w.]+)=(.*?)(?=\s+[\w.]+=|$)").Select(m => (m.Groups[1].Value, m.Groups[2].Value.Trim()));

        static string StartActivity(string text, Activity from)
        {
            var args = text.Split(' ', 2);
            var type = Platform.AppAssembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract
                && (string.Equals(t.Name, args[0], StringComparison.OrdinalIgnoreCase) || string.Equals(t.FullName, args[0], StringComparison.OrdinalIgnoreCase)));
            if (type == null)
                return "no activity " + args[0];
            var intent = new Intent(Platform.App, type);
            foreach (var (k, v) in Pairs(args.Length > 1 ? args[1] : ""))
            {
                if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
                    intent.PutExtra(k, i);
                else if (v == "true" || v == "false")
                    intent.PutExtra(k, v == "true");
                else
                    intent.PutExtra(k, v);
            }
            Platform.StartActivity(intent, from, -1);
            return null;
        }

        static string Back(Activity top)
        {
            if (Platform.Waiting.Any(w => w.Caller == top))
            {
                Platform.Answer(null);
                return null;
            }
            var dialog = Dialogs().LastOrDefault();
            if (dialog is PopupMenu popup)
            {
                popup.Dismiss();
                return null;
            }
            if (dialog is Dialog d)
            {
                if (d.cancelable)
                    d.Cancel();
                return null;
            }
            if (top == null)
                return "the app is closed";
            top.OnBackPressed();
            return null;
        }

        static string Click(View view)
        {
            if (view == null)
                return "no such view on the screen";
            for (var v = view; v != null; v = v.parent)
            {
                if (v.HasClickHandler || v is CompoundButton || v is SwipeRefreshLayout)
                {
                    if (!v.Enabled)
                        return "it is disabled";
                    v.PerformClick();
                    return null;
                }
                if (v.parent is ListView list)
                {
                    list.PerformItemClick(v, list.IndexOfChild(v));
                    return null;
                }
            }
            return null;
        }

        // ---- the screen -------------------------------------------------------------------

        static List<object> Dialogs()
        {
            lock (Platform.Dialogs)
                return Platform.Dialogs.Where(d => !(d is Dialog dlg) || !(dlg.Context is Activity a) || a == Platform.Top).ToList();
        }

        static List<(string address, View view, int depth)> Entries(View root)
        {
            var raw = new List<(string name, int? row, View view, int depth)>();
            void Walk(View v, int depth, int? row)
            {
                if (v.Visibility != ViewStates.Visible)
                    return;
                var name = v.Id != 0 ? Platform.Res.Name(v.Id) : null;
                if (name != null)
                    raw.Add((name, row, v, depth++));
                if (!(v is ViewGroup g))
                    return;
                IEnumerable<(int, View)> rows = g is RecyclerView rv ? rv.Rows
                    : g is ListView || g is TabLayout ? g.children.Select((c, i) => (i, c))
                    : null;
                if (rows == null)
                {
                    foreach (var c in g.ShownChildren.ToList())
                        Walk(c, depth, row);
                    return;
                }
                foreach (var (index, child) in rows.ToList())
                {
                    if (child.Visibility != ViewStates.Visible)
                        continue;
                    raw.Add((name ?? "list", index, child, depth));
                    if (child.Id != 0 && Platform.Res.Name(child.Id) != null)
                        raw.Add((Platform.Res.Name(child.Id), index, null, -1));
                    if (child is ViewGroup cg)
                        foreach (var c in cg.ShownChildren.ToList())
                            Walk(c, depth + 1, index);
                }
            }
            Walk(root, 0, null);
            var counts = raw.Where(r => r.row == null).GroupBy(r => r.name).ToDictionary(g => g.Key, g => g.Count());
            var seen = new Dictionary<string, int>();
            var entries = new List<(string, View, int)>();
            View last = null;
            foreach (var (name, row, view, depth) in raw)
            {
                string address;
                if (row != null)
                {
                    // A name met again in the same row (a row holding rows of its own) is "id#row.1", "id#row.2", ...
                    address = name + "#" + row;
                    var again = seen[address] = seen.TryGetValue(address, out var r) ? r + 1 : 0;
                    if (again > 0)
                        address += "." + again;
                }
                else if (counts[name] > 1)
                    address = name + "#" + (seen[name] = seen.TryGetValue(name, out var k) ? k + 1 : 0);
                else
                    address = name;
                entries.Add((address, view ?? last, view == null ? -1 : depth));
                if (view != null)
                    last = view;
            }
            return entries;
        }

        static IEnumerable<View> Roots()
        {
            foreach (var d in Dialogs().OfType<Dialog>().Reverse())
                yield return d.Window.Content;
            if (Platform.Top != null)
                yield return Platform.Top.Window.Content;
        }

        /// <summary>The view at an address ("id", "id#row"); dialogs come before the activity.</summary>
        static View Find(string address)
        {
            foreach (var root in Roots())
            {
                var hit = Entries(root).FirstOrDefault(e => e.address == address);
                if (hit.view != null)
                    return hit.view;
            }
            return null;
        }

        /// <summary>What the screen shows now, plus what happened since the last command (toasts, apps opened, crashes).</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            Platform.Ui.Invoke(() => Render(sb));
            return sb.ToString().TrimEnd('\n');
        }

        void Render(StringBuilder sb)
        {
            var top = Platform.Top;
            if (top == null)
            {
                sb.Append("(no activity: the app is closed)\n");
            }
            else
            {
                var bar = (top as AppCompatActivity)?.SupportActionBar;
                var title = bar?.Title ?? top.Title;
                sb.Append("== ").Append(top.GetType().Name).Append(": \"").Append(title).Append('"').Append(bar != null && bar.HomeAsUp ? " [up]" : "").Append(" ==\n");
                Views(sb, top.Window.Content, "");
                var items = top.optionsMenu?.items.Where(i => i.IsVisible).ToList();
                if (items != null && items.Count > 0)
                    sb.Append("menu: ").Append(string.Join(" ", items.Select(i => "[" + i.Title + (i.IsEnabled ? "" : " (disabled)") + "]"))).Append('\n');
            }
            foreach (var d in Dialogs())
            {
                if (d is Android.App.AlertDialog a)
                {
                    sb.Append("dialog: \"").Append(a.title).Append('"').Append(a.message == null ? "" : " " + a.message).Append('\n');
                    if (a.items != null)
                        sb.Append("  items: ").Append(string.Join(" ", a.items.Select(i => "[" + i + "]"))).Append('\n');
                    if (a.buttons.Count > 0)
                        sb.Append("  buttons: ").Append(string.Join(" ", a.buttons.OrderBy(b => b.which).Select(b => "[" + b.text + "]"))).Append('\n');
                    Views(sb, a.Window.Content, "  ");
                }
                else if (d is Dialog dialog)
                {
                    sb.Append("dialog:\n");
                    Views(sb, dialog.Window.Content, "  ");
                }
                else if (d is PopupMenu p)
                {
                    sb.Append("popup menu: ").Append(string.Join(" ", p.Items.Select(i => "[" + i.TitleFormatted + (i.IsEnabled ? "" : " (disabled)") + "]"))).Append('\n');
                }
            }
            lock (Platform.Notifications)
                foreach (var kv in Platform.Notifications)
                    sb.Append("notification ").Append(kv.Key).Append(": ").Append(kv.Value.title).Append(" - ").Append(kv.Value.text).Append('\n');
            foreach (var w in Platform.Waiting)
                sb.Append("waiting for an answer from another app: ").Append(w.Describe()).Append(" (photo <file> | photo cancel | back)\n");
            if (!Platform.NetworkOn)
                sb.Append("(network off)\n");
            lock (Platform.Log)
            {
                foreach (var line in Platform.Log.Skip(shownLog))
                    sb.Append(line).Append('\n');
                shownLog = Platform.Log.Count;
            }
        }

        static void Views(StringBuilder sb, View root, string indent)
        {
            foreach (var (address, view, depth) in Entries(root))
            {
                if (depth < 0)
                    continue;
                sb.Append(indent).Append(new string(' ', depth * 2)).Append(address).Append(" (").Append(view.GetType().Name).Append(')');
                var state = view.ScreenState;
                if (state != null)
                    sb.Append(' ').Append(state);
                // Colours and badges set by code are what the person sees of a grade.
                if (view is TextView text && text.TextColor != null)
                    sb.Append(" color ").Append(text.TextColor);
                if (view.Background != null && !(view.Background is Android.Graphics.Drawables.ColorDrawable))
                    sb.Append(" background ").Append(view.Background.Source);
                sb.Append('\n');
            }
        }
    }
}
