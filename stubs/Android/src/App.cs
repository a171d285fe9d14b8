// Stand-in for Android.App (Xamarin.Android): Application, Activity with its lifecycle on the stand-in
// device's activity stack, the manifest attributes, dialogs, services and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using StandIn;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    public enum DialogFragmentStyle
    {
        Normal = 0,
        NoTitle = 1,
        NoFrame = 2,
        NoInput = 3,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public Type ParentActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application()
        {
            Platform.App = this;
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
            Platform.App = this;
        }

        public static Context Context => Platform.App;

        public virtual void OnCreate() { }
    }

    public class Activity : ContextThemeWrapper
    {
        internal bool created, started, resumed, finishing, noHistory;
        internal Activity caller;
        internal int requestCode = -1;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        internal readonly List<(int code, Result result, Intent data)> pendingResults = new List<(int, Result, Intent)>();
        internal Menu optionsMenu;
        string title;

        public Activity()
        {
            Window = new Window(this);
        }

        public Window Window { get; }
        public Intent Intent { get; set; }
        public Application Application => Platform.App;
        public virtual LayoutInflater LayoutInflater => LayoutInflater.For(this, HostFragments);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        internal virtual Android.Support.V4.App.FragmentManager HostFragments => null;

        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnTitleChanged(new Java.Lang.String(value), new Android.Graphics.Color(0));
            }
        }

        public Java.Lang.ICharSequence TitleFormatted
        {
            get => title == null ? null : new Java.Lang.String(title);
            set => Title = value?.ToString();
        }

        protected virtual void OnTitleChanged(Java.Lang.ICharSequence title, Android.Graphics.Color color) { }

        internal void Setup(Intent intent, ActivityAttribute attr)
        {
            Intent = intent;
            noHistory = attr?.NoHistory ?? false;
            var label = attr?.Label;
            if (label != null && label.StartsWith("@", StringComparison.Ordinal))
                label = Platform.Res.Resolve(label);
            if (label == null)
            {
                var appName = Platform.Res.Id("string", "app_name");
                label = appName != 0 ? Platform.Res.Text("string", appName) : GetType().Name;
            }
            title = label;
        }

        // ---- lifecycle, driven by the device ----------------------------------------------

        internal void PerformCreate(Bundle state)
        {
            OnCreate(state);
            created = true;
            DispatchFragments(1);
            if (finishing)
                return;
            PerformStart();
        }

        internal void PerformStart()
        {
            if (started)
                return;
            OnStart();
            started = true;
            DispatchFragments(2);
        }

        internal void PerformResume()
        {
            if (resumed || finishing)
                return;
            if (!started)
                PerformStart();
            foreach (var r in pendingResults.ToList())
            {
                pendingResults.Remove(r);
                OnActivityResult(r.code, r.result, r.data);
            }
            OnResume();
            resumed = true;
            DispatchFragments(3);
            BuildOptionsMenu();
        }

        internal void PerformPause()
        {
            if (!resumed)
                return;
            DispatchFragments(2);
            resumed = false;
        }

        internal void PerformStop()
        {
            if (!started)
                return;
            var state = new Bundle();
            OnSaveInstanceState(state);
            DispatchFragments(1);
            started = false;
        }

        internal void PerformDestroy()
        {
            DispatchFragments(0);
            created = false;
        }

        internal void DeliverNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        internal virtual void DispatchFragments(int state) { }

        internal void BuildOptionsMenu()
        {
            var menu = new Menu(this);
            optionsMenu = OnCreateOptionsMenu(menu) && OnPrepareOptionsMenu(menu) ? menu : null;
        }

        internal virtual bool SelectOptionsItem(IMenuItem item) => OnOptionsItemSelected(item);

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnStart() { }

        protected virtual void OnResume() { }

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnSaveInstanceState(Bundle outState) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void Finish()
        {
            if (finishing)
                return;
            finishing = true;
            Platform.Transition(() => { });
        }

        public void SetResult(Result resultCode)
        {
            this.resultCode = resultCode;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = resultCode;
            resultData = data == null ? null : new Intent(data);
        }

        public virtual void SetContentView(int layoutResID)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.Content, true);
        }

        public virtual void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }

        public View FindViewById(int id) => Window.Content.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)Window.Content.FindViewById(id);

        public void RunOnUiThread(Action action) => Platform.Ui.Run(action);
        public void RunOnUiThread(Java.Lang.IRunnable action) => Platform.Ui.Run(action.Run);

        public override void StartActivity(Intent intent)
        {
            Platform.StartActivity(intent, this, -1);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Platform.StartActivity(intent, this, requestCode);
        }

        public void StartActivityForResult(Type activityType, int requestCode)
        {
            StartActivityForResult(new Intent(this, activityType), requestCode);
        }

        public void InvalidateOptionsMenu()
        {
            Platform.Ui.Enqueue(() =>
            {
                if (created && !finishing)
                    BuildOptionsMenu();
            });
        }

        /// <summary>
        /// Does nothing in this stub, unlike Android, which plays the given enter and exit
        /// animations for the change of activity.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal bool cancelable = true;
        internal string title;
        internal IDialogInterfaceOnCancelListener cancelListener;
        internal IDialogInterfaceOnDismissListener dismissListener;

        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
        }

        /// <summary>
        /// The theme resource id is ignored in this stub, unlike Android, which styles the dialog
        /// with that theme.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context) { }

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }

        public virtual void Show()
        {
            Platform.Ui.Run(() =>
            {
                if (IsShowing)
                    return;
                IsShowing = true;
                lock (Platform.Dialogs)
                    Platform.Dialogs.Add(this);
            });
        }

        public virtual void Dismiss()
        {
            Platform.Ui.Run(() =>
            {
                if (!IsShowing)
                    return;
                IsShowing = false;
                lock (Platform.Dialogs)
                    Platform.Dialogs.Remove(this);
                dismissListener?.OnDismiss(this);
            });
        }

        public virtual void Cancel()
        {
            Platform.Ui.Run(() =>
            {
                cancelListener?.OnCancel(this);
                Dismiss();
            });
        }

        public void SetCancelable(bool flag) => cancelable = flag;
        public void SetTitle(string title) => this.title = title;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;

        public void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }

        public void SetContentView(int layoutResID)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, Window.Content, true);
        }

        public View FindViewById(int id) => Window.Content.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
    }

    public class AlertDialog : Dialog
    {
        internal string message;
        internal readonly List<(string text, int which, EventHandler<DialogClickEventArgs> handler)> buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();
        internal string[] items;
        internal EventHandler<DialogClickEventArgs> itemHandler;

        protected AlertDialog(Context context) : base(context) { }

        internal bool Press(string text)
        {
            var button = buttons.FirstOrDefault(b => string.Equals(b.text, text, StringComparison.OrdinalIgnoreCase));
            if (button.text != null)
            {
                button.handler?.Invoke(this, new DialogClickEventArgs(button.which));
                Dismiss();
                return true;
            }
            var index = items == null ? -1 : Array.FindIndex(items, i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && items != null && int.TryParse(text, out var n) && n >= 0 && n < items.Length)
                index = n;
            if (index < 0)
                return false;
            itemHandler?.Invoke(this, new DialogClickEventArgs(index));
            Dismiss();
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            internal readonly AlertDialog dialog;

            public Builder(Context context) : this(new AlertDialog(context)) { }

            internal Builder(AlertDialog dialog)
            {
                this.dialog = dialog;
            }

            public Builder SetTitle(string title) { dialog.title = title; return this; }
            public Builder SetMessage(string message) { dialog.message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.cancelable = cancelable; return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { dialog.cancelListener = listener; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons.Add((text, -1, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons.Add((text, -2, handler)); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { dialog.items = items; dialog.itemHandler = handler; return this; }
            /// <summary>
            /// Returns the single dialog the builder has been filling, so a second Create or Show
            /// gives the same object, unlike Android, which builds a new AlertDialog on each call.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public class Service : ContextWrapper
    {
        public virtual void OnCreate() { }

        public virtual void OnDestroy() { }
    }

    public abstract class IntentService : Service
    {
        protected IntentService() { }

        /// <summary>
        /// The name is ignored in this stub, unlike Android, which uses it to name the service's
        /// worker thread.
        /// </summary>
        protected IntentService(string name) { }

        protected abstract void OnHandleIntent(Intent intent);
    }

    public class Notification : Java.Lang.Object
    {
        internal string title, text, bigText;
        internal PendingIntent contentIntent;
        internal bool autoCancel;
        internal int number;
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification)
        {
            lock (Platform.Notifications)
                Platform.Notifications[id] = notification;
        }

        public void Cancel(int id)
        {
            lock (Platform.Notifications)
                Platform.Notifications.Remove(id);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        NoCreate = 536870912,
        CancelCurrent = 268435456,
        UpdateCurrent = 134217728,
    }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent[] intents;
        internal bool newTask;

        /// <summary>Starts the intents; a task stack replaces the activities on the device.</summary>
        public void Send()
        {
            if (newTask)
                Platform.Transition(() => Platform.Stack.ForEach(a => a.finishing = true));
            foreach (var i in intents)
                Platform.StartActivity(i, null, -1);
        }
    }
}

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }
}
