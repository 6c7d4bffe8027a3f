// Stand-in for Mono.Android's Android.App: the manifest attributes, Application, Activity (its
// lifecycle run by StandIn.Device), Service / IntentService, dialogs (AlertDialog, DatePickerDialog),
// notifications, PendingIntent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool ExcludeFromRecents { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) { }
        /// <summary>The running application.</summary>
        public static Context Context => Device.Current?.Application;
        public virtual void OnCreate() { }
        public override Context ApplicationContext => this;
    }

    public class Activity : ContextWrapper
    {
        internal enum Life { Initial, Created, Started, Resumed, Paused, Stopped, Destroyed }
        internal Life State;
        internal Activity ResultTo;
        internal int RequestCode = -1;
        internal bool NoHistory;
        internal View ContentRoot;
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        internal ActionMode CurrentActionMode;
        readonly Dictionary<int, Dialog> managedDialogs = new Dictionary<int, Dialog>();
        Window window;
        LayoutInflater inflater;

        public Activity() { }
        public Activity(IntPtr javaReference, JniHandleOwnership transfer) { }

        internal void Attach(Intent intent, Activity resultTo, int requestCode, bool noHistory)
        {
            Intent = intent; ResultTo = resultTo; RequestCode = requestCode; NoHistory = noHistory;
        }

        public Intent Intent { get; set; }
        public virtual Window Window => window ??= new Window(this);
        public virtual LayoutInflater LayoutInflater => inflater ??= new LayoutInflater(this);
        public Application Application => Device.Application;
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed => State == Life.Destroyed;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        protected virtual Dialog OnCreateDialog(int id) => null;
        protected virtual void OnPrepareDialog(int id, Dialog dialog) { }

        /// <summary>
        /// OnCreate always gets a null bundle here, so saved instance state is never restored; on
        /// Android a recreated activity receives its saved state.
        /// </summary>
        internal void PerformCreate() { State = Life.Created; OnCreate(null); }
        internal void PerformStart() { State = Life.Started; OnStart(); }
        internal void PerformRestart() { OnRestart(); }
        internal void PerformResume()
        {
            State = Life.Resumed;
            OnResume();
            ShowSurfaces();
        }
        internal void PerformPause() { State = Life.Paused; OnPause(); }
        internal void PerformStop()
        {
            State = Life.Stopped;
            OnStop();
            if (ContentRoot != null) foreach (var s in View.Walk(ContentRoot).OfType<SurfaceView>()) s.Hide();
        }
        internal void PerformDestroy()
        {
            IsFinishing = true;
            foreach (var d in Dialogs.ToList()) d.Dismiss();
            CurrentActionMode?.Finish();
            OnDestroy();
            State = Life.Destroyed;
        }
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
        public virtual void SetContentView(View view)
        {
            ContentRoot = view;
            if (State == Life.Resumed) ShowSurfaces();
        }
        /// <summary>The window shows: its surfaces are created (their holders' callbacks run).</summary>
        void ShowSurfaces() => Device.Post(() => { if (State == Life.Resumed && ContentRoot != null) foreach (var s in View.Walk(ContentRoot).OfType<SurfaceView>()) s.Show(); });

        public virtual View FindViewById(int id) => ContentRoot?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public bool RequestWindowFeature(WindowFeatures featureId) => Window.RequestFeature(featureId);

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Device.Finish(this);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(this, intent, requestCode);

        /// <summary>Runs now when on the UI thread, else posts to it.</summary>
        public void RunOnUiThread(System.Action action)
        {
            if (Device.IsUiThread) action(); else Device.Post(action);
        }

        public ActionMode StartActionMode(ActionMode.ICallback callback)
        {
            var mode = new ActionMode(this, callback);
            if (!callback.OnCreateActionMode(mode, mode.Menu)) return null;
            CurrentActionMode?.Finish();
            CurrentActionMode = mode;
            callback.OnPrepareActionMode(mode, mode.Menu);
            return mode;
        }

        [Obsolete] public void ShowDialog(int id)
        {
            if (!managedDialogs.TryGetValue(id, out var d))
            {
                d = OnCreateDialog(id);
                if (d == null) throw new ArgumentException("Activity#onCreateDialog did not create a dialog for id " + id);
                managedDialogs[id] = d;
            }
            OnPrepareDialog(id, d);
            d.Show();
        }

        public void RequestPermissions(string[] permissions, int requestCode) => Device.RequestPermissions(this, permissions, requestCode);
        public bool ShouldShowRequestPermissionRationale(string permission) => Device.Permissions.ShowRationale(permission);

        internal virtual void PrintHeader(StringBuilder sb) { }
        internal void Print(StringBuilder sb)
        {
            PrintHeader(sb);
            if (ContentRoot != null) View.Print(ContentRoot, sb, 1);
        }
    }

    public abstract class Service : ContextWrapper
    {
        internal int StartId;
        public virtual void OnCreate() { }
        [return: GeneratedEnum]
        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
    }

    /// <summary>Handles each start's intent on a worker thread, one at a time.</summary>
    public abstract class IntentService : Service
    {
        readonly object gate = new object();
        /// <summary>
        /// The name is ignored here; Android uses it to name the worker thread.
        /// </summary>
        protected IntentService(string name) { }
        protected abstract void OnHandleIntent(Intent intent);
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var device = Device;
            device.BackgroundBegin();
            // Each start runs on its own pool thread, and the lock lets one through at a time, so
            // unlike Android's single queue the starts need not run in the order they arrived.
            Task.Run(() =>
            {
                try { lock (gate) OnHandleIntent(intent); }
                catch (System.Exception e) { device.Crash(e); }
                finally { device.BackgroundEnd(); }
            });
            return StartCommandResult.NotSticky;
        }
    }

    public class Dialog : Java.Lang.Object
    {
        Activity owner;
        Window window;
        internal bool Cancelable = true;
        internal string TitleText;
        internal View Content;

        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public Window Window => window ??= new Window(Context);
        public bool IsShowing { get; private set; }

        public void SetCancelable(bool flag) => Cancelable = flag;
        /// <summary>
        /// Ignored in this stub; on Android it decides whether a touch outside the dialog cancels
        /// it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public virtual void SetTitle(string title) => TitleText = title;

        public virtual void Show()
        {
            if (IsShowing) return;
            var device = Device.Current;
            // A dialog made with a context that is not an Activity, such as the application, is
            // attached here to the top activity; on Android such a dialog fails to show with a
            // bad-token exception.
            owner = Context as Activity ?? device.Top;
            if (owner == null || owner.IsDestroyed)
                throw new WindowManagerBadTokenException("Unable to add window -- token null is not valid; is your activity running?");
            owner.Dialogs.Add(this);
            IsShowing = true;
        }
        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            owner?.Dialogs.Remove(this);
        }
        /// <summary>
        /// Here cancelling only dismisses; on Android it also runs the dialog's cancel listener.
        /// </summary>
        public void Cancel() => Dismiss();

        internal virtual IEnumerable<View> Views() => Content == null ? Enumerable.Empty<View>() : View.Walk(Content);
        internal virtual void PrintBody(StringBuilder sb) { if (Content != null) View.Print(Content, sb, 1); }
        internal void Print(StringBuilder sb)
        {
            sb.Append("-- dialog");
            if (!string.IsNullOrEmpty(TitleText)) sb.Append(": ").Append(TitleText);
            sb.AppendLine(Cancelable ? " --" : " (not cancelable) --");
            PrintBody(sb);
        }
    }

    public class AlertDialog : Dialog
    {
        internal string Message;
        internal string[] Items;
        internal int CheckedItem = -1;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        readonly Dictionary<DialogButtonType, Button> buttons = new Dictionary<DialogButtonType, Button>();

        protected AlertDialog(Context context) : base(context) { }

        public void SetMessage(string message) => Message = message;
        public void SetView(View view) => Content = view;
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var which = (DialogButtonType)whichButton;
            var b = new Button(Context) { Text = text };
            b.DefaultClick = () => { handler?.Invoke(this, new DialogClickEventArgs(whichButton)); Dismiss(); };
            buttons[which] = b;
        }
        /// <summary>The button, or null when the dialog has none of that kind.</summary>
        public Button GetButton(int whichButton) => buttons.TryGetValue((DialogButtonType)whichButton, out var b) ? b : null;

        internal void ChooseItem(int n)
        {
            CheckedItem = n;
            ItemHandler?.Invoke(this, new DialogClickEventArgs(n));
        }

        internal override IEnumerable<View> Views() => base.Views().Concat(buttons.Values);
        internal override void PrintBody(StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(Message)) sb.Append("  message: ").AppendLine(Message);
            base.PrintBody(sb);
            if (Items != null)
                for (int i = 0; i < Items.Length; i++)
                    sb.Append("  item ").Append(i).Append(i == CheckedItem ? " (o) " : " ( ) ").AppendLine(Items[i]);
            foreach (var kv in buttons.OrderBy(b => -(int)b.Key))
                if (kv.Value.Visibility == ViewStates.Visible)
                    sb.Append("  button ").Append(kv.Key.ToString().ToLowerInvariant()).Append(" \"").Append(kv.Value.Text).Append('"')
                      .AppendLine(kv.Value.Enabled ? "" : " (disabled)");
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            string title, message;
            View view;
            string[] items;
            int checkedItem = -1;
            bool cancelable = true;
            EventHandler<DialogClickEventArgs> itemHandler;
            readonly List<Tuple<DialogButtonType, string, EventHandler<DialogClickEventArgs>>> buttons = new List<Tuple<DialogButtonType, string, EventHandler<DialogClickEventArgs>>>();

            public Builder(Context context) { this.context = context; }
            /// <summary>
            /// The theme is ignored here; on Android it styles the dialog.
            /// </summary>
            public Builder(Context context, int themeResId) { this.context = context; }

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetView(View view) { this.view = view; return this; }
            public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Neutral, text, handler);
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            { this.items = items; this.checkedItem = checkedItem; itemHandler = handler; return this; }

            Builder Button(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.RemoveAll(b => b.Item1 == which);
                buttons.Add(Tuple.Create(which, text, handler));
                return this;
            }

            public AlertDialog Create()
            {
                var d = new AlertDialog(context);
                d.SetTitle(title);
                d.Message = message;
                d.Content = view;
                d.Items = items; d.CheckedItem = checkedItem; d.ItemHandler = itemHandler;
                d.SetCancelable(cancelable);
                foreach (var b in buttons) d.SetButton((int)b.Item1, b.Item2, b.Item3);
                return d;
            }
            public AlertDialog Show() { var d = Create(); d.Show(); return d; }
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public DateTime DateTime { get; private set; }

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DateTime = new DateTime(year, monthOfYear + 1, dayOfMonth);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) => callBack?.Invoke(this, new DateSetEventArgs(DateTime)));
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }

        internal void Pick(DateTime date)
        {
            DateTime = date.Date;
            GetButton((int)DialogButtonType.Positive).PerformClick();
        }

        internal override void PrintBody(StringBuilder sb)
        {
            sb.Append("  date picker: ").Append(DateTime.ToString("yyyy-MM-dd")).AppendLine(" (date YYYY-MM-DD)");
            base.PrintBody(sb);
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date) { Date = date; }
            public DateTime Date { get; }
        }
    }

    [Flags] public enum PendingIntentFlags { UpdateCurrent = 0x8000000 }

    /// <summary>An intent to send later on the app's behalf. Like Android, asking again for the same kind,
    /// request code and intent (extras aside) gives the same PendingIntent; UpdateCurrent replaces its extras.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        enum Kind { Activity, Broadcast }
        readonly Kind kind;
        readonly int requestCode;
        readonly Intent intent;

        PendingIntent(Kind kind, int requestCode, Intent intent)
        { this.kind = kind; this.requestCode = requestCode; this.intent = new Intent(intent); }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => Get(Kind.Activity, requestCode, intent, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => Get(Kind.Broadcast, requestCode, intent, flags);

        static PendingIntent Get(Kind kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            var all = Device.Current.PendingIntents;
            lock (all)
            {
                var same = all.FirstOrDefault(p => p.kind == kind && p.requestCode == requestCode && p.intent.FilterEquals(intent));
                if (same != null)
                {
                    if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) same.intent.ReplaceExtras(intent.Extras);
                    return same;
                }
                var p = new PendingIntent(kind, requestCode, intent);
                all.Add(p);
                return p;
            }
        }

        public void Send()
        {
            var device = Device.Current;
            var i = new Intent(intent);
            if (kind == Kind.Activity) device.StartActivity(device.Application, i, -1);
            else device.SendBroadcast(i);
        }
    }

    public enum NotificationImportance { High = 4 }
    public enum NotificationPriority { Max = 2 }
    [Flags] public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4 }
    [Flags] public enum NotificationFlags { AutoCancel = 16 }

    public class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";

        public Bundle Extras { get; set; } = new Bundle();
        public PendingIntent ContentIntent { get; set; }
        public NotificationFlags Flags { get; set; }
        public Action[] Actions { get; set; }
        internal string Title => Extras.GetString(ExtraTitle);
        internal string Text => Extras.GetString(ExtraText);

        public class Action : Java.Lang.Object
        {
            /// <summary>
            /// The icon is dropped here; Android keeps it to draw the action button.
            /// </summary>
            public Action(int icon, string title, PendingIntent intent) { Title = title; ActionIntent = intent; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            readonly List<Action> actions = new List<Action>();
            public Builder(Context context) { }
            /// <summary>
            /// The channel id is dropped here; on Android it picks the channel the notification is
            /// posted to.
            /// </summary>
            public Builder(Context context, string channelId) { }
            public Builder SetContentTitle(string title) { n.Extras.PutString(ExtraTitle, title); return this; }
            public Builder SetContentText(string text) { n.Extras.PutString(ExtraText, text); return this; }
            /// <summary>
            /// The small icon, large icon, priority and defaults are accepted and dropped here, so
            /// the built notification carries none of them, unlike on Android.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel)
            { n.Flags = autoCancel ? n.Flags | NotificationFlags.AutoCancel : n.Flags & ~NotificationFlags.AutoCancel; return this; }
            public Builder SetPriority(int priority) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder AddAction(int icon, string title, PendingIntent intent) { actions.Add(new Action(icon, title, intent)); return this; }
            public Notification Build()
                => new Notification { Extras = new Bundle(n.Extras), ContentIntent = n.ContentIntent, Flags = n.Flags, Actions = actions.ToArray() };
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Nothing is kept: the id, name and importance are dropped, and CreateNotificationChannel
        /// registers nothing, whereas Android creates the channel.
        /// </summary>
        public NotificationChannel(string id, string name, [GeneratedEnum] NotificationImportance importance) { }
    }

    /// <summary>Keeps the posted notifications on the device (the screen print lists them).</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager() { }
        public void Notify(int id, Notification notification) => Device.Current.Notify(id, notification);
        public void Cancel(int id) => Device.Current.CancelNotification(id);
        public void CancelAll() => Device.Current.CancelAllNotifications();
        public void CreateNotificationChannel(NotificationChannel channel) { }
    }
}
