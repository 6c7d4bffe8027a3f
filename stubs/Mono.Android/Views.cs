// Stand-in for Mono.Android's Android.Views: View and ViewGroup (a tree the screen print walks),
// LayoutInflater (building views from the app's Resources/layout XML), menus and ActionMode (from
// Resources/menu XML), Window, SurfaceView and its holder callbacks, and Android.Views.Animations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    [Flags] public enum WindowManagerFlags { KeepScreenOn = 0x80, Secure = 0x2000 }
    public enum WindowFeatures { NoTitle = 1 }
    public enum SurfaceType { PushBuffers = 3 }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
    }
    public class WindowManagerBadTokenException : Java.Lang.RuntimeException
    {
        public WindowManagerBadTokenException(string message) : base(message) { }
    }

    public interface IViewParent { }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        int[] padding = new int[4];
        internal System.Action DefaultClick;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public virtual int Id { get; set; } = NoId;
        public IViewParent Parent { get; internal set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public string ContentDescription { get; set; }
        public bool IsFocused { get; private set; }
        public Color? BackgroundColor { get; private set; }

        /// <summary>Visible, and so is every parent.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (!(Parent is View p) || p.IsShown);

        public event EventHandler Click;

        /// <summary>The Click handlers when there are any, else the view's own behaviour.</summary>
        public virtual bool PerformClick()
        {
            if (Click != null) { Click(this, EventArgs.Empty); return true; }
            if (DefaultClick != null) { DefaultClick(); return true; }
            return false;
        }

        public bool RequestFocus()
        {
            // Focus moves to this view and true is returned whatever the view's focusable state,
            // where Android returns false for a view that cannot take focus.
            var root = this; while (root.Parent is View p) root = p;
            foreach (var v in Walk(root)) v.IsFocused = false;
            IsFocused = true;
            return true;
        }

        public virtual void SetBackgroundColor(Color color) => BackgroundColor = color;
        /// <summary>
        /// Does nothing, so no animation runs and the view stays where it is, unlike Android;
        /// TranslateAnimation below likewise ignores its deltas.
        /// </summary>
        public void StartAnimation(Android.Views.Animations.Animation animation) { }

        public void SetPadding(int left, int top, int right, int bottom) => padding = new[] { left, top, right, bottom };
        public int PaddingLeft => padding[0];
        public int PaddingRight => padding[2];

        public View FindViewById(int id) => Walk(this).FirstOrDefault(v => v.Id == id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public static View Inflate(Context context, int resource, ViewGroup root) => new LayoutInflater(context).Inflate(resource, root);

        internal virtual IEnumerable<View> ChildViews => Enumerable.Empty<View>();
        /// <summary>What the screen print tells about the view besides its kind and id.</summary>
        internal virtual string Describe() => ContentDescription != null ? "\"" + ContentDescription + "\"" : "";
        internal virtual void PrintMore(StringBuilder sb, int depth) { }

        internal static IEnumerable<View> Walk(View root)
        {
            yield return root;
            foreach (var c in root.ChildViews.ToList())
                foreach (var v in Walk(c)) yield return v;
        }

        static readonly HashSet<string> Plain = new HashSet<string> { "LinearLayout", "RelativeLayout", "FrameLayout", "ViewGroup" };

        internal static void Print(View v, StringBuilder sb, int depth)
        {
            var device = Device.Current;
            var described = v.Describe();
            if (v is IScreenText st && !string.IsNullOrEmpty(st.ScreenText)) described = (described + " " + st.ScreenText).Trim();
            bool hasId = v.Id != NoId && v.Id != 0;
            bool line = hasId || (v is ViewGroup ? !Plain.Contains(v.GetType().Name) : described.Length > 0);
            if (line)
            {
                sb.Append(' ', depth * 2).Append(v.GetType().Name);
                if (hasId) sb.Append(' ').Append(device.Res.Name("Id", v.Id) ?? "#" + v.Id);
                if (described.Length > 0) sb.Append(' ').Append(described);
                if (v.Visibility == ViewStates.Gone) sb.Append(" (gone)");
                else if (v.Visibility == ViewStates.Invisible) sb.Append(" (invisible)");
                if (!v.Enabled) sb.Append(" (disabled)");
                sb.AppendLine();
            }
            if (v.Visibility != ViewStates.Visible) return;
            int d = line ? depth + 1 : depth;
            foreach (var c in v.ChildViews.ToList()) Print(c, sb, d);
            v.PrintMore(sb, d);
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override IEnumerable<View> ChildViews => children;
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            // An index past the end appends the child here, where Android throws
            // IndexOutOfBoundsException.
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
            child.Parent = this;
        }
        public virtual void RemoveView(View view)
        {
            if (children.Remove(view)) view.Parent = null;
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        internal LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        /// <summary>Builds the views of Resources/layout/NAME.xml; attached to root when asked (and root is returned).</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Inflater.Inflate(Context, resource, root, attachToRoot);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<Item> Items = new List<Item>();
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var i = new Item { ItemId = itemId, Title = title };
            Items.Add(i);
            return i;
        }

        internal sealed class Item : Java.Lang.Object, IMenuItem
        {
            public int ItemId { get; set; }
            public string Title { get; set; }
        }
    }

    /// <summary>Fills menus from Resources/menu/NAME.xml.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        public MenuInflater(Context context) { this.context = context; }
        public void Inflate(int menuRes, IMenu menu) => Inflater.InflateMenu(context, menuRes, menu);
    }

    public class ActionMode : Java.Lang.Object
    {
        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }

        readonly Android.App.Activity activity;
        readonly ICallback callback;
        bool finished;
        readonly Menu menu = new Menu();

        internal ActionMode(Android.App.Activity activity, ICallback callback) { this.activity = activity; this.callback = callback; }

        public string Title { get; set; }
        public MenuInflater MenuInflater => new MenuInflater(activity);
        public IMenu Menu => menu;
        internal IEnumerable<IMenuItem> Items => menu.Items;
        public void Finish()
        {
            if (finished) return;
            finished = true;
            if (activity.CurrentActionMode == this) activity.CurrentActionMode = null;
            callback.OnDestroyActionMode(this);
        }
        internal void Click(IMenuItem item) => callback.OnActionItemClicked(this, item);
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context) { }
        /// <summary>
        /// Every Window method does nothing, so flags such as Secure and KeepScreenOn have no
        /// effect, and RequestFeature always reports true.
        /// </summary>
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }
        public void AddFlags(WindowManagerFlags flags) { }
        public bool RequestFeature(WindowFeatures featureId) => true;
        public void SetLayout(int width, int height) { }
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
        void RemoveCallback(ISurfaceHolderCallback callback);
        void SetType(SurfaceType type);
    }

    /// <summary>A drawing surface: its holder's callbacks run when it shows (the activity resumed) and when it goes.</summary>
    public class SurfaceView : View
    {
        readonly SurfaceHolder holder;
        public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs) { holder = new SurfaceHolder(this); }

        public ISurfaceHolder Holder => holder;
        /// <summary>
        /// The surface is created only when Show is called on a shown view, rather than when
        /// Android attaches the view to a window.
        /// </summary>
        internal void Show() { if (IsShown) holder.Create(); }
        internal void Hide() => holder.Destroy();
        internal override string Describe() => holder.Showing != null ? "[" + holder.Showing + "]" : holder.Created ? "[surface]" : "[no surface]";

        internal sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            readonly List<ISurfaceHolderCallback> callbacks = new List<ISurfaceHolderCallback>();
            readonly SurfaceView view;
            internal bool Created;
            /// <summary>What is drawn on it (the camera sets its preview here).</summary>
            internal string Showing;
            public SurfaceHolder(SurfaceView view) { this.view = view; }
            public void AddCallback(ISurfaceHolderCallback callback) { if (!callbacks.Contains(callback)) callbacks.Add(callback); }
            public void RemoveCallback(ISurfaceHolderCallback callback) => callbacks.Remove(callback);
            public void SetType(SurfaceType type) { }
            internal void Create()
            {
                if (Created) return;
                Created = true;
                var m = view.Context.Resources.DisplayMetrics;
                foreach (var c in callbacks.ToList()) c.SurfaceCreated(this);
                // SurfaceChanged always reports Rgba8888 and the whole display's size, not the
                // view's own size as Android does.
                foreach (var c in callbacks.ToList()) c.SurfaceChanged(this, Format.Rgba8888, m.WidthPixels, m.HeightPixels);
            }
            internal void Destroy()
            {
                if (!Created) return;
                Created = false;
                foreach (var c in callbacks.ToList()) c.SurfaceDestroyed(this);
                Showing = null;
            }
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public bool FillAfter { get; set; }
        public bool FillEnabled { get; set; }
    }

    public class TranslateAnimation : Animation
    {
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { }
    }
}
