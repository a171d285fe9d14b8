// Stand-in for Android.Views, Android.Views.InputMethods and Android.Util's IAttributeSet
// (Xamarin.Android): views that keep their state, the layout inflater that builds views from the app's
// layout XML, menus from menu XML, windows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using StandIn;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("AndroidHost")]

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    /// <summary>The attributes of one layout XML element.</summary>
    class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly XAttribute[] attributes;

        public XmlAttributeSet(XElement e)
        {
            attributes = e.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
        }

        public string GetAttributeValue(string namespaceUri, string name) =>
            attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
    }
}

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateUnchanged = 1,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustResize = 16,
        AdjustPan = 32,
    }

    public interface IViewParent
    {
    }

    public class KeyEvent : Java.Lang.Object
    {
    }

    public class ContextThemeWrapper : ContextWrapper
    {
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
    }

    public class View : Java.Lang.Object
    {
        internal ViewGroup parent;
        ViewTreeObserver observer;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context) { }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public Context Context { get; }
        /// <summary>
        /// A view with no id reads 0 here, whereas Android gives View.NO_ID, which is -1.
        /// </summary>
        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public float Alpha { get; set; } = 1f;
        public float TranslationY { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public IViewParent Parent => parent;
        /// <summary>
        /// The size comes from the layout parameters: match_parent, wrap_content or no parameters
        /// give 0. Android reports the size found by the last layout pass.
        /// </summary>
        public int Width => LayoutParameters?.Width > 0 ? LayoutParameters.Width : 0;
        public int Height => LayoutParameters?.Height > 0 ? LayoutParameters.Height : 0;
        /// <summary>
        /// Each view gets its own token here, even when detached. Android returns null for a view
        /// that is not attached to a window.
        /// </summary>
        public Android.OS.IBinder WindowToken { get; } = new Binder();
        public ViewTreeObserver ViewTreeObserver => observer ?? (observer = new ViewTreeObserver());
        /// <summary>
        /// A parentless visible view counts as shown here. Android's isShown returns false for any
        /// view that is not attached to a window.
        /// </summary>
        public bool IsShown => Visibility == ViewStates.Visible && (parent == null || parent.IsShown);

        public View RootView
        {
            get
            {
                View v = this;
                while (v.parent != null)
                    v = v.parent;
                return v;
            }
        }

        public event EventHandler Click;

        internal bool HasClickHandler => Click != null;

        /// <summary>
        /// A disabled view refuses the click here. Android's performClick calls the listener
        /// whatever the enabled state.
        /// </summary>
        public virtual bool PerformClick()
        {
            if (!Enabled || Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        internal virtual string ScreenState => null;

        internal virtual void ApplyLayoutAttributes(Func<string, string> attribute) { }

        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : new Drawable { Source = Platform.Res.Type(resid) + "/" + Platform.Res.Name(resid) };
        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundDrawable(Drawable d) => Background = d;
        /// <summary>
        /// Padding is ignored here, unlike Android, which stores it and uses it in measuring and
        /// drawing.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }

        public View FindViewById(int id) => id == 0 ? null : Find(v => v.Id == id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public View FindViewWithTag(Java.Lang.Object tag) => tag == null ? null : Find(v => tag.Equals(v.Tag));

        internal virtual View Find(Func<View, bool> match) => match(this) ? this : null;
    }

    public class ViewGroup : View, IViewParent
    {
        internal readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);

        internal virtual IEnumerable<View> ShownChildren => children;

        public void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            if (child.parent != null)
                throw new Java.Lang.RuntimeException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.parent = this;
            if (child.LayoutParameters == null)
                child.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
        }

        public void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child, -1);
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
                view.parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var c in children)
                c.parent = null;
            children.Clear();
        }

        internal override View Find(Func<View, bool> match)
        {
            if (match(this))
                return this;
            foreach (var c in children.ToList())
            {
                var found = c.Find(match);
                if (found != null)
                    return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        internal readonly List<IOnScrollChangedListener> scrollListeners = new List<IOnScrollChangedListener>();

        public interface IOnScrollChangedListener
        {
            void OnScrollChanged();
        }

        public void AddOnScrollChangedListener(IOnScrollChangedListener listener) => scrollListeners.Add(listener);
    }

    /// <summary>Animations end at once: the end values apply now and the end action runs next on the UI queue.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;

        internal ViewPropertyAnimator(View view)
        {
            this.view = view;
        }

        /// <summary>
        /// The duration is ignored.
        /// </summary>
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator Alpha(float value) { view.Alpha = value; return this; }
        public ViewPropertyAnimator TranslationY(float value) { view.TranslationY = value; return this; }

        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable)
        {
            Platform.Ui.Enqueue(runnable.Run);
            return this;
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }

        public float DimAmount { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            Content = new Android.Widget.FrameLayout(context) { Id = 16908290 };
        }

        internal Android.Widget.FrameLayout Content { get; }
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        /// <summary>
        /// The soft input mode and window background are ignored here. Android applies them to the
        /// window.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode) { }
        public void SetBackgroundDrawable(Drawable drawable) { }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsEnabled { get; }
        bool IsVisible { get; }
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetVisible(bool visible);
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(string title);
        IMenuItem FindItem(int id);
    }

    class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; set; }
        public int GroupId { get; set; }
        public int Order { get; set; }
        public string Title;
        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
    }

    class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItemImpl> items = new List<MenuItemImpl>();

        public Menu(Context context) { }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl { GroupId = groupId, ItemId = itemId, Order = order, Title = title };
            int at = items.FindIndex(i => i.Order > order);
            items.Insert(at < 0 ? items.Count : at, item);
            return item;
        }

        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }

        public void Inflate(int menuRes, IMenu menu)
        {
            var file = Platform.Res.File("menu", menuRes) ?? throw new InflateException("menu resource " + menuRes + " not found");
            XNamespace android = "http://schemas.android.com/apk/res/android";
            foreach (var e in XDocument.Load(file).Root.Descendants("item").Where(e => e.Parent.Name.LocalName != "menu" || e.Parent.Parent == null || e.Parent.Parent.Name.LocalName == "group"))
            {
                var title = (string)e.Attribute(android + "title") ?? "";
                // Each item gets group id 0 here. Android gives an item inside a group element
                // that group's id.
                var item = menu.Add((int)0, Platform.Res.Ref((string)e.Attribute(android + "id")), int.TryParse((string)e.Attribute(android + "orderInCategory"), out var o) ? o : 0, Platform.Res.Resolve(title));
                item.SetEnabled((string)e.Attribute(android + "enabled") != "false");
                item.SetVisible((string)e.Attribute(android + "visible") != "false");
            }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Type> widgetTypes = typeof(View).Assembly.GetTypes()
            .Where(t => typeof(View).IsAssignableFrom(t) && (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views"))
            .ToDictionary(t => t.Name);

        readonly Android.Support.V4.App.FragmentManager fragments;

        LayoutInflater(Context context, Android.Support.V4.App.FragmentManager fragments)
        {
            Context = context;
            this.fragments = fragments;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => context is Android.App.Activity a ? a.LayoutInflater : new LayoutInflater(context, null);
        public static LayoutInflater FromContext(Context context) => From(context);
        internal static LayoutInflater For(Context context, Android.Support.V4.App.FragmentManager fragments) => new LayoutInflater(context, fragments);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            if (resource == Android.Resource.Layout.SimpleSpinnerItem || resource == Android.Resource.Layout.SimpleSpinnerDropDownItem || resource == Android.Resource.Layout.SimpleListItem1)
            {
                var text = new Android.Widget.TextView(Context) { Id = Android.Resource.Id.Text1 };
                if (root != null && attachToRoot)
                {
                    root.AddView(text);
                    return root;
                }
                return text;
            }
            var file = Platform.Res.File("layout", resource) ?? throw new InflateException("layout resource " + resource + " (" + Platform.Res.Name(resource) + ") not found");
            var e = XDocument.Load(file).Root;
            if (e.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(e, root);
                return root;
            }
            var view = Create(e, root);
            if (view is ViewGroup g)
                InflateChildren(e, g);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        void InflateChildren(XElement parentElement, ViewGroup parent)
        {
            foreach (var e in parentElement.Elements())
            {
                switch (e.Name.LocalName)
                {
                    case "requestFocus":
                        break;
                    case "include":
                        var layout = Platform.Res.Ref((string)e.Attribute("layout"));
                        int before = parent.ChildCount;
                        Inflate(layout, parent, true);
                        if (parent.ChildCount > before)
                        {
                            var included = parent.GetChildAt(parent.ChildCount - 1);
                            if (e.Attribute(android + "id") != null)
                                included.Id = Platform.Res.Ref((string)e.Attribute(android + "id"));
                            // Only the include's id and visibility reach the included view here.
                            // Android also applies any layout_width and layout_height set on the
                            // include element.
                            if (e.Attribute(android + "visibility") != null)
                                included.Visibility = ParseVisibility((string)e.Attribute(android + "visibility"));
                        }
                        break;
                    case "fragment":
                        var name = (string)e.Attribute(android + "name") ?? (string)e.Attribute("class");
                        var type = Platform.FindType(name) ?? throw new InflateException("fragment class " + name + " not found");
                        var host = fragments ?? (Context as Android.Support.V4.App.FragmentActivity)?.SupportFragmentManager
                            ?? throw new InflateException("<fragment> needs a FragmentActivity");
                        var fragmentView = host.InflateFragment(type, Platform.Res.Ref((string)e.Attribute(android + "id")), (string)e.Attribute(android + "tag"), parent);
                        if (fragmentView != null)
                        {
                            fragmentView.LayoutParameters = Params(e);
                            parent.AddView(fragmentView);
                        }
                        break;
                    default:
                        var view = Create(e, parent);
                        parent.AddView(view);
                        if (view is ViewGroup g)
                            InflateChildren(e, g);
                        break;
                }
            }
        }

        View Create(XElement e, ViewGroup parent)
        {
            var tag = e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName;
            Type type = null;
            if (tag.Contains('.'))
                type = Platform.FindType(tag);
            else
                widgetTypes.TryGetValue(tag, out type);
            // An unknown tag becomes a FrameLayout or plain View here. Android throws an
            // InflateException when it cannot find the class.
            if (type == null)
            {
                Console.Error.WriteLine("[device] unknown view class " + tag + " stands as a plain " + (e.HasElements ? "FrameLayout" : "View"));
                type = e.HasElements ? typeof(Android.Widget.FrameLayout) : typeof(View);
            }
            var attrs = new XmlAttributeSet(e);
            View view;
            try
            {
                view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) != null
                    ? Activator.CreateInstance(type, Context, attrs)
                    : Activator.CreateInstance(type, Context));
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
            view.LayoutParameters = Params(e);
            foreach (var a in e.Attributes().Where(a => a.Name.Namespace == android))
            {
                var value = a.Value;
                switch (a.Name.LocalName)
                {
                    case "id": view.Id = Platform.Res.Ref(value); break;
                    case "visibility": view.Visibility = ParseVisibility(value); break;
                    case "tag": view.Tag = Platform.Res.Resolve(value); break;
                    case "enabled": view.Enabled = value != "false"; break;
                    case "clickable": view.Clickable = value == "true"; break;
                    case "background": view.Background = value.StartsWith("#") ? new ColorDrawable(Color.ParseColor(value)) : new Drawable { Source = value.TrimStart('@') }; break;
                }
            }
            view.ApplyLayoutAttributes(name => (string)e.Attribute(android + name));
            return view;
        }

        static ViewStates ParseVisibility(string value) => value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;

        static ViewGroup.LayoutParams Params(XElement e) => new ViewGroup.LayoutParams(Size((string)e.Attribute(android + "layout_width")), Size((string)e.Attribute(android + "layout_height")));

        static int Size(string value)
        {
            // A missing width or height becomes wrap_content here. Android throws when
            // layout_width or layout_height is absent.
            if (value == null || value == "wrap_content")
                return ViewGroup.LayoutParams.WrapContent;
            if (value == "match_parent" || value == "fill_parent")
                return ViewGroup.LayoutParams.MatchParent;
            if (value.StartsWith("@", StringComparison.Ordinal))
                value = Platform.Res.Resolve(value);
            var digits = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            if (!float.TryParse(digits, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var n))
                return ViewGroup.LayoutParams.WrapContent;
            // Every unit other than px is scaled by a fixed factor of 3, so 16dp or 16sp gives 48.
            // Android scales by the device's display density, and for sp also by the font scale.
            return (int)Math.Round(value.EndsWith("px") ? n : n * 3);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }

    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// The keyboard is not touched here and true comes back every time. Android asks the input
        /// method to hide the soft keyboard.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}
