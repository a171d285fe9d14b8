// Stand-in for the Android Support Library v7 (AppCompat, RecyclerView, CardView) and the Design
// library (TabLayout, AppBarLayout, CollapsingToolbarLayout, CoordinatorLayout) as Xamarin binds
// them. RecyclerView creates and binds a holder for every position whenever its data changes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        ActionBar actionBar;

        /// <summary>
        /// Never null here; on Android it is null when the theme has no action bar and no toolbar
        /// was set.
        /// </summary>
        public ActionBar SupportActionBar => actionBar ?? (actionBar = new ActionBar(this, null));

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            actionBar = new ActionBar(this, toolbar);
            actionBar.Title = Title;
        }

        protected override void OnTitleChanged(Java.Lang.ICharSequence title, Android.Graphics.Color color)
        {
            base.OnTitleChanged(title, color);
            if (actionBar != null)
                actionBar.Title = title?.ToString();
        }
    }

    /// <summary>Writes through to the toolbar given to SetSupportActionBar.</summary>
    public class ActionBar : Java.Lang.Object
    {
        readonly Android.Support.V7.Widget.Toolbar toolbar;
        string title;

        internal ActionBar(Context context, Android.Support.V7.Widget.Toolbar toolbar)
        {
            this.toolbar = toolbar;
        }

        internal bool HomeAsUp { get; private set; }

        public string Title
        {
            get => title;
            set
            {
                title = value;
                if (toolbar != null)
                    toolbar.Title = value;
            }
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
        /// <summary>
        /// Both setters do nothing in this stub, unlike Android, where they change the home button
        /// and logo display.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetDisplayUseLogoEnabled(bool useLogo) { }

        /// <summary>
        /// Sets the toolbar's logo here; on Android the icon and the logo are separate.
        /// </summary>
        public void SetIcon(int resId) => SetLogo(resId);

        public void SetLogo(int resId)
        {
            if (toolbar != null)
                toolbar.Logo = new Drawable { Source = Platform.Res.Type(resId) + "/" + Platform.Res.Name(resId) };
        }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        AlertDialog(Context context) : base(context) { }

        public new class Builder : Java.Lang.Object
        {
            readonly Android.App.AlertDialog.Builder b;
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
                b = new Android.App.AlertDialog.Builder(dialog);
            }

            public Builder SetTitle(string title) { b.SetTitle(title); return this; }
            public Builder SetMessage(string message) { b.SetMessage(message); return this; }
            public Builder SetCancelable(bool cancelable) { b.SetCancelable(cancelable); return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { b.SetOnCancelListener(listener); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { b.SetPositiveButton(text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { b.SetNegativeButton(text, handler); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { b.SetItems(items, handler); return this; }
            /// <summary>
            /// Gives the same dialog on every call; on Android each Create builds a new dialog.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
        public Drawable Logo { get; set; }
        internal override string ScreenState => Title == null ? null : "\"" + Title + "\"";
    }

    public class CardView : FrameLayout
    {
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Drawable ThumbDrawable { get; set; } = new Drawable();
    }

    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        Adapter adapter;
        LayoutManager layout;
        readonly List<ViewHolder> holders = new List<ViewHolder>();

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool HasFixedSize { get; set; }

        public void SetLayoutManager(LayoutManager layout)
        {
            this.layout = layout;
            if (layout != null)
                layout.recycler = this;
            Rebind();
        }

        public LayoutManager GetLayoutManager() => layout;

        public void SetAdapter(Adapter adapter)
        {
            // As on Android, where setting an adapter lays the list out again.
            if (!Platform.Ui.IsCurrent)
                throw new Java.Lang.RuntimeException("Only the original thread that created a view hierarchy can touch its views.");
            this.adapter?.observers.Remove(this);
            this.adapter = adapter;
            adapter?.observers.Add(this);
            Rebind();
        }

        public Adapter GetAdapter() => adapter;

        internal IEnumerable<(int row, Android.Views.View view)> Rows => holders.Where(h => h.ItemView.parent == this).Select(h => (h.position, h.ItemView));

        /// <summary>Drops every holder and creates and binds one per position (no layout manager: nothing is laid out).</summary>
        internal void Rebind()
        {
            foreach (var h in holders)
            {
                h.position = NoPosition;
                if (h.ItemView.parent == this)
                    RemoveView(h.ItemView);
            }
            holders.Clear();
            if (adapter == null || layout == null)
                return;
            for (int p = 0; p < adapter.ItemCount; p++)
            {
                var type = adapter.GetItemViewType(p);
                var holder = adapter.OnCreateViewHolder(this, type);
                holder.itemViewType = type;
                holder.position = p;
                holders.Add(holder);
                adapter.OnBindViewHolder(holder, p, new List<Java.Lang.Object>());
                // As on Android, an item view that the binding gave another parent cannot be added.
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> observers = new List<RecyclerView>();

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;

            void Changed()
            {
                foreach (var rv in observers.ToList())
                    Platform.Ui.Run(rv.Rebind);
            }

            public void NotifyDataSetChanged() => Changed();
            /// <summary>
            /// Rebuilds every row like NotifyDataSetChanged, unlike Android, which binds only the
            /// inserted item.
            /// </summary>
            public void NotifyItemInserted(int position) => Changed();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal int position = NoPosition;
            internal int itemViewType;

            protected ViewHolder(Android.Views.View itemView)
            {
                ItemView = itemView;
            }

            public Android.Views.View ItemView { get; }
            public int AdapterPosition => position;
            public int ItemViewType => itemViewType;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView recycler;

            public int ItemCount => recycler?.adapter?.ItemCount ?? 0;
            public int ChildCount => recycler?.ChildCount ?? 0;
            public virtual bool CanScrollVertically() => true;
        }

        public class State : Java.Lang.Object
        {
            public int ItemCount { get; internal set; }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

        /// <summary>
        /// reverseLayout is ignored in this stub, unlike Android, where it reverses the order of
        /// the items.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
        }

        public int Orientation { get; set; }
        public override bool CanScrollVertically() => Orientation == Vertical;
        protected virtual int GetExtraLayoutSpace(RecyclerView.State state) => 0;
        /// <summary>
        /// 0 whenever there are items, since nothing scrolls here; on Android it depends on the
        /// scroll position.
        /// </summary>
        public int FindFirstVisibleItemPosition() => ItemCount > 0 ? 0 : RecyclerView.NoPosition;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        SpanSizeLookup lookup;

        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            SpanCount = spanCount;
        }

        public int SpanCount { get; set; }
        public void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup) => lookup = spanSizeLookup;

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public abstract class Behavior : Java.Lang.Object
        {
            protected Behavior() { }

            protected Behavior(Context context, IAttributeSet attrs) { }

            public virtual bool OnStartNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, Android.Views.View directTargetChild, Android.Views.View target, int nestedScrollAxes) => false;

            public virtual void OnNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, Android.Views.View target, int dxConsumed, int dyConsumed, int dxUnconsumed, int dyUnconsumed) { }
        }
    }

    /// <summary>Listeners hear the offset (0 when expanded) once after they are added and on SetExpanded.</summary>
    public class AppBarLayout : LinearLayout
    {
        readonly List<IOnOffsetChangedListener> listeners = new List<IOnOffsetChangedListener>();
        int offset;

        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnOffsetChangedListener
        {
            void OnOffsetChanged(AppBarLayout appBarLayout, int verticalOffset);
        }

        /// <summary>
        /// A fixed value in this stub; on Android it is computed from the children's heights and
        /// scroll flags.
        /// </summary>
        public int TotalScrollRange => 552;

        public void AddOnOffsetChangedListener(IOnOffsetChangedListener listener)
        {
            listeners.Add(listener);
            Platform.Ui.Enqueue(() => listener.OnOffsetChanged(this, offset));
        }

        public void SetExpanded(bool expanded, bool animate)
        {
            offset = expanded ? 0 : -TotalScrollRange;
            Platform.Ui.Enqueue(() => listeners.ToList().ForEach(l => l.OnOffsetChanged(this, offset)));
        }
    }

    public class CollapsingToolbarLayout : FrameLayout
    {
        public CollapsingToolbarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
        public void SetTitle(string title) => Title = title;
        internal override string ScreenState => Title == null ? null : "\"" + Title + "\"";
    }

    /// <summary>Its tabs are child views (rows on the screen); tapping one selects it and the pager's page.</summary>
    public class TabLayout : LinearLayout
    {
        readonly List<Tab> tabs = new List<Tab>();
        readonly List<IOnTabSelectedListener> listeners = new List<IOnTabSelectedListener>();
        IOnTabSelectedListener single;
        Android.Support.V4.View.ViewPager pager;
        int selected = -1;

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnTabSelectedListener
        {
            void OnTabReselected(Tab tab);
            void OnTabSelected(Tab tab);
            void OnTabUnselected(Tab tab);
        }

        public int TabCount => tabs.Count;
        public int SelectedTabPosition => selected;
        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;
        public Tab NewTab() => new Tab(this);

        public void AddTab(Tab tab)
        {
            tab.Position = tabs.Count;
            tabs.Add(tab);
            AddView(tab.view);
            // The first tab becomes selected without any listener hearing of it; on Android adding
            // the first tab selects it and calls OnTabSelected.
            if (selected < 0)
                selected = tab.Position;
        }

        public void RemoveAllTabs()
        {
            tabs.Clear();
            RemoveAllViews();
            selected = -1;
        }

        public void SetOnTabSelectedListener(IOnTabSelectedListener listener) => single = listener;

        IEnumerable<IOnTabSelectedListener> All => (single == null ? listeners : listeners.Append(single)).ToList();

        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            pager = viewPager;
            RemoveAllTabs();
            var adapter = viewPager.Adapter;
            // Tabs are built only once here; on Android the tab layout also follows later changes
            // to the pager's adapter.
            for (int i = 0; i < (adapter?.Count ?? 0); i++)
                AddTab(NewTab().SetText(adapter.GetPageTitleFormatted(i)?.ToString()));
            selected = adapter == null || adapter.Count == 0 ? -1 : viewPager.CurrentItem;
            viewPager.AddOnPageChangeListener(new PageListener(this));
            single = new PagerListener(viewPager);
        }

        internal void Select(Tab tab)
        {
            if (tab.Position == selected)
            {
                All.ToList().ForEach(l => l.OnTabReselected(tab));
                return;
            }
            var old = GetTabAt(selected);
            selected = tab.Position;
            if (old != null)
                All.ToList().ForEach(l => l.OnTabUnselected(old));
            All.ToList().ForEach(l => l.OnTabSelected(tab));
        }

        class PageListener : Java.Lang.Object, Android.Support.V4.View.ViewPager.IOnPageChangeListener
        {
            readonly TabLayout tabs;

            public PageListener(TabLayout tabs)
            {
                this.tabs = tabs;
            }

            public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
            public void OnPageScrollStateChanged(int state) { }
            public void OnPageSelected(int position) => tabs.GetTabAt(position)?.Select();
        }

        class PagerListener : Java.Lang.Object, IOnTabSelectedListener
        {
            readonly Android.Support.V4.View.ViewPager pager;

            public PagerListener(Android.Support.V4.View.ViewPager pager)
            {
                this.pager = pager;
            }

            public void OnTabReselected(Tab tab) { }
            public void OnTabSelected(Tab tab) => pager.CurrentItem = tab.Position;
            public void OnTabUnselected(Tab tab) { }
        }

        public sealed class Tab : Java.Lang.Object
        {
            internal readonly TabView view;
            readonly TabLayout parent;

            internal Tab(TabLayout parent)
            {
                this.parent = parent;
                view = new TabView(parent.Context, this);
            }

            public int Position { get; internal set; }
            public string Text { get; private set; }
            public Android.Views.View CustomView { get; private set; }
            public bool IsSelected => parent.selected == Position;

            public Tab SetText(string text)
            {
                Text = text;
                return this;
            }

            public Tab SetCustomView(Android.Views.View view)
            {
                this.view.RemoveAllViews();
                CustomView = view;
                if (view != null)
                    this.view.AddView(view);
                return this;
            }

            public void Select() => parent.Select(this);
        }

        internal class TabView : LinearLayout
        {
            readonly Tab tab;

            public TabView(Context context, Tab tab) : base(context)
            {
                this.tab = tab;
                Click += (s, e) => tab.Select();
            }

            // A custom view is drawn in place of the title, as on Android.
            internal override string ScreenState => (tab.CustomView != null ? tab.CustomView.ScreenState : "\"" + tab.Text + "\"") + (tab.IsSelected ? " (selected)" : "");
        }
    }
}
