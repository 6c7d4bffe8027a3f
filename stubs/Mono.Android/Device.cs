// Stand-in for the Android device and OS the app runs on (no part of Mono.Android's API): one UI
// thread with its SynchronizationContext, the activity back stack, the application's private storage
// under a data folder, runtime permissions, notifications, the camera's next picture, network and
// location switches, and the screen as text. stubs/Device (the host program) and the tests drive it.
//
// Hooks for the other stand-ins (AndroidHUD, ZXing.Net.Mobile, SignaturePad, Gcm.Client, Support):
//   Device.Current                      the running device
//   ShowHud(text) / DismissHud() / HudToast(text)     what AndHUD shows
//   Task<string> Scan(View overlay)     opens the scanner screen; `scan TEXT` answers TEXT, `scan` / back null
//   IStrokeTarget                       a view implementing it gets the strokes of `draw X,Y X,Y ...`
//   IScreenText                         a view implementing it adds its text to its screen line
//   push: a broadcast with action PushAction and extras "type" / "payload" reaches the app's receivers
//         whose [IntentFilter] names that action (Context.SendBroadcast works the same way)
//   permissions: Context.CheckSelfPermission, Activity.RequestPermissions,
//         Activity.ShouldShowRequestPermissionRationale (the real API 23 members)
//   Post(action) / IsUiThread           the UI thread
// The data folder: files/, shared_prefs/NAME.xml (Android's format), sdcard/
// (external storage), system/permissions.txt (the runtime grants).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    /// <summary>A view that takes the strokes of the `draw` command (the signature pad).</summary>
    public interface IStrokeTarget { void AddStroke(System.Drawing.PointF[] points); }

    /// <summary>A view that tells the screen print what it shows.</summary>
    public interface IScreenText { string ScreenText { get; } }

    public sealed class Device : IDisposable
    {
        public const string PushAction = "com.google.android.c2dm.intent.RECEIVE";
        public static Device Current { get; private set; }

        public string DataDir { get; }
        public int Cameras { get; }
        public Assembly AppAssembly { get; }
        public bool NetworkOn { get; set; } = true;
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        /// <summary>The picture the camera takes next (bytes of an image file).</summary>
        public byte[] NextPicture { get; set; }
        /// <summary>How long the UI thread must stay quiet before a command's effects count as settled.</summary>
        const int QuietMs = 400;

        public Application Application { get; private set; }
        public Activity Top { get { lock (stack) return stack.LastOrDefault(); } }
        public IReadOnlyList<Activity> Stack { get { lock (stack) return stack.ToList(); } }
        public List<string> AllToasts { get; } = new List<string>();
        public string Hud { get; private set; }
        public IReadOnlyList<Notification> Notifications { get { lock (notes) return notes.Select(n => n.Value).ToList(); } }

        internal readonly AppResources Res;
        internal readonly Resources Resources;
        internal readonly PermissionStore Permissions;
        internal PermissionRequest PendingPermission;
        readonly List<Activity> stack = new List<Activity>();
        readonly List<KeyValuePair<int, Notification>> notes = new List<KeyValuePair<int, Notification>>();
        readonly List<string> newToasts = new List<string>(), newHud = new List<string>(), newErrors = new List<string>();
        readonly Dictionary<string, SharedPreferencesFile> prefs = new Dictionary<string, SharedPreferencesFile>();
        readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        internal readonly List<PendingIntent> PendingIntents = new List<PendingIntent>();
        internal readonly HashSet<int> OpenCameras = new HashSet<int>();
        readonly UiLoop loop;
        int background;

        public Device(string dataDir, int cameras, Assembly appAssembly, string resourcesDir = null)
        {
            DataDir = Path.GetFullPath(dataDir);
            Cameras = cameras;
            AppAssembly = appAssembly;
            foreach (var d in new[] { "files", "shared_prefs", "sdcard", "system" })
                Directory.CreateDirectory(Path.Combine(DataDir, d));
            Res = new AppResources(AppAssembly, resourcesDir);
            Resources = new Resources(this);
            Permissions = new PermissionStore(Path.Combine(DataDir, "system", "permissions.txt"), Res);
            HttpWatch.Ensure();
            Current = this;
            loop = new UiLoop(this);
        }

        public string PackageName => Res.PackageName;
        /// <summary>The id of a library's own view (as the Design library's snackbar_action), for `tap`.</summary>
        public int LibraryId(string name) => Res.LibraryId(name);
        public bool IsUiThread => loop.IsUiThread;

        // ---------------- the UI thread ----------------

        /// <summary>Runs the action on the UI thread, later.</summary>
        public void Post(System.Action action) => loop.Post(action);

        /// <summary>Runs the function on the UI thread and waits for it. What the app throws there is recorded
        /// as an app error ("!! app error" on the screen), as a crash would be on a phone.</summary>
        public T OnUi<T>(Func<T> f)
        {
            if (IsUiThread) return f();
            if (loop.Stopped) throw new ObjectDisposedException("the device is switched off");
            T result = default; System.Exception error = null;
            using var done = new ManualResetEventSlim();
            loop.Post(() => { try { result = f(); } catch (System.Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error is CommandException) throw error;
            if (error != null) Crash(error);
            return result;
        }
        public void OnUi(System.Action a) => OnUi(() => { a(); return 0; });

        /// <summary>Lets the UI thread run until it is idle, no HTTP request is open or queued work waits for the
        /// thread pool, and nothing new was posted for QuietMs, or until maxMs passed. True when it settled.</summary>
        public bool Settle(int maxMs = 3000)
        {
            var start = Environment.TickCount64;
            while (true)
            {
                var now = Environment.TickCount64;
                bool idle = loop.Idle && HttpWatch.InFlight == 0 && Volatile.Read(ref background) == 0 && ThreadPool.PendingWorkItemCount == 0;
                var last = Math.Max(loop.LastWork, Math.Max(HttpWatch.LastStop, Interlocked.Read(ref lastBackground)));
                if (idle && now - last >= QuietMs) return true;
                if (now - start >= maxMs) return false;
                Thread.Sleep(5);
            }
        }

        /// <summary>Lets ms milliseconds pass (the UI thread running), then settles.</summary>
        public void Wait(int ms) { Thread.Sleep(ms); Settle(); }

        internal void BackgroundBegin() => Interlocked.Increment(ref background);
        internal void BackgroundEnd() { Interlocked.Exchange(ref lastBackground, Environment.TickCount64); Interlocked.Decrement(ref background); }
        long lastBackground;

        /// <summary>
        /// Unlike a phone, where an uncaught exception on the UI thread ends the app's process, the
        /// error is only recorded and the UI loop goes on with the next posted action.
        /// </summary>
        internal void Crash(System.Exception e)
        {
            var text = e.GetType().FullName + ": " + e.Message;
            Console.Error.WriteLine("[device] uncaught on the UI thread: " + e);
            lock (newErrors) newErrors.Add(text);
        }

        // ---------------- start ----------------

        /// <summary>Starts the app as Android does: its [Application] class (once), then the launcher activity.</summary>
        public void Start()
        {
            OnUi(() =>
            {
                if (Application == null)
                {
                    var type = AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null && typeof(Application).IsAssignableFrom(t));
                    Application = type == null ? new Application() : (Application)Create(type);
                    Application.OnCreate();
                }
                var main = AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                    ?? throw new CommandException("no activity has MainLauncher = true");
                var intent = new Intent(Intent.ActionMain) { ComponentType = main };
                intent.AddFlags(ActivityFlags.NewTask);
                Launch(Application, intent, -1);
            });
            Settle();
        }

        internal static object Create(Type type)
        {
            var plain = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (plain != null) return plain.Invoke(null);
            var jni = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
            if (jni != null) return jni.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer });
            throw new MissingMethodException(type.FullName + " has no constructor Android could call");
        }

        // ---------------- activities ----------------

        internal void StartActivity(Context from, Intent intent, int requestCode) => Post(() => Launch(from, intent, requestCode));

        void Launch(Context from, Intent intent, int requestCode)
        {
            var caller = from as Activity;
            var type = intent.ComponentType;
            // An intent without a component type opens an activity only for the App info action.
            // Android would also match the app's own activity intent filters and other apps' ones.
            // It throws ActivityNotFoundException only when nothing matches.
            if (type == null)
            {
                if (intent.Action == Android.Provider.Settings.ActionApplicationDetailsSettings) type = typeof(AppInfoActivity);
                else throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }
            // Only the intent's flags decide single-top and clearing here. A LaunchMode set in
            // [Activity] is not read, unlike Android, which honours the manifest's launch mode.
            var flags = intent.Flags;
            bool singleTop = flags.HasFlag(ActivityFlags.SingleTop);
            if (flags.HasFlag(ActivityFlags.ClearTask) && flags.HasFlag(ActivityFlags.NewTask))
            {
                foreach (var a in Stack.AsEnumerable().Reverse()) Remove(a, false);
            }
            else if (flags.HasFlag(ActivityFlags.ClearTop))
            {
                var list = Stack.ToList();
                int at = list.FindLastIndex(a => a.GetType() == type && !a.IsFinishing);
                if (at >= 0)
                {
                    for (int i = list.Count - 1; i > at; i--) Remove(list[i], false);
                    if (singleTop) { NewIntent(list[at], intent); return; }
                    Remove(list[at], false);
                }
            }
            var top = Top;
            if (singleTop && top != null && top.GetType() == type && !top.IsFinishing) { NewIntent(top, intent); return; }

            var act = (Activity)Create(type);
            act.Attach(intent, requestCode >= 0 ? caller : null, requestCode, flags.HasFlag(ActivityFlags.NoHistory));
            if (top != null && top.State == Activity.Life.Resumed) top.PerformPause();
            lock (stack) stack.Add(act);
            act.PerformCreate();
            if (!act.IsFinishing && act == Top) { act.PerformStart(); act.PerformResume(); }
            if (top != null && top != act && Stack.Contains(top) && !top.IsFinishing)
            {
                if (top.NoHistory) top.Finish();
                else if (top.State != Activity.Life.Stopped) top.PerformStop();
            }
        }

        void NewIntent(Activity act, Intent intent)
        {
            if (act.State == Activity.Life.Resumed) act.PerformPause();
            act.PerformNewIntent(intent);
            ResumeTop();
        }

        internal void Finish(Activity act) => Post(() => Remove(act, true));

        void Remove(Activity act, bool resumeNext)
        {
            bool wasTop;
            lock (stack) { if (!stack.Contains(act)) return; wasTop = stack.Last() == act; stack.Remove(act); }
            if (act.State == Activity.Life.Resumed) act.PerformPause();
            if (act.State != Activity.Life.Stopped && act.State != Activity.Life.Created) act.PerformStop();
            act.PerformDestroy();
            if (act.ResultTo != null && Stack.Contains(act.ResultTo))
                act.ResultTo.PerformActivityResult(act.RequestCode, Result.Canceled, null);
            if (wasTop && resumeNext) ResumeTop();
        }

        void ResumeTop()
        {
            var top = Top;
            if (top == null || top.IsFinishing || top.State == Activity.Life.Resumed) return;
            if (top.State == Activity.Life.Stopped) top.PerformRestart();
            if (top.State != Activity.Life.Started) top.PerformStart();
            top.PerformResume();
        }

        // ---------------- services and broadcasts ----------------

        internal void SendBroadcast(Intent intent) => Post(() =>
        {
            var receivers = intent.ComponentType != null ? new[] { intent.ComponentType } : Receivers(intent.Action);
            foreach (var t in receivers)
            {
                var r = (BroadcastReceiver)Create(t);
                r.OnReceive(Application, intent);
            }
        });

        internal Type[] Receivers(string action) => AppAssembly.GetTypes()
            .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract)
            .Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)))
            .ToArray();

        internal ComponentName StartService(Intent intent)
        {
            var type = intent.ComponentType ?? throw new Java.Lang.IllegalStateException("Service Intent must be explicit: " + intent);
            Post(() =>
            {
                if (!services.TryGetValue(type, out var s))
                {
                    s = (Service)Create(type);
                    services[type] = s;
                    s.OnCreate();
                }
                s.OnStartCommand(intent, 0, ++s.StartId);
            });
            return new ComponentName(PackageName, type.FullName);
        }

        // ---------------- storage, system services ----------------

        internal readonly ContentResolver ContentResolver = new ContentResolver();
        readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();
        internal Java.Lang.Object SystemService(string name, Func<Java.Lang.Object> create)
        {
            lock (systemServices)
            {
                if (!systemServices.TryGetValue(name, out var s)) systemServices[name] = s = create();
                return s;
            }
        }

        internal SharedPreferencesFile Prefs(string name)
        {
            lock (prefs)
            {
                if (!prefs.TryGetValue(name, out var p))
                    prefs[name] = p = new SharedPreferencesFile(Path.Combine(DataDir, "shared_prefs", name + ".xml"));
                return p;
            }
        }

        internal void Notify(int id, Notification n)
        {
            lock (notes) { notes.RemoveAll(x => x.Key == id); notes.Add(new KeyValuePair<int, Notification>(id, n)); }
        }
        internal void CancelNotification(int id) { lock (notes) notes.RemoveAll(x => x.Key == id); }
        internal void CancelAllNotifications() { lock (notes) notes.Clear(); }

        internal void AddToast(string text)
        {
            lock (newToasts) { AllToasts.Add(text); newToasts.Add(text); }
        }

        public void ShowHud(string text) { Hud = text; lock (newHud) newHud.Add(text); }
        public void DismissHud() => Hud = null;
        public void HudToast(string text) { lock (newHud) newHud.Add(text); }

        // ---------------- scanner ----------------

        internal ScannerActivity.Request PendingScan;

        /// <summary>Opens the scanner screen (with the overlay view, if any) over the top activity. The task
        /// ends with the text of the code the `scan` command names, or null when the scan is cancelled.</summary>
        public Task<string> Scan(View overlay)
        {
            var req = new ScannerActivity.Request { Overlay = overlay };
            Post(() =>
            {
                PendingScan = req;
                Launch(Top ?? (Context)Application, new Intent(Application, typeof(ScannerActivity)), -1);
            });
            return req.Result.Task;
        }

        // ---------------- commands ----------------

        /// <summary>Runs one command (the README lists them), lets the UI settle, and returns the screen
        /// (preceded by the command's complaint, if it had one).</summary>
        public string Run(string command)
        {
            string note = null;
            try { note = Execute(command.Trim()); }
            catch (CommandException e) { note = "?? " + e.Message; }
            if (note == null || !note.StartsWith("??")) Settle();
            var screen = Screen();
            return note == null ? screen : note + "\n" + screen;
        }

        string Execute(string line)
        {
            var parts = line.Split(' ', 2);
            string verb = parts[0], rest = parts.Length > 1 ? parts[1].Trim() : "";
            string[] args = rest.Length == 0 ? new string[0] : rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "screen": return null;
                case "tap": Need(args, 1, "tap ID"); OnUi(() => Tap(args[0])); return null;
                case "type":
                    {
                        Need(args, 1, "type ID TEXT");
                        var text = rest.Substring(args[0].Length).TrimStart();
                        OnUi(() => TypeText(args[0], text)); return null;
                    }
                case "button": Need(args, 1, "button positive|negative|neutral"); OnUi(() => DialogButton(args[0])); return null;
                case "choose": OnUi(() => Choose(Number(args, 0, "choose N"))); return null;
                case "item":
                case "hold":
                    Need(args, 2, verb + " ID N");
                    OnUi(() => ListItem(args[0], Number(args, 1, verb + " ID N"), verb == "hold")); return null;
                case "menu": Need(args, 1, "menu ID"); OnUi(() => Menu(args[0])); return null;
                case "back": OnUi(Back); return null;
                case "date":
                    {
                        if (args.Length < 1 || !DateTime.TryParseExact(args[0], "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out var date))
                            throw new CommandException("usage: date YYYY-MM-DD");
                        OnUi(() => PickDate(date)); return null;
                    }
                case "allow":
                case "deny": OnUi(() => AnswerPermission(verb == "allow")); return null;
                case "camera":
                    {
                        if (rest.Length == 0) throw new CommandException("usage: camera FILE");
                        if (!File.Exists(rest)) throw new CommandException("no such file: " + rest);
                        NextPicture = File.ReadAllBytes(rest);
                        return "camera: the next picture is " + rest;
                    }
                case "scan": return ScanCommand(rest.Length == 0 ? null : rest);
                case "draw": OnUi(() => Draw(args)); return null;
                case "push":
                    {
                        Need(args, 2, "push TYPE JSON");
                        var json = rest.Substring(args[0].Length).TrimStart();
                        return OnUi(() => Push(args[0], json));
                    }
                case "notification": OnUi(() => TapNotification(Number(args, 0, "notification N [ACTION]"), args.Length > 1 ? string.Join(" ", args.Skip(1)) : null)); return null;
                case "network":
                    if (args.Length < 1 || (args[0] != "on" && args[0] != "off")) throw new CommandException("usage: network on|off");
                    NetworkOn = args[0] == "on"; return "network " + args[0];
                case "location":
                    {
                        if (args.Length < 2 || !double.TryParse(args[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lat)
                            || !double.TryParse(args[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lon))
                            throw new CommandException("usage: location LAT LON");
                        Latitude = lat; Longitude = lon; return $"location {lat.ToString(System.Globalization.CultureInfo.InvariantCulture)} {lon.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
                    }
                case "wait": Thread.Sleep(Number(args, 0, "wait MS")); return null;
                default: throw new CommandException("unknown command: " + verb);
            }
        }

        static void Need(string[] args, int n, string usage) { if (args.Length < n) throw new CommandException("usage: " + usage); }
        static int Number(string[] args, int i, string usage)
        {
            if (args.Length <= i || !int.TryParse(args[i], out var n)) throw new CommandException("usage: " + usage);
            return n;
        }

        Activity NeedTop() => Top ?? throw new CommandException("the app shows nothing (no activity)");

        /// <summary>The views on the screen: the open dialog's first, then the activity's.</summary>
        IEnumerable<View> Reachable()
        {
            var top = NeedTop();
            var dialog = top.Dialogs.LastOrDefault();
            var views = dialog != null ? dialog.Views() : Enumerable.Empty<View>();
            return top.ContentRoot == null ? views : views.Concat(View.Walk(top.ContentRoot));
        }

        View Find(string id)
        {
            if (!Res.Ids.TryGetValue(id, out var value)) throw new CommandException("no id named " + id);
            var views = Reachable().Where(v => v.Id == value).ToList();
            var view = views.FirstOrDefault(v => v.IsShown) ?? views.FirstOrDefault()
                ?? throw new CommandException(id + " is not on the screen");
            if (!view.IsShown) throw new CommandException(id + " is not shown");
            return view;
        }

        /// <summary>The app's shared preferences of that name (the default ones when null).</summary>
        public ISharedPreferences Preferences(string name = null) => Prefs(name ?? PackageName + "_preferences");

        void Tap(string id)
        {
            var v = Find(id);
            if (!v.Enabled) throw new CommandException(id + " is disabled");
            v.PerformClick();
        }

        void TypeText(string id, string text)
        {
            if (Find(id) is not EditText e) throw new CommandException(id + " is not a text field");
            if (!e.Enabled) throw new CommandException(id + " is disabled");
            e.RequestFocus();
            e.Text = text;
        }

        Dialog TopDialog() => NeedTop().Dialogs.LastOrDefault() ?? throw new CommandException("no dialog is open");

        void DialogButton(string which)
        {
            if (TopDialog() is not AlertDialog d) throw new CommandException("the open dialog has no buttons");
            var kind = which switch { "positive" => DialogButtonType.Positive, "negative" => DialogButtonType.Negative, "neutral" => DialogButtonType.Neutral, _ => throw new CommandException("usage: button positive|negative|neutral") };
            var b = d.GetButton((int)kind);
            if (b == null || !b.IsShown) throw new CommandException("the dialog has no " + which + " button");
            b.PerformClick();
        }

        void Choose(int n)
        {
            if (TopDialog() is not AlertDialog d || d.Items == null) throw new CommandException("the open dialog has no items");
            if (n < 0 || n >= d.Items.Length) throw new CommandException("no item " + n);
            d.ChooseItem(n);
        }

        void ListItem(string id, int n, bool hold)
        {
            if (Find(id) is not ListView list) throw new CommandException(id + " is not a list");
            if (list.Adapter == null || n < 0 || n >= list.Adapter.Count) throw new CommandException(id + " has no row " + n);
            if (hold) list.PerformItemLongClick(n); else list.PerformItemClick(n);
        }

        void Menu(string id)
        {
            var mode = NeedTop().CurrentActionMode ?? throw new CommandException("no action mode is open");
            if (!Res.Ids.TryGetValue(id, out var value)) throw new CommandException("no id named " + id);
            var item = mode.Items.FirstOrDefault(i => i.ItemId == value) ?? throw new CommandException("the menu has no " + id);
            mode.Click(item);
        }

        void Back()
        {
            if (PendingPermission != null) { AnswerPermission(false); return; }
            var top = NeedTop();
            var dialog = top.Dialogs.LastOrDefault();
            if (dialog != null) { if (dialog.Cancelable) dialog.Cancel(); return; }
            if (top.CurrentActionMode != null) { top.CurrentActionMode.Finish(); return; }
            top.OnBackPressed();
        }

        void PickDate(DateTime date)
        {
            if (TopDialog() is not DatePickerDialog d) throw new CommandException("no date picker is open");
            d.Pick(date);
        }

        void AnswerPermission(bool allow)
        {
            var req = PendingPermission;
            if (req == null)
            {
                if (Top is AppInfoActivity info) { info.Set(allow); return; }
                throw new CommandException("no permission request is open");
            }
            PendingPermission = null;
            foreach (var p in req.Asked) Permissions.Answer(p, allow);
            req.Deliver();
        }

        /// <summary>
        /// A negative requestCode is accepted here, unlike Android's Activity.requestPermissions,
        /// which throws IllegalArgumentException for it.
        /// </summary>
        internal void RequestPermissions(Activity act, string[] permissions, int requestCode)
        {
            var req = new PermissionRequest { Activity = act, Permissions = permissions, RequestCode = requestCode, Device = this };
            req.Asked = permissions.Where(p => Permissions.Check(p) != Permission.Granted && Permissions.CanAsk(p)).ToList();
            // A request made while another is open gets the current grants of every permission it
            // named. Android instead answers such a second request with empty permission and
            // result arrays.
            if (req.Asked.Count == 0 || PendingPermission != null) Post(req.Deliver);
            else PendingPermission = req;
        }

        string ScanCommand(string text)
        {
            var until = Environment.TickCount64 + 2000;
            while (OnUi(() => !(Top is ScannerActivity)) && Environment.TickCount64 < until) Thread.Sleep(20);
            return OnUi(() =>
            {
                if (Top is not ScannerActivity s) throw new CommandException("no scanner is open");
                s.Answer(text);
                return (string)null;
            });
        }

        void Draw(string[] args)
        {
            var points = new List<System.Drawing.PointF>();
            foreach (var a in args)
            {
                var xy = a.Split(',');
                if (xy.Length != 2 || !float.TryParse(xy[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x)
                    || !float.TryParse(xy[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y))
                    throw new CommandException("usage: draw X,Y X,Y ...");
                points.Add(new System.Drawing.PointF(x, y));
            }
            if (points.Count == 0) throw new CommandException("usage: draw X,Y X,Y ...");
            var pad = Reachable().Where(v => v.IsShown).OfType<IStrokeTarget>().FirstOrDefault()
                ?? throw new CommandException("no signature pad is on the screen");
            pad.AddStroke(points.ToArray());
        }

        string Push(string type, string json)
        {
            if (Receivers(PushAction).Length == 0) throw new CommandException("not yet: no receiver takes " + PushAction);
            var intent = new Intent(PushAction);
            intent.PutExtra("type", type);
            intent.PutExtra("payload", Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
            intent.PutExtra("from", "gcm");
            SendBroadcast(intent);
            return null;
        }

        void TapNotification(int id, string action)
        {
            Notification n;
            lock (notes) n = notes.FirstOrDefault(x => x.Key == id).Value;
            if (n == null) throw new CommandException("no notification " + id);
            if (action != null)
            {
                var a = n.Actions?.FirstOrDefault(x => string.Equals(x.Title, action, StringComparison.OrdinalIgnoreCase))
                    ?? throw new CommandException("notification " + id + " has no action " + action);
                a.ActionIntent?.Send();
                return;
            }
            if (n.Flags.HasFlag(NotificationFlags.AutoCancel)) CancelNotification(id);
            n.ContentIntent?.Send();
        }

        // ---------------- the screen ----------------

        /// <summary>What the user sees now; toasts, HUD messages and errors since the last call.</summary>
        public string Screen() => OnUi(() =>
        {
            var sb = new StringBuilder();
            var list = Stack;
            var top = list.LastOrDefault();
            if (top == null) sb.AppendLine("== (no activity: the app is closed) ==");
            else
            {
                sb.Append("== ").Append(top.GetType().Name).Append(" ==");
                if (list.Count > 1) sb.Append("  (under it: ").Append(string.Join(", ", list.Take(list.Count - 1).Select(a => a.GetType().Name))).Append(')');
                sb.AppendLine();
                top.Print(sb);
                if (top.CurrentActionMode != null)
                {
                    var m = top.CurrentActionMode;
                    sb.Append("-- action mode \"").Append(m.Title).Append("\": ")
                      .AppendLine(string.Join(", ", m.Items.Select(i => Res.Name("Id", i.ItemId) + " \"" + i.Title + "\"")));
                }
                foreach (var d in top.Dialogs) d.Print(sb);
            }
            if (PendingPermission != null)
                sb.Append("-- permission request: ").Append(string.Join(", ", PendingPermission.Asked))
                  .AppendLine(" (allow | deny)");
            if (Hud != null) sb.Append("hud: ").AppendLine(Hud);
            lock (newHud) { foreach (var h in newHud.Where(h => h != Hud)) sb.Append("hud said: ").AppendLine(h); newHud.Clear(); }
            lock (newToasts) { foreach (var t in newToasts) sb.Append("toast: ").AppendLine(t); newToasts.Clear(); }
            lock (notes)
                foreach (var kv in notes)
                {
                    sb.Append("notification ").Append(kv.Key).Append(": ").Append(kv.Value.Title).Append(" | ").Append(kv.Value.Text);
                    if (kv.Value.Actions?.Length > 0) sb.Append(" | actions: ").Append(string.Join(", ", kv.Value.Actions.Select(a => a.Title)));
                    sb.AppendLine();
                }
            lock (newErrors) { foreach (var e in newErrors) sb.Append("!! app error: ").AppendLine(e); newErrors.Clear(); }
            return sb.ToString().TrimEnd('\n');
        });

        public void Dispose()
        {
            loop.Stop();
            if (Current == this) Current = null;
        }
    }

    /// <summary>A command the device cannot carry out (bad syntax, no such view, ...).</summary>
    public sealed class CommandException : System.Exception
    {
        public CommandException(string message) : base(message) { }
    }

    /// <summary>The UI thread: runs what is posted to it, one at a time, with its SynchronizationContext set.</summary>
    sealed class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<System.Action> queue = new BlockingCollection<System.Action>();
        readonly Thread thread;
        readonly Device device;
        volatile bool busy;
        long lastWork = Environment.TickCount64;

        public UiLoop(Device device)
        {
            this.device = device;
            thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == thread;
        public bool Idle => queue.Count == 0 && !busy;
        public long LastWork => Interlocked.Read(ref lastWork);

        public void Post(System.Action a)
        {
            Interlocked.Exchange(ref lastWork, Environment.TickCount64);
            try { queue.Add(a); } catch (InvalidOperationException) { } // switched off
        }
        public bool Stopped => queue.IsAddingCompleted;
        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => device.OnUi(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
        public void Stop() => queue.CompleteAdding();

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var a in queue.GetConsumingEnumerable())
            {
                busy = true;
                try { a(); }
                catch (System.Exception e) { device.Crash(e); }
                finally { busy = false; Interlocked.Exchange(ref lastWork, Environment.TickCount64); }
            }
        }
    }

    /// <summary>Counts the HTTP requests in flight (System.Net.Http's own telemetry), so a command waits for its answers.</summary>
    sealed class HttpWatch : EventListener
    {
        static HttpWatch instance;
        static int inFlight;
        static long lastStop;
        public static int InFlight => Volatile.Read(ref inFlight);
        /// <summary>When the last request ended (its answer is then read and handed to the app).</summary>
        public static long LastStop => Interlocked.Read(ref lastStop);
        public static void Ensure() { if (instance == null) instance = new HttpWatch(); }

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http") EnableEvents(source, EventLevel.Informational);
        }
        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart") Interlocked.Increment(ref inFlight);
            else if (e.EventName == "RequestStop")
            {
                Interlocked.Exchange(ref lastStop, Environment.TickCount64);
                if (Interlocked.Decrement(ref inFlight) < 0) Interlocked.Exchange(ref inFlight, 0);
            }
        }
    }

    /// <summary>Runtime permissions of the installed app, kept in the data folder.</summary>
    sealed class PermissionStore
    {
        /// <summary>
        /// Only these count as runtime permissions. Any other declared permission is granted at
        /// install, even ones Android treats as dangerous (such as WRITE_CONTACTS or CALL_PHONE),
        /// which a phone would make the app ask for.
        /// </summary>
        static readonly HashSet<string> Dangerous = new HashSet<string> {
            "android.permission.CAMERA", "android.permission.WRITE_EXTERNAL_STORAGE", "android.permission.READ_EXTERNAL_STORAGE",
            "android.permission.READ_PHONE_STATE", "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION",
            "android.permission.RECORD_AUDIO", "android.permission.READ_CONTACTS", "android.permission.SEND_SMS" };
        readonly string file;
        readonly AppResources res;
        readonly Dictionary<string, int> state = new Dictionary<string, int>(); // 1 granted, -n denied n times

        public PermissionStore(string file, AppResources res)
        {
            this.file = file; this.res = res;
            if (File.Exists(file))
                foreach (var line in File.ReadAllLines(file))
                {
                    var p = line.Split(' ');
                    if (p.Length == 2 && int.TryParse(p[1], out var v)) state[p[0]] = v;
                }
        }

        public Permission Check(string p)
        {
            if (!res.Permissions.Contains(p)) return Permission.Denied;
            if (!Dangerous.Contains(p)) return Permission.Granted;
            lock (state) return state.TryGetValue(p, out var v) && v > 0 ? Permission.Granted : Permission.Denied;
        }
        /// <summary>Asked once and denied: the app should explain before asking again.</summary>
        public bool ShowRationale(string p) { lock (state) return state.TryGetValue(p, out var v) && v == -1; }
        /// <summary>Declared, and not denied twice ("don't ask again").</summary>
        public bool CanAsk(string p) { lock (state) return res.Permissions.Contains(p) && !(state.TryGetValue(p, out var v) && v <= -2); }

        public void Answer(string p, bool allow)
        {
            lock (state)
            {
                state.TryGetValue(p, out var v);
                Set(p, allow ? 1 : Math.Min(v, 0) - 1);
            }
        }
        public void Set(string p, int v)
        {
            lock (state) { state[p] = v; File.WriteAllLines(file, state.Select(kv => kv.Key + " " + kv.Value)); }
        }
        public IEnumerable<string> Declared => res.Permissions.Where(Dangerous.Contains);
    }

    sealed class PermissionRequest
    {
        public Device Device;
        public Activity Activity;
        public string[] Permissions;
        public List<string> Asked;
        public int RequestCode;
        public void Deliver()
        {
            var results = Permissions.Select(p => Device.Permissions.Check(p)).ToArray();
            Activity.OnRequestPermissionsResult(RequestCode, Permissions, results);
        }
    }

    /// <summary>The scanner's screen (ZXing's own activity on a phone): the overlay view over the camera.</summary>
    sealed class ScannerActivity : Activity
    {
        internal sealed class Request
        {
            public View Overlay;
            public TaskCompletionSource<string> Result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
        Request request;
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            request = Device.PendingScan; Device.PendingScan = null;
            if (request?.Overlay != null)
            {
                (request.Overlay.Parent as ViewGroup)?.RemoveView(request.Overlay);
                SetContentView(request.Overlay);
            }
            else { var t = new TextView(this) { Text = "Scanning..." }; SetContentView(t); }
        }
        public void Answer(string text) { request?.Result.TrySetResult(text); Finish(); }
        public override void OnBackPressed() => Answer(null);
        protected override void OnDestroy() { base.OnDestroy(); request?.Result.TrySetResult(null); }
        internal override void PrintHeader(StringBuilder sb) => sb.AppendLine("  [scanner: the camera looks for a code (scan TEXT | scan)]");
    }

    /// <summary>The system's App info screen (Settings.ActionApplicationDetailsSettings): `allow` / `deny` switch the app's permissions.</summary>
    sealed class AppInfoActivity : Activity
    {
        internal void Set(bool allow)
        {
            foreach (var p in Device.Permissions.Declared) Device.Permissions.Set(p, allow ? 1 : 0);
        }
        internal override void PrintHeader(StringBuilder sb)
        {
            sb.AppendLine("  [App info " + Device.PackageName + ": permissions (allow | deny switches them all)]");
            foreach (var p in Device.Permissions.Declared) sb.AppendLine("  " + p + ": " + (Device.Permissions.Check(p) == Permission.Granted ? "allowed" : "denied"));
        }
    }
}
