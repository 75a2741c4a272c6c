// Stand-in for the Android device itself: the UI thread and its message queue, the activity stack,
// resources read from the app's output folder, preferences, network, location, services, media
// store and the shown dialogs, toasts and notifications. The console (Console.cs) drives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Views;
using Android.Widget;

namespace Android.Device
{
    public sealed class Device : SynchronizationContext
    {
        internal static new Device Current { get; private set; }

        internal readonly Assembly App;
        internal readonly string Dir;
        internal readonly TextWriter output;
        readonly Queue<Action> queue = new Queue<Action>();
        readonly Thread ui;
        bool inTurn;
        long lastTurn;
        int http, workers, pendingLaunches;
        System.Diagnostics.ActivityListener httpListener;

        internal bool Ended;
        internal int ExitCode;

        internal readonly List<Activity> Stack = new List<Activity>();
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        internal readonly List<string> Events = new List<string>();
        internal readonly List<Notification> Notifications = new List<Notification>();
        internal readonly List<string> Media = new List<string>();
        internal readonly List<(BroadcastReceiver r, IntentFilter f, Context c)> Receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        internal readonly List<ILocationListener> LocationListeners = new List<ILocationListener>();
        readonly Dictionary<string, Prefs> prefs = new Dictionary<string, Prefs>();
        internal readonly Application Application = new Application();
        internal readonly Android.Content.Res.Resources Resources = new Android.Content.Res.Resources();
        internal readonly ContentResolver ContentResolver = new ContentResolver();

        internal bool Online = true, LocationOn = true;
        internal double Lat = 37.9755, Lon = 23.7348;
        internal string Token = "device-token-1";
        internal readonly List<string> Topics = new List<string>();

        Device(Assembly app, TextWriter output)
        {
            App = app;
            Dir = Path.GetDirectoryName(app.Location);
            this.output = TextWriter.Synchronized(output);
            Current = this;
            LoadResourceIds();
            httpListener = new System.Diagnostics.ActivityListener
            {
                ShouldListenTo = s => s.Name == "System.Net.Http",
                Sample = (ref System.Diagnostics.ActivityCreationOptions<System.Diagnostics.ActivityContext> o) => System.Diagnostics.ActivitySamplingResult.PropagationData,
                ActivityStarted = a => Interlocked.Increment(ref http),
                // The reply's body is read, and the await's continuation posted, after the request's end.
                ActivityStopped = a => { lock (queue) lastTurn = Environment.TickCount64; Interlocked.Decrement(ref http); },
            };
            System.Diagnostics.ActivitySource.AddActivityListener(httpListener);
            System.Net.Http.HttpClient.DefaultProxy = new NetProxy(System.Net.Http.HttpClient.DefaultProxy);
            ui = new Thread(Loop) { IsBackground = true, Name = "ui" };
            ui.Start();
        }

        // Starts the device with the app's MainLauncher activity and runs the console on the given streams.
        public static int Run(Assembly app, TextReader input, TextWriter output)
        {
            var d = new Device(app, output);
            var main = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (main == null) { output.WriteLine("!! no activity with MainLauncher = true"); return 1; }
            d.Launch(new Intent(d.Application, main), null, -1);
            int code = new DeviceConsole(d, input, d.output).Run();
            d.httpListener.Dispose();
            return code;
        }

        internal void End(int code)
        {
            lock (queue) { if (Ended) return; Ended = true; ExitCode = code; Monitor.PulseAll(queue); }
        }

        // ---- UI thread ----
        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action a;
                lock (queue)
                {
                    while (queue.Count == 0 && !Ended) Monitor.Wait(queue);
                    if (Ended) return;
                    a = queue.Dequeue();
                    inTurn = true;
                }
                try { a(); } catch (Exception e) { Report(e); }
                lock (queue) { inTurn = false; lastTurn = Environment.TickCount64; }
            }
        }

        internal bool OnUi => Thread.CurrentThread == ui;

        internal void Enqueue(Action a)
        {
            lock (queue) { if (Ended) return; queue.Enqueue(a); Monitor.PulseAll(queue); }
        }

        /// <summary>
        /// Queues the callback on the device's UI thread, unlike the base
        /// SynchronizationContext.Post, which hands it to the thread pool; once the device has
        /// ended, the callback is dropped.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        /// <summary>
        /// Like the base Send, it blocks until the callback has run, but it runs on the UI thread,
        /// and an exception is reported rather than thrown to the caller; after End the wait gives
        /// up without running it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        /// <summary>
        /// Returns this same instance, where the base class returns a new SynchronizationContext.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        internal void RunOnUi(Action a) { if (OnUi) a(); else Enqueue(a); }

        // Runs a on the UI thread and waits for it; exceptions are reported, not thrown.
        internal void Invoke(Action a)
        {
            if (OnUi) { Guard(a); return; }
            var done = new ManualResetEventSlim();
            Enqueue(() => { try { a(); } catch (Exception e) { Report(e); } finally { done.Set(); } });
            while (!done.Wait(50)) if (Ended) return;
        }

        internal void Guard(Action a) { try { a(); } catch (Exception e) { Report(e); } }

        // Runs a on a worker thread; the console waits for it before printing.
        internal void Work(Action a)
        {
            Interlocked.Increment(ref workers);
            Task.Run(() => { try { a(); } catch (Exception e) { Report(e); } finally { Interlocked.Decrement(ref workers); } });
        }

        internal void WorkAsync(Func<Task> f)
        {
            Interlocked.Increment(ref workers);
            Task.Run(async () => { try { await f(); } catch (Exception e) { Report(e); } finally { Interlocked.Decrement(ref workers); } });
        }

        internal void Report(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
            output.WriteLine("!! exception: " + e.GetType().FullName + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        internal void Event(string line) { lock (Events) Events.Add(line); }

        // Waits until the UI thread has been idle for 150 ms, no worker runs, no thread-pool work (the app's
        // Task.Run) is queued or running and no HTTP request is under way. The pool is read before the
        // queue, so work that ends in between has posted its continuation already.
        internal void WaitIdle(int timeoutMs = 30000)
        {
            long end = Environment.TickCount64 + timeoutMs;
            while (Environment.TickCount64 < end && !Ended)
            {
                ThreadPool.GetMaxThreads(out int max, out _);
                ThreadPool.GetAvailableThreads(out int free, out _);
                bool poolIdle = ThreadPool.PendingWorkItemCount == 0 && max == free;
                lock (queue)
                    if (queue.Count == 0 && !inTurn && Environment.TickCount64 - lastTurn >= 150
                        && poolIdle && Volatile.Read(ref http) <= 0 && Volatile.Read(ref workers) <= 0) return;
                Thread.Sleep(20);
            }
        }

        // ---- activities ----
        internal Activity Top => Stack.Count > 0 ? Stack[Stack.Count - 1] : null;

        internal void Launch(Intent intent, Activity caller, int requestCode)
        {
            Interlocked.Increment(ref pendingLaunches);
            Enqueue(() => { Interlocked.Decrement(ref pendingLaunches); DoLaunch(intent, caller, requestCode); });
        }

        void DoLaunch(Intent intent, Activity caller, int requestCode)
        {
            Activity a;
            // An intent with neither a component nor one of the three system actions only prints a
            // line, unlike Android, which throws ActivityNotFoundException from StartActivity.
            if (intent.Component != null) a = (Activity)Activator.CreateInstance(intent.Component, true);
            else if (SystemScreen.KindOf(intent) is string kind) a = new SystemScreen(kind);
            else { output.WriteLine("!! no activity for intent " + intent.Action); return; }
            a.Attach(intent, caller, requestCode);
            var prev = Top;
            prev?.MoveTo(Activity.Started);
            Stack.Add(a);
            a.MoveTo(Activity.Created);
            if (!a.IsFinishing && Top == a) a.MoveTo(Activity.Resumed);
            if (prev != null && !prev.IsFinishing) prev.MoveTo(Activity.Created);
        }

        internal void Finish(Activity a) => Enqueue(() => DoFinish(a));

        void DoFinish(Activity a)
        {
            int i = Stack.IndexOf(a);
            if (i < 0) return;
            bool wasTop = i == Stack.Count - 1;
            a.MoveTo(Activity.Started);
            Stack.RemoveAt(i);
            if (a.RequestCode >= 0 && a.Caller != null && Stack.Contains(a.Caller))
                Guard(() => a.Caller.DeliverResult(a.RequestCode, a.ResultCode, a.ResultData));
            if (wasTop) Top?.MoveTo(Activity.Resumed);
            a.MoveTo(Activity.Destroyed);
            lock (Receivers) Receivers.RemoveAll(x => x.c == a);
            lock (Dialogs) Dialogs.RemoveAll(x => x.Owner == a);
            if (Stack.Count == 0)
                Enqueue(() => { if (Stack.Count == 0 && Volatile.Read(ref pendingLaunches) == 0) End(0); });
        }

        internal void Recreate(Activity a) => Enqueue(() =>
        {
            int i = Stack.IndexOf(a);
            if (i < 0) return;
            a.MoveTo(Activity.Destroyed);
            lock (Receivers) Receivers.RemoveAll(x => x.c == a);
            lock (Dialogs) Dialogs.RemoveAll(x => x.Owner == a);
            var n = (Activity)Activator.CreateInstance(a.GetType(), true);
            n.Attach(a.Intent, a.Caller, a.RequestCode);
            Stack[i] = n;
            n.MoveTo(Activity.Created);
            if (Top == n && !n.IsFinishing) n.MoveTo(Activity.Resumed);
        });

        // ---- services and push ----
        internal void StartService(Context from, Intent intent)
        {
            // A new service object is made on every call and only an IntentService receives the
            // intent, unlike Android, which keeps one running instance and passes later intents to
            // it.
            var s = (Service)Activator.CreateInstance(intent.Component, true);
            Work(() => (s as IntentService)?.Handle(intent));
        }

        T AppService<T>() where T : Service
        {
            var t = App.GetTypes().FirstOrDefault(x => typeof(T).IsAssignableFrom(x) && !x.IsAbstract);
            return t == null ? null : (T)Activator.CreateInstance(t, true);
        }

        internal bool Push(string title, string message)
        {
            var s = AppService<Android.Gms.Gcm.GcmListenerService>();
            if (s == null) return false;
            var b = new Android.OS.Bundle();
            b.PutString("title", title);
            b.PutString("message", message);
            Work(() => s.OnMessageReceived("/topics/global", b));
            return true;
        }

        internal bool RefreshToken()
        {
            var s = AppService<Android.Gms.Gcm.Iid.InstanceIDListenerService>();
            if (s == null) return false;
            Token = "device-token-" + (int.Parse(Token.Substring(13)) + 1);
            Work(s.OnTokenRefresh);
            return true;
        }

        // ---- broadcasts ----
        internal void Register(BroadcastReceiver r, IntentFilter f, Context c)
        {
            lock (Receivers) Receivers.Add((r, f, c));
            // Posting the current connectivity state at once imitates Android's sticky
            // connectivity broadcast, which a newly registered receiver gets right away.
            if (f.Actions.Contains(Android.Net.ConnectivityManager.ConnectivityAction))
                Enqueue(() => Deliver(r, c, ConnectivityIntent()));
        }

        internal void Unregister(BroadcastReceiver r)
        {
            lock (Receivers)
                if (Receivers.RemoveAll(x => x.r == r) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + r);
        }

        void Deliver(BroadcastReceiver r, Context c, Intent i)
        {
            lock (Receivers) if (!Receivers.Any(x => x.r == r)) return;
            r.OnReceive(c, i);
        }

        Intent ConnectivityIntent()
        {
            var i = new Intent(Android.Net.ConnectivityManager.ConnectivityAction);
            i.PutExtra("networkInfo", new Android.Net.NetworkInfo(Online));
            i.PutExtra("noConnectivity", !Online);
            return i;
        }

        // Set before the app's first request, as a handler reads the default proxy once: while the
        // network is off every request goes to a dead loopback port and fails as it would offline.
        sealed class NetProxy : System.Net.IWebProxy
        {
            static readonly Uri dead = new Uri("http://127.0.0.1:9");
            readonly System.Net.IWebProxy prev;
            internal NetProxy(System.Net.IWebProxy prev) { this.prev = prev; }
            public System.Net.ICredentials Credentials { get => prev.Credentials; set => prev.Credentials = value; }
            public Uri GetProxy(Uri u) => Current.Online ? prev.GetProxy(u) : dead;
            public bool IsBypassed(Uri u) => Current.Online && prev.IsBypassed(u);
        }

        internal void SetOnline(bool on)
        {
            Online = on;
            List<(BroadcastReceiver r, IntentFilter f, Context c)> rs;
            lock (Receivers) rs = Receivers.Where(x => x.f.Actions.Contains(Android.Net.ConnectivityManager.ConnectivityAction)).ToList();
            foreach (var x in rs) { var i = ConnectivityIntent(); Enqueue(() => Deliver(x.r, x.c, i)); }
        }

        // ---- location ----
        internal Location Fix(string provider) => new Location(provider) { Latitude = Lat, Longitude = Lon };

        internal void MoveTo(double lat, double lon)
        {
            Lat = lat; Lon = lon;
            List<ILocationListener> ls;
            lock (LocationListeners) ls = LocationListeners.ToList();
            if (LocationOn) foreach (var l in ls) { var f = Fix(LocationManager.GpsProvider); Enqueue(() => l.OnLocationChanged(f)); }
        }

        // ---- preferences, media ----
        internal Prefs Prefs(string name)
        {
            lock (prefs) { if (!prefs.TryGetValue(name, out var p)) prefs[name] = p = new Prefs(); return p; }
        }

        internal int AddMedia(string path) { lock (Media) { Media.Add(path); return Media.Count; } }

        // ---- dialogs, toasts, notifications ----
        internal void ShowDialog(Dialog d) { lock (Dialogs) { Dialogs.Remove(d); Dialogs.Add(d); } }
        internal void DismissDialog(Dialog d) { lock (Dialogs) Dialogs.Remove(d); }
        internal List<Dialog> ShownDialogs() { lock (Dialogs) return Dialogs.Where(d => d.Owner == null || d.Owner == Top).ToList(); }

        internal void Notify(int id, Notification n)
        {
            n.Id = id;
            lock (Notifications) { Notifications.RemoveAll(x => x.Id == id); Notifications.Add(n); }
            Event("notification " + Printer.Quote(n.Title) + " " + Printer.Quote(n.Text));
        }

        // ---- resources ----
        readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
        readonly Dictionary<string, Dictionary<int, string>> names = new Dictionary<string, Dictionary<int, string>>();
        readonly Dictionary<string, Dictionary<string, string>> strings = new Dictionary<string, Dictionary<string, string>>();
        Dictionary<string, Type> viewTypes;

        void LoadResourceIds()
        {
            var r = App.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            foreach (var k in r?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                var kind = k.Name.ToLowerInvariant();
                var byName = ids[kind] = new Dictionary<string, int>();
                var byId = names[kind] = new Dictionary<int, string>();
                foreach (var f in k.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int v = (int)f.GetValue(null);
                    byName[f.Name] = v;
                    byId.TryAdd(v, f.Name);
                }
            }
            if (!ids.ContainsKey("id")) { ids["id"] = new Dictionary<string, int>(); names["id"] = new Dictionary<int, string>(); }
            names["id"].TryAdd(Android.Resource.Id.Home, "home");
        }

        internal string Name(string kind, int id) =>
            names.TryGetValue(kind, out var m) && m.TryGetValue(id, out var n) ? n : null;

        internal int Id(string kind, string name)
        {
            if (kind == "id") lock (ids)
                {
                    if (ids["id"].TryGetValue(name, out var v)) return v;
                    v = -1000 - ids["id"].Count;   // an id the app's Resource class doesn't name
                    ids["id"][name] = v; names["id"][v] = name;
                    return v;
                }
            return ids.TryGetValue(kind, out var m) && m.TryGetValue(name, out var r) ? r : 0;
        }

        string ResourceName(string kind, int id) =>
            Name(kind, id) ?? throw new Android.Content.Res.Resources.NotFoundException(kind + " resource 0x" + id.ToString("x"));

        internal string File(string kind, int id) => Path.Combine(Dir, "Resources", kind, ResourceName(kind, id) + ".xml");

        Dictionary<string, string> Strings(string folder)
        {
            lock (strings)
            {
                if (strings.TryGetValue(folder, out var s)) return s;
                s = new Dictionary<string, string>();
                var f = Path.Combine(Dir, "Resources", folder, "strings.xml");
                if (System.IO.File.Exists(f))
                    foreach (var e in XDocument.Load(f).Root.Elements("string"))
                        s[(string)e.Attribute("name")] = Unescape(e.Value);
                return strings[folder] = s;
            }
        }

        static string Unescape(string v)
        {
            v = v.Trim();
            if (v.Length > 1 && v[0] == '"' && v[v.Length - 1] == '"') v = v.Substring(1, v.Length - 2);
            return v.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
        }

        internal string StringByName(string name)
        {
            var lang = Resources.Configuration.Locale?.Language;
            // Only a language folder such as values-el is tried before the default values folder,
            // unlike Android, which also matches region-qualified folders.
            if (lang != null && lang != "en" && Strings("values-" + lang).TryGetValue(name, out var t)) return t;
            return Strings("values").TryGetValue(name, out t) ? t
                : throw new Android.Content.Res.Resources.NotFoundException("string resource " + name);
        }

        internal string String(int id) => StringByName(ResourceName("string", id));

        // A layout attribute value: "@string/x" is looked up; anything else is taken as written.
        internal string Text(string raw) =>
            raw == null ? null : raw.StartsWith("@string/") ? StringByName(raw.Substring(8)) : raw.StartsWith("@") ? raw : Unescape(raw);

        // ---- layout inflation ----
        internal View Inflate(Context ctx, int layout, ViewGroup root, bool attach, Android.Support.V4.App.Fragment owner)
        {
            var v = Build(XDocument.Load(File("layout", layout)).Root, ctx, owner);
            if (root != null && attach) { root.AddView(v); return root; }
            return v;
        }

        View Build(XElement e, Context ctx, Android.Support.V4.App.Fragment owner)
        {
            string A(string n) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == n)?.Value;
            var tag = e.Name.LocalName;
            View v;
            if (tag == "include")
            {
                v = Build(XDocument.Load(File("layout", Id("layout", Ref(A("layout"))))).Root, ctx, owner);
                v.Apply(A);
                return v;
            }
            if (tag == "fragment")
            {
                var f = (Android.Support.V4.App.Fragment)Activator.CreateInstance(ViewType(A("name") ?? A("class")), true);
                var fm = owner?.ChildFragmentManager ?? (ctx as Android.Support.V4.App.FragmentActivity)?.SupportFragmentManager;
                v = fm.AddFromLayout(f, A("id") == null ? 0 : Id("id", Ref(A("id"))), A("tag"));
                v.Apply(A);
                return v;
            }
            var t = ViewType(tag);
            if (t == null)
            {
                // An unknown element becomes a FrameLayout here, unlike Android's LayoutInflater,
                // which throws an InflateException.
                Console.Error.WriteLine("device: unknown view element " + tag + ", shown as FrameLayout");
                t = typeof(FrameLayout);
            }
            v = (View)Activator.CreateInstance(t, ctx);
            v.Apply(A);
            if (v is ViewGroup g)
                foreach (var c in e.Elements()) g.AddView(Build(c, ctx, owner));
            return v;
        }

        internal string ImageName(int id) =>
            Name("drawable", id) is string n ? "drawable/" + n : Name("mipmap", id) is string m ? "mipmap/" + m : "#" + id;

        internal static string Ref(string r) => r?.Substring(r.IndexOf('/') + 1);

        Type ViewType(string tag)
        {
            if (viewTypes == null)
            {
                viewTypes = new Dictionary<string, Type>();
                foreach (var t in typeof(Device).Assembly.GetTypes().Concat(App.GetTypes()))
                    if (t.FullName != null) viewTypes.TryAdd(t.FullName.Replace('+', '.').ToLowerInvariant(), t);
            }
            var k = tag.ToLowerInvariant();
            if (k.StartsWith("com.google.android.gms.")) k = "android.gms." + k.Substring(23);
            if (!k.Contains('.')) k = new[] { "android.widget.", "android.views.", "android.webkit." }.Select(p => p + k).FirstOrDefault(viewTypes.ContainsKey) ?? k;
            return viewTypes.TryGetValue(k, out var r) ? r : null;
        }

        internal void InflateMenu(int menuRes, IMenu menu)
        {
            var m = (Menu)menu;
            foreach (var e in XDocument.Load(File("menu", menuRes)).Descendants().Where(x => x.Name.LocalName == "item"))
            {
                string A(string n) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == n)?.Value;
                var idName = Ref(A("id"));
                var item = new MenuItem(idName == null ? 0 : Id("id", idName), idName, Text(A("title")))
                { Icon = Ref(A("icon")), Visible = A("visible") != "false", Enabled = A("enabled") != "false" };
                m.Items.Add(item);
            }
        }
    }

    // The preferences of one name; an edit is stored at once, so the editor is the store itself.
    internal sealed class Prefs : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// A value stored under another type throws InvalidCastException here, where Android throws
        /// ClassCastException.
        /// </summary>
        T Get<T>(string key, T def) { lock (values) return values.TryGetValue(key, out var v) ? (T)v : def; }
        ISharedPreferencesEditor Put(string key, object v) { lock (values) values[key] = v; return this; }
        public string GetString(string key, string defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public float GetFloat(string key, float defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        /// <summary>
        /// Edit returns the store itself, so each Put is visible at once, unlike Android, where an
        /// editor's changes stay unseen until Apply or Commit.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
        public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
        public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
        public ISharedPreferencesEditor Remove(string key) { lock (values) values.Remove(key); return this; }
        /// <summary>
        /// Nothing is written to disk, so the values last only as long as the process, and Commit
        /// always reports success; Android persists the preferences to a file.
        /// </summary>
        public void Apply() { }
        public bool Commit() => true;
    }

    // A screen of the system (location settings, image chooser, place picker) that the console answers.
    internal sealed class SystemScreen : Activity
    {
        public readonly string Kind;
        public SystemScreen(string kind) { Kind = kind; }

        internal static string KindOf(Intent i) =>
            i.Action == Android.Provider.Settings.ActionLocationSourceSettings ? "location settings"
            : i.Action == Intent.ActionChooser || i.Action == Intent.ActionGetContent ? "image chooser"
            : i.Action == Android.Gms.Location.Places.UI.PlaceAutocomplete.Action ? "place picker" : null;

        public void Answer(Intent data) { SetResult(Result.Ok, data); Finish(); }
    }
}
