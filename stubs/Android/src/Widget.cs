// Stand-in for Android.Widget (Xamarin.Android): text, image and compound views that keep their state
// and raise their events when set in code, layouts, list views, spinners and adapters, toasts and
// popup menus shown on the stand-in device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context) { }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => text;
            set => SetText(value ?? "");
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            // Returns the plain text in a new string, so spans or styling passed to the setter are
            // lost, unlike Android, which keeps the text's spans.
            get => new Java.Lang.String(text);
            set => SetText(value?.ToString() ?? "");
        }

        public string Hint { get; set; }
        public PaintFlags PaintFlags { get; set; }

        void SetText(string value)
        {
            var before = text;
            text = value;
            // Only TextChanged and AfterTextChanged are raised here; Android also raises
            // BeforeTextChanged ahead of them.
            TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(value), 0, before.Length, value.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(value)));
        }

        public void Append(Java.Lang.ICharSequence text) => SetText(this.text + text);
        public void Append(string text) => SetText(this.text + text);
        public void SetTextColor(Color color) => TextColor = color;
        internal Color? TextColor { get; private set; }
        /// <summary>
        /// Ignores both arguments, unlike Android, where the typeface and style change how the text
        /// is drawn.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) { }
        /// <summary>
        /// Does nothing here, unlike Android, where it sets the input type the keyboard uses.
        /// </summary>
        public void SetRawInputType(InputTypes type) { }

        internal override string ScreenState => "\"" + text.Replace("\n", "\\n") + "\"" + (Enabled ? "" : " (disabled)");

        internal override void ApplyLayoutAttributes(Func<string, string> attribute)
        {
            if (attribute("text") != null)
                text = Platform.Res.Resolve(attribute("text"));
            if (attribute("hint") != null)
                Hint = Platform.Res.Resolve(attribute("hint"));
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Both overloads do nothing here, unlike Android, which moves the cursor and throws
        /// IndexOutOfBoundsException for a position past the end of the text.
        /// </summary>
        public void SetSelection(int index) { }
        public void SetSelection(int start, int stop) { }
        internal override string ScreenState => "[edit] " + base.ScreenState + (string.IsNullOrEmpty(Text) && Hint != null ? " hint \"" + Hint + "\"" : "");
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// A disabled button returns false without toggling, unlike Android, whose
        /// CompoundButton.performClick toggles whatever the enabled state. It also returns true
        /// with no click handler, where Android returns whether a listener ran.
        /// </summary>
        public override bool PerformClick()
        {
            if (!Enabled)
                return false;
            Checked = !Checked;
            base.PerformClick();
            return true;
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        internal override string ScreenState => (isChecked ? "on" : "off") + (string.IsNullOrEmpty(Text) ? "" : " " + base.ScreenState) + (Enabled ? "" : " (disabled)");

        internal override void ApplyLayoutAttributes(Func<string, string> attribute)
        {
            base.ApplyLayoutAttributes(attribute);
            isChecked = attribute("checked") == "true";
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class ImageView : View
    {
        ScaleType scaleType = ScaleType.FitCenter;

        public ImageView(Context context) : base(context) { }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal string Source { get; set; }

        public void SetImageResource(int resId) => Source = resId == 0 ? null : Platform.Res.Type(resId) + "/" + Platform.Res.Name(resId);
        public void SetImageBitmap(Bitmap bm) => Source = bm?.Describe();
        public ScaleType GetScaleType() => scaleType;
        public void SetScaleType(ScaleType scaleType) => this.scaleType = scaleType;
        /// <summary>
        /// Colour filters, the maximum height and bound adjustment are ignored here, unlike
        /// Android, which applies them to the drawn image.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void ClearColorFilter() { }
        public void SetMaxHeight(int maxHeight) { }
        public void SetAdjustViewBounds(bool adjustViewBounds) { }

        internal override string ScreenState => Source == null ? null : "[" + Source + "]";

        internal override void ApplyLayoutAttributes(Func<string, string> attribute)
        {
            var src = attribute("src");
            if (src != null && src.StartsWith("@", StringComparison.Ordinal))
                Source = src.Substring(1);
        }

        /// <summary>
        /// Only three scale types exist here; Android also has FitXy, FitStart, FitEnd,
        /// CenterInside and Matrix.
        /// </summary>
        public sealed class ScaleType : Java.Lang.Object
        {
            readonly string name;

            ScaleType(string name)
            {
                this.name = name;
            }

            public static readonly ScaleType Center = new ScaleType("CENTER");
            public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
            public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
            public override string ToString() => name;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Never set, so always 0 here, unlike Android, where it is the current vertical scroll
        /// offset.
        /// </summary>
        public int ScrollY { get; }

    }

    // ---- adapters and adapter views -----------------------------------------------------

    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;

        protected BaseAdapter() { }

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    /// <summary>Rows are the item's ToString() in the layout's root TextView (or its text1).</summary>
    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context context;
        readonly int resource;
        readonly List<T> items;
        int dropDownResource;

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects)
        {
            this.context = context;
            resource = dropDownResource = textViewResourceId;
            items = new List<T>(objects);
        }

        public override int Count => items.Count;
        public override T this[int position] => items[position];
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Box(items[position]);
        public override long GetItemId(int position) => position;
        public void SetDropDownViewResource(int resource) => dropDownResource = resource;
        public override View GetView(int position, View convertView, ViewGroup parent) => Row(resource, position, convertView, parent);
        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Row(dropDownResource, position, convertView, parent);

        View Row(int layout, int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(context).Inflate(layout, parent, false);
            // Falls back to a text1 child when the row's root is not a TextView, unlike Android's
            // ArrayAdapter made with this constructor, which throws IllegalStateException. A null
            // item shows as empty text, where Android throws a NullPointerException.
            var text = view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
            text.Text = items[position]?.ToString();
            return view;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal abstract IAdapter RawAdapter { get; }
        public int Count => RawAdapter?.Count ?? 0;
        public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter?.GetItem(position);
        public long GetItemIdAtPosition(int position) => RawAdapter?.GetItemId(position) ?? -1;

        internal bool PerformItemClick(View view, int position)
        {
            if (ItemClick == null)
                return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, GetItemIdAtPosition(position)));
            return true;
        }

        internal void RaiseItemSelected(View view, int position) =>
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, GetItemIdAtPosition(position)));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }

    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        T adapter;

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override IAdapter RawAdapter => adapter;

        public virtual T Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                    old.Changed -= DataChanged;
                adapter = value;
                if (adapter is BaseAdapter b)
                    b.Changed += DataChanged;
                DataChanged();
            }
        }

        internal abstract void DataChanged();
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>Shows a row for every position, made by the adapter's GetView whenever the data changes.</summary>
    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context, null) { }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override void DataChanged()
        {
            RemoveAllViews();
            for (int i = 0; i < Count; i++)
            {
                // No view is ever passed back for reuse, unlike Android, where adapters get
                // recycled rows as convertView.
                var row = Adapter.GetView(i, null, this);
                if (row.parent == null)
                    AddView(row);
            }
        }
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>Like Android, reports the selection (once per change) on the next pass of the UI queue.</summary>
    public class Spinner : AbsSpinner
    {
        int selection = -1;
        int reported = -1;
        bool posted;

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int SelectedItemPosition => selection;

        internal override void DataChanged()
        {
            reported = -1;
            selection = Count > 0 ? Math.Max(0, Math.Min(selection, Count - 1)) : -1;
            Schedule();
        }

        public void SetSelection(int position)
        {
            selection = position;
            Schedule();
        }

        public void SetSelection(int position, bool animate) => SetSelection(position);

        void Schedule()
        {
            if (posted)
                return;
            posted = true;
            Platform.Ui.Enqueue(() =>
            {
                posted = false;
                if (selection >= 0 && selection < Count && selection != reported)
                {
                    reported = selection;
                    RaiseItemSelected(Adapter.GetView(selection, null, this), selection);
                }
            });
        }

        internal string RowText(int position)
        {
            var row = Adapter.GetView(position, null, this);
            var texts = new List<string>();
            void Walk(View v)
            {
                if (v is TextView t && !string.IsNullOrEmpty(t.Text) && v.Visibility == ViewStates.Visible)
                    texts.Add(t.Text);
                if (v is ViewGroup g)
                    g.children.ForEach(Walk);
            }
            Walk(row);
            return string.Join(" ", texts);
        }

        internal override string ScreenState => Count == 0 ? "(empty)" : (selection >= 0 ? "\"" + RowText(selection) + "\"" : "(none)") + " of " + Count + ": " + string.Join(" | ", Enumerable.Range(0, Count).Select(RowText));
    }

    // ---- messages -----------------------------------------------------------------------

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        /// <summary>
        /// Context and duration are ignored. Show only hands the text to Platform.Say, unlike
        /// Android, which shows it over the screen for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Platform.Say("toast: " + text);
    }

    /// <summary>Shown on the device's screen with its items; the person picks one with `dialog`.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        readonly Context context;

        public PopupMenu(Context context, View anchor)
        {
            this.context = context;
            Anchor = anchor;
        }

        internal View Anchor { get; }
        public IMenu Menu { get; } = new Android.Views.Menu(null);
        public MenuInflater MenuInflater => new MenuInflater(context);
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, Menu);

        public void Show()
        {
            lock (Platform.Dialogs)
                if (!Platform.Dialogs.Contains(this))
                    Platform.Dialogs.Add(this);
        }

        public void Dismiss()
        {
            lock (Platform.Dialogs)
                Platform.Dialogs.Remove(this);
        }

        internal IEnumerable<IMenuItem> Items => ((Android.Views.Menu)Menu).items.Where(i => i.IsVisible);

        internal bool Press(string title)
        {
            var item = Items.FirstOrDefault(i => string.Equals(i.TitleFormatted.ToString(), title, StringComparison.OrdinalIgnoreCase));
            if (item == null || !item.IsEnabled)
                return false;
            Dismiss();
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
            return true;
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }
}
