// Stand-in for Mono.Android's Android.Widget (text views, buttons, images, layouts, lists with
// adapters, toasts) and Android.Webkit (a WebView that records the address it is told to load).
using System;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public enum ChoiceMode { None = 0, Single = 1 }

    /// <summary>
    /// Show only records the text on the current device, so duration has no effect, unlike Android,
    /// which keeps the toast on screen for a short or long time.
    /// </summary>
    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, [GeneratedEnum] ToastLength duration) => new Toast(text);
        public static Toast MakeText(Context context, int resId, [GeneratedEnum] ToastLength duration) => new Toast(context.GetString(resId));
        public void Show() => Device.Current.AddToast(text);
    }

    public class TextView : View
    {
        string text = "";
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual string Text { get => text; set => text = value ?? ""; }
        public string Hint { get; set; }
        public InputTypes InputType { get; set; }
        /// <summary>
        /// SetTextSize and SetTextColor do nothing in this stub, while Android's TextView redraws
        /// its text in the new size or colour.
        /// </summary>
        public void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size) { }
        public void SetTextColor(Color color) { }

        bool Secret
        {
            get
            {
                var cls = (int)InputType & 0xf; var variation = (int)InputType & 0xff0;
                return (cls == 1 && (variation == 0x80 || variation == 0xe0)) || (cls == 2 && variation == 0x10);
            }
        }
        internal override string Describe()
        {
            var shown = Secret ? new string('*', Text.Length) : Text;
            var s = shown.Length > 0 ? "\"" + shown.Replace("\n", "\\n") + "\"" : "";
            if (shown.Length == 0 && !string.IsNullOrEmpty(Hint)) s = "hint \"" + Hint + "\"";
            if (IsFocused && this is EditText) s += " (focused)";
            return (s + " " + base.Describe()).Trim();
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>Toggles, then runs the Click handlers, as Android's CompoundButton does.</summary>
        public override bool PerformClick() { Toggle(); base.PerformClick(); return true; }
        bool isChecked;
        public bool Checked
        {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
        }
        public void Toggle() => Checked = !Checked;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
        internal override string Describe() => (Checked ? "[x] " : "[ ] ") + base.Describe();
    }
    public class Switch : CompoundButton
    {
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>
    /// The Set... methods keep only a name for the image (its size, its resource name or "#" and
    /// the id), not the picture that Android's ImageView would draw.
    /// </summary>
    public class ImageView : View
    {
        string image;
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SetImageBitmap(Bitmap bm) => image = bm == null ? null : "bitmap " + bm.Width + "x" + bm.Height;
        public void SetImageResource(int resId) => image = Device.Current.Res.Name("Drawable", resId) ?? Device.Current.Res.Name("Mipmap", resId) ?? "#" + resId;
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => image = drawable?.Name;
        internal override string Describe() => (base.Describe() + (image != null ? " [" + image + "]" : "")).Trim();
    }
    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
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
    }
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public interface IListAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        protected BaseAdapter() { }
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        /// <summary>
        /// This has an empty body here, while Android's BaseAdapter tells its observers so that
        /// attached lists redraw; no notice is needed because ListView asks its adapter for every
        /// row each time the screen is read.
        /// </summary>
        public virtual void NotifyDataSetChanged() { }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Box(this[position]);
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }
        internal bool PerformItemLongClick(View view, int position, long id)
        {
            if (ItemLongClick == null) return false;
            var e = new ItemLongClickEventArgs(true, this, view, position, id);
            ItemLongClick(this, e);
            return e.Handled;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    /// <summary>A list whose rows its adapter draws (GetView is asked for each row when the screen is read).</summary>
    public class ListView : AdapterView
    {
        IListAdapter adapter;
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IListAdapter Adapter { get => adapter; set => adapter = value; }
        /// <summary>
        /// Only None and Single exist in this stub's ChoiceMode, unlike Android, which also has
        /// multiple-choice modes, and setting it here tracks no checked items.
        /// </summary>
        public ChoiceMode ChoiceMode { get; set; }

        /// <summary>
        /// The convertView is always null, so the adapter builds a new row on every call, unlike
        /// Android, which hands back a recycled row when it has one.
        /// </summary>
        View Row(int position) => adapter.GetView(position, null, this);
        internal void PerformItemClick(int position) => PerformItemClick(Row(position), position, adapter.GetItemId(position));
        internal void PerformItemLongClick(int position) => PerformItemLongClick(Row(position), position, adapter.GetItemId(position));

        internal override void PrintMore(StringBuilder sb, int depth)
        {
            if (adapter == null) return;
            for (int i = 0; i < adapter.Count; i++)
            {
                var texts = Walk(Row(i)).Where(v => v.IsShown).OfType<TextView>().Select(t => t.Text).Where(t => t.Length > 0);
                sb.Append(' ', depth * 2).Append("row ").Append(i).Append(": ").AppendLine(string.Join(" | ", texts).Replace("\n", "\\n"));
            }
            if (adapter.Count == 0) sb.Append(' ', depth * 2).AppendLine("(no rows)");
        }
    }
}

namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object { }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
    }

    /// <summary>Records the address it is told to load; loads nothing.</summary>
    public class WebView : View
    {
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        /// <summary>
        /// The client is ignored, unlike Android, where it receives the page's loading callbacks;
        /// Settings values are likewise only stored.
        /// </summary>
        public void SetWebViewClient(WebViewClient client) { }
        public void LoadUrl(string url) => Url = url;
        internal override string Describe() => ("url=" + (Url ?? "(none)") + " " + base.Describe()).Trim();
    }
}
