// Stand-in for the Android Support Library v4 (Xamarin.Android.Support.v4): fragments with their
// lifecycle, fragment manager and transactions, dialog and list fragments, ViewPager with
// FragmentPagerAdapter, SwipeRefreshLayout, NestedScrollView, NotificationCompat and TaskStackBuilder.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class FragmentActivity : Activity
    {
        FragmentManager fragments;

        public FragmentManager SupportFragmentManager => fragments ?? (fragments = new FragmentManager(this, null));
        internal override FragmentManager HostFragments => SupportFragmentManager;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.Dispatch(Fragment.Created);
        }

        internal override void DispatchFragments(int state) => SupportFragmentManager.Dispatch(state == 0 ? 0 : state + 1);

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
                base.OnBackPressed();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        internal const int Initializing = 0, Created = 1, ActivityCreated = 2, Started = 3, Resumed = 4;
        internal int state;
        internal FragmentManager manager;
        internal FragmentManager child;
        internal int containerId;
        internal ViewGroup container;
        internal bool fromLayout, detached, hidden;

        public Fragment() { }

        public FragmentActivity Activity => manager?.activity;
        public Context Context => Activity;
        public Android.Content.Res.Resources Resources => Platform.Resources;
        public Bundle Arguments { get; set; }
        public View View { get; internal set; }
        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public bool RetainInstance { get; set; }
        public bool IsAdded => manager != null && !detached;
        public bool IsVisible => IsAdded && !hidden && View != null && View.IsShown;
        public FragmentManager FragmentManager => manager;
        public FragmentManager ChildFragmentManager => child ?? (child = new FragmentManager(null, this));
        public LayoutInflater LayoutInflater => LayoutInflater.For(Activity, ChildFragmentManager);

        public string GetString(int resId) => Resources.GetString(resId);
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => Activity.StartActivityForResult(intent, requestCode);

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }

        public virtual void OnActivityCreated(Bundle savedInstanceState) { }

        public virtual void OnStart() { }

        public virtual void OnResume() { }

        internal virtual void CreateView(ViewGroup container)
        {
            View = OnCreateView(LayoutInflater, container, null);
            if (View == null)
                return;
            if (container != null && View.parent == null)
                container.AddView(View);
            OnViewCreated(View, null);
        }

        internal virtual void DestroyView()
        {
            (View?.parent)?.RemoveView(View);
            View = null;
        }
    }

    /// <summary>Keeps the fragments of an activity (or of a parent fragment) at the host's lifecycle state.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity host;
        internal readonly Fragment parent;
        internal readonly List<Fragment> fragments = new List<Fragment>();
        readonly List<(string name, List<Action> undo)> backStack = new List<(string, List<Action>)>();
        readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        int hostState;

        internal FragmentManager(FragmentActivity host, Fragment parent)
        {
            this.host = host;
            this.parent = parent;
        }

        internal FragmentActivity activity => host ?? parent?.Activity;
        internal IEnumerable<Fragment> Live => fragments.Where(f => !f.detached).ToList();

        public IList<Fragment> Fragments => fragments.ToList();
        public int BackStackEntryCount => backStack.Count;
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentByTag(string tag) => tag == null ? null : fragments.LastOrDefault(f => f.Tag == tag);
        public Fragment FindFragmentById(int id) => fragments.LastOrDefault(f => f.Id == id);

        public void PopBackStack() => Platform.Ui.Enqueue(() => PopBackStackImmediate());

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (backStack.Count == 0)
                return false;
            var last = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            for (int i = last.undo.Count - 1; i >= 0; i--)
                last.undo[i]();
            return true;
        }

        public bool ExecutePendingTransactions()
        {
            var run = pending.ToList();
            pending.Clear();
            run.ForEach(t => t.Run());
            return run.Count > 0;
        }

        internal void Schedule(FragmentTransaction t)
        {
            pending.Add(t);
            Platform.Ui.Enqueue(() => ExecutePendingTransactions());
        }

        internal void AddToBackStack(string name, List<Action> undo) => backStack.Add((name, undo));

        internal void Dispatch(int state)
        {
            hostState = state;
            foreach (var f in Live)
                MoveTo(f, state);
        }

        ViewGroup Container(Fragment f)
        {
            if (f.container != null || f.containerId == 0)
                return f.container;
            return (host != null ? host.FindViewById(f.containerId) : parent.View?.FindViewById(f.containerId)) as ViewGroup
                ?? throw new ArgumentException("No view found for id " + Platform.Res.Name(f.containerId) + " for fragment " + f.GetType().Name);
        }

        internal void Add(Fragment f, int containerId, ViewGroup container, string tag)
        {
            f.manager = this;
            f.detached = false;
            f.containerId = containerId;
            f.container = container;
            if (containerId != 0)
                f.Id = containerId;
            if (tag != null)
                f.Tag = tag;
            if (!fragments.Contains(f))
                fragments.Add(f);
            MoveTo(f, hostState);
        }

        internal void Remove(Fragment f)
        {
            MoveTo(f, Fragment.Initializing);
            fragments.Remove(f);
            f.manager = null;
        }

        internal void Detach(Fragment f)
        {
            MoveTo(f, Math.Min(f.state, Fragment.Created));
            f.detached = true;
        }

        internal void Attach(Fragment f, ViewGroup container)
        {
            f.detached = false;
            if (container != null)
                f.container = container;
            MoveTo(f, hostState);
        }

        /// <summary>A &lt;fragment&gt; element of a layout: created, given its view at once, then brought to the host's state.</summary>
        internal View InflateFragment(Type type, int id, string tag, ViewGroup container)
        {
            var f = (Fragment)Activator.CreateInstance(type);
            f.fromLayout = true;
            f.Id = id;
            f.Tag = tag;
            f.manager = this;
            f.containerId = container?.Id ?? 0;
            fragments.Add(f);
            MoveTo(f, Fragment.Created);
            f.View = f.OnCreateView(f.LayoutInflater, container, null);
            if (f.View != null)
            {
                if (id != 0)
                    f.View.Id = id;
                f.OnViewCreated(f.View, null);
            }
            if (hostState > Fragment.Created)
                Platform.Ui.Enqueue(() => MoveTo(f, hostState));
            return f.View;
        }

        internal void MoveTo(Fragment f, int target)
        {
            while (f.state < target && f.manager == this)
            {
                switch (f.state)
                {
                    case Fragment.Initializing:
                        // OnCreate always gets null here, so no state is ever restored; on Android
                        // the fragment receives its saved Bundle when it is recreated.
                        f.OnCreate(null);
                        f.state = Fragment.Created;
                        f.ChildFragmentManager.Dispatch(Fragment.Created);
                        break;
                    case Fragment.Created:
                        if (!f.fromLayout)
                            f.CreateView(Container(f));
                        f.OnActivityCreated(null);
                        f.state = Fragment.ActivityCreated;
                        f.ChildFragmentManager.Dispatch(Fragment.ActivityCreated);
                        break;
                    case Fragment.ActivityCreated:
                        f.OnStart();
                        f.state = Fragment.Started;
                        f.ChildFragmentManager.Dispatch(Fragment.Started);
                        break;
                    case Fragment.Started:
                        f.OnResume();
                        f.state = Fragment.Resumed;
                        f.ChildFragmentManager.Dispatch(Fragment.Resumed);
                        break;
                }
            }
            // Moving down calls no OnPause, OnStop, OnDestroyView or OnDestroy on the fragment,
            // unlike Android, which calls each on its way down; here only the child manager
            // follows and the view is removed.
            while (f.state > target)
            {
                switch (f.state)
                {
                    case Fragment.Resumed:
                        f.ChildFragmentManager.Dispatch(Fragment.Started);
                        f.state = Fragment.Started;
                        break;
                    case Fragment.Started:
                        f.ChildFragmentManager.Dispatch(Fragment.ActivityCreated);
                        f.state = Fragment.ActivityCreated;
                        break;
                    case Fragment.ActivityCreated:
                        f.ChildFragmentManager.Dispatch(Fragment.Created);
                        f.DestroyView();
                        f.fromLayout = false;
                        f.state = Fragment.Created;
                        break;
                    case Fragment.Created:
                        f.ChildFragmentManager.Dispatch(Fragment.Initializing);
                        f.state = Fragment.Initializing;
                        break;
                }
            }
        }
    }

    /// <summary>Its operations run together on the UI queue after Commit, as on Android.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager fm;
        readonly List<Action<List<Action>>> ops = new List<Action<List<Action>>>();
        string backStackName;
        bool toBackStack;

        internal FragmentTransaction(FragmentManager fm)
        {
            this.fm = fm;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            ops.Add(undo =>
            {
                fm.Add(fragment, containerViewId, null, tag);
                undo.Add(() => fm.Remove(fragment));
            });
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            ops.Add(undo =>
            {
                foreach (var old in fm.fragments.Where(f => f.containerId == containerViewId && f != fragment).ToList())
                {
                    fm.Remove(old);
                    undo.Add(() => fm.Add(old, containerViewId, null, old.Tag));
                }
                fm.Add(fragment, containerViewId, null, tag);
                undo.Add(() => fm.Remove(fragment));
            });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            ops.Add(undo =>
            {
                if (fragment.manager != fm)
                    return;
                var containerId = fragment.containerId;
                fm.Remove(fragment);
                undo.Add(() => fm.Add(fragment, containerId, null, fragment.Tag));
            });
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            toBackStack = true;
            backStackName = name;
            return this;
        }

        public int Commit()
        {
            fm.Schedule(this);
            // Always 0 here, and a second Commit of the same transaction schedules it again; on
            // Android Commit returns the back stack entry's identifier (a negative number without
            // AddToBackStack) and a second Commit throws.
            return 0;
        }

        internal void Run()
        {
            var undo = new List<Action>();
            ops.ForEach(op => op(undo));
            if (toBackStack)
                fm.AddToBackStack(backStackName, undo);
        }
    }

    /// <summary>Its Dialog exists before OnCreateView; the view goes into the dialog, shown on the device.</summary>
    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        public const int StyleNormal = 0;
        bool dismissed;

        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;

        /// <summary>
        /// Does nothing in this stub; on Android the style and theme shape the dialog that
        /// OnCreateDialog builds.
        /// </summary>
        public void SetStyle(int style, int theme) { }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public int Show(FragmentTransaction transaction, string tag)
        {
            dismissed = false;
            return transaction.Add(this, tag).Commit();
        }

        public virtual void Dismiss()
        {
            if (dismissed)
                return;
            dismissed = true;
            Dialog?.Dismiss();
            manager?.BeginTransaction().Remove(this).Commit();
        }

        public virtual void OnCancel(IDialogInterface dialog) { }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!dismissed)
                Dismiss();
        }

        internal override void CreateView(ViewGroup container)
        {
            if (!ShowsDialog)
            {
                base.CreateView(container);
                return;
            }
            Dialog = OnCreateDialog(null);
            View = OnCreateView(LayoutInflater, null, null);
            if (View != null)
            {
                Dialog.SetContentView(View);
                OnViewCreated(View, null);
            }
            Dialog.SetCancelable(Cancelable);
            Dialog.SetOnCancelListener(this);
            Dialog.SetOnDismissListener(this);
        }

        public override void OnStart()
        {
            base.OnStart();
            if (!dismissed)
                Dialog?.Show();
        }

        internal override void DestroyView()
        {
            base.DestroyView();
            if (Dialog != null)
            {
                dismissed = true;
                Dialog.Dismiss();
                Dialog = null;
            }
        }
    }

    /// <summary>Its default view: a progress container at child(0).child(0), then the list container.</summary>
    public class ListFragment : Fragment
    {
        IListAdapter adapter;
        ListView list;
        View progressContainer, listContainer;

        public ListView ListView => list;

        public IListAdapter ListAdapter
        {
            get => adapter;
            set
            {
                adapter = value;
                if (list != null)
                {
                    list.Adapter = value;
                    SetListShown(true);
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var context = Activity;
            var root = new FrameLayout(context);
            var progress = new LinearLayout(context) { Id = 0x00ff0002 };
            progress.AddView(new ProgressBar(context));
            root.AddView(progress);
            var lists = new FrameLayout(context) { Id = 0x00ff0003, Visibility = ViewStates.Gone };
            lists.AddView(new TextView(context) { Id = 0x00ff0001, Visibility = ViewStates.Gone });
            lists.AddView(new ListView(context) { Id = Android.Resource.Id.List });
            root.AddView(lists);
            return root;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            list = view.FindViewById<ListView>(Android.Resource.Id.List);
            progressContainer = view.FindViewById(0x00ff0002);
            listContainer = view.FindViewById(0x00ff0003);
            list.ItemClick += (s, e) => OnListItemClick(list, e.View, e.Position, e.Id);
            if (adapter != null)
                ListAdapter = adapter;
        }

        public void SetListShown(bool shown)
        {
            if (progressContainer == null)
                return;
            progressContainer.Visibility = shown ? ViewStates.Gone : ViewStates.Visible;
            listContainer.Visibility = shown ? ViewStates.Visible : ViewStates.Gone;
        }

        public virtual void OnListItemClick(ListView l, View v, int position, long id) { }
    }

    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager fm;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            this.fm = fm;
        }

        public abstract Fragment GetItem(int position);
        public virtual long GetItemId(int position) => position;

        /// <summary>Reuses the fragment tagged "android:switcher:&lt;pager id&gt;:&lt;item id&gt;" when the manager still has it.</summary>
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var tag = "android:switcher:" + container.Id + ":" + GetItemId(position);
            var f = fm.FindFragmentByTag(tag);
            if (f != null)
                fm.Attach(f, container);
            else
                fm.Add(f = GetItem(position), container.Id, container, tag);
            return f;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => fm.Detach((Fragment)@object);

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public abstract class Style : Java.Lang.Object
        {
            internal string bigText;
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string cs)
            {
                bigText = cs;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();

            public Builder(Context context) { }

            public Builder SetContentTitle(string title) { n.title = title; return this; }
            public Builder SetContentText(string text) { n.text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.contentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.autoCancel = autoCancel; return this; }
            public Builder SetStyle(Style style) { n.bigText = style?.bigText; return this; }
            public Builder SetNumber(int number) { n.number = number; return this; }
            /// <summary>
            /// The icons and sound are ignored in this stub; on Android they are set on the
            /// notification.
            /// </summary>
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            /// <summary>
            /// Gives the same Notification each time, so later setter calls change what was built
            /// before; on Android each Build creates a new one.
            /// </summary>
            public Notification Build() => n;
        }
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        readonly List<Intent> intents = new List<Intent>();
        readonly Context context;

        TaskStackBuilder(Context context)
        {
            this.context = context;
        }

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);

        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass)
        {
            var at = intents.Count;
            for (var p = System.Reflection.CustomAttributeExtensions.GetCustomAttribute<ActivityAttribute>(sourceActivityClass.type)?.ParentActivity; p != null;
                 p = System.Reflection.CustomAttributeExtensions.GetCustomAttribute<ActivityAttribute>(p)?.ParentActivity)
                intents.Insert(at, new Intent(context, p));
            return this;
        }

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            intents.Add(nextIntent);
            return this;
        }

        /// <summary>
        /// The request code and flags are ignored in this stub, unlike Android, where they select
        /// and shape the pending intent.
        /// </summary>
        public PendingIntent GetPendingIntent(int requestCode, int flags) => new PendingIntent { intents = intents.Select(i => new Intent(i)).ToArray(), newTask = true };
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;
        internal event Action Changed;

        public abstract int Count { get; }
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException();
        /// <summary>
        /// Does nothing when not overridden, unlike Android, where the base method throws because
        /// subclasses must override it.
        /// </summary>
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        /// <summary>
        /// Has a default here comparing the view with the object itself; on Android this method is
        /// abstract.
        /// </summary>
        public virtual bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => view == @object;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    /// <summary>Keeps the current page and one on each side; shows the current one.</summary>
    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        int current;
        readonly SortedDictionary<int, Java.Lang.Object> items = new SortedDictionary<int, Java.Lang.Object>();
        readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnPageChangeListener
        {
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageScrollStateChanged(int state);
            void OnPageSelected(int position);
        }

        /// <summary>
        /// Any value is taken as it is; Android raises a limit below 1 to 1.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.Changed -= DataSetChanged;
                    foreach (var kv in items.ToList())
                        adapter.DestroyItem(this, kv.Key, kv.Value);
                    items.Clear();
                }
                adapter = value;
                current = 0;
                if (adapter != null)
                {
                    adapter.Changed += DataSetChanged;
                    Populate();
                }
            }
        }

        public int CurrentItem
        {
            get => current;
            set => SetCurrentItem(value, true);
        }

        /// <summary>
        /// smoothScroll is ignored, and listeners only hear OnPageSelected; on Android a page
        /// change also reports OnPageScrolled and OnPageScrollStateChanged.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count == 0)
                return;
            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            if (item == current && items.Count > 0)
                return;
            current = item;
            Populate();
            foreach (var l in listeners.ToList())
                l.OnPageSelected(item);
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);

        void Populate()
        {
            var count = adapter.Count;
            int from = Math.Max(0, current - OffscreenPageLimit), to = Math.Min(count - 1, current + OffscreenPageLimit);
            foreach (var kv in items.Where(kv => kv.Key < from || kv.Key > to).ToList())
            {
                items.Remove(kv.Key);
                adapter.DestroyItem(this, kv.Key, kv.Value);
            }
            for (int p = from; p <= to; p++)
                if (!items.ContainsKey(p))
                    items[p] = adapter.InstantiateItem(this, p);
        }

        void DataSetChanged()
        {
            foreach (var kv in items.ToList())
            {
                var position = adapter.GetItemPosition(kv.Value);
                if (position == PagerAdapter.PositionUnchanged)
                    continue;
                items.Remove(kv.Key);
                if (position == PagerAdapter.PositionNone)
                    adapter.DestroyItem(this, kv.Key, kv.Value);
                else
                    items[position] = kv.Value;
            }
            current = Math.Max(0, Math.Min(current, adapter.Count - 1));
            if (adapter.Count > 0)
                Populate();
        }

        internal override IEnumerable<Android.Views.View> ShownChildren =>
            adapter != null && items.TryGetValue(current, out var o) ? children.Where(c => adapter.IsViewFromObject(c, o)) : Enumerable.Empty<Android.Views.View>();

        internal override string ScreenState => adapter == null ? null : "page " + (current + 1) + " of " + adapter.Count;
    }
}

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    public class SwipeRefreshLayout : ViewGroup
    {
        IOnRefreshListener listener;

        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnRefreshListener
        {
            void OnRefresh();
        }

        public bool Refreshing { get; set; }
        public void SetOnRefreshListener(IOnRefreshListener listener) => this.listener = listener;

        /// <summary>
        /// A click here runs the refresh as a finished swipe does on Android: Refreshing becomes
        /// true and the listener is called, instead of the normal click handling.
        /// </summary>
        public override bool PerformClick()
        {
            Refreshing = true;
            listener?.OnRefresh();
            return true;
        }

        internal override string ScreenState => Refreshing ? "(refreshing)" : null;
    }

    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
