// Stand-in for the user's hands and eyes on the device: reads one command a line and prints the screen.
//
// Screen print, after start and after each command, once the UI thread has been idle for 150 ms, no
// worker of the device runs and no HTTP request is under way (at most 30 s):
//   == NAME                  the top activity's class name; "== device: KIND" for a system screen (place
//                            picker, image chooser, location settings) and a line saying how to answer it;
//                            "== ended" once the device has ended
//   ID Type PARTS            one line per shown view that has an id or a text, indented 2 spaces a level
//                            ("Type PARTS" for a view without id); PARTS, each only where it applies:
//                            "text" hint="hint" on|off progress=N/MAX date=D-M-YYYY page=N drawer=open|closed
//                            refreshing home image=NAME|WxH alpha=A disabled bg=NAME|#rrggbb
//   [N] "text" "text"        item N of a list (RecyclerView, ListView) with the texts of its views; its views
//                            follow, one level deeper
//   [N] tab "text" icon=NAME selected         a tab of a TabLayout
//   drawer "Title"           an item of the drawer's navigation view, shown while the drawer is open
//   circle LAT,LON radius=R / [N] marker "title" LAT,LON icon=WxH / info window "title" "snippet"
//                            under "ID Map camera=LAT,LON zoom=Z"; the info window's views follow
//   dialog TYPE "title"      each shown dialog of the top activity, then: message "text", the views of
//                            its content, button positive|negative "text"
//   menu ID "title"          each shown options-menu item; "menu home" when the home button is shown
//   toast "text" / notification "title" "text" / gcm subscribed TOPIC token=T     since the last print
//   !! ...                   a command's error, or "!! exception: Type: message" of the app, at once
// Commands: DESIGN.md's table, plus "enter ID" (the enter key in field ID) and "print" (print again).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.Device
{
    internal sealed class Printer
    {
        internal readonly List<string> Lines = new List<string>();
        internal void Line(int depth, string s) => Lines.Add(new string(' ', 2 * depth) + s);
        internal static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

        internal static IEnumerable<string> Texts(View v) =>
            !v.Shown ? Enumerable.Empty<string>()
            : v is TextView t && t.Text.Length > 0 ? new[] { Quote(t.Text) }
            : v.ShownKids.SelectMany(Texts);

        internal void Items(List<View> items, int depth)
        {
            for (int i = 0; i < items.Count; i++)
            {
                Line(depth, "[" + i + "] " + string.Join(" ", Texts(items[i])));
                items[i].Print(this, depth + 1);
            }
        }
    }

    internal sealed class DeviceConsole
    {
        readonly Device d;
        readonly TextReader input;
        readonly TextWriter output;

        internal DeviceConsole(Device device, TextReader input, TextWriter output) { d = device; this.input = input; this.output = output; }

        internal int Run()
        {
            Show();
            string line;
            while (!d.Ended && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit") { d.End(0); break; }
                if (line.Length > 0) d.Invoke(() => Do(line));
                Show();
            }
            d.End(0);
            return d.ExitCode;
        }

        void Show()
        {
            d.WaitIdle();
            var p = new Printer();
            if (d.Ended) p.Line(0, "== ended");
            else d.Invoke(() => Screen(p));
            lock (d.Events) { p.Lines.AddRange(d.Events); d.Events.Clear(); }
            output.WriteLine(string.Join(Environment.NewLine, p.Lines));
            output.Flush();
        }

        void Screen(Printer p)
        {
            var top = d.Top;
            if (top == null) { p.Line(0, "== (no activity)"); return; }
            if (top is SystemScreen s)
            {
                p.Line(0, "== device: " + s.Kind);
                p.Line(1, s.Kind == "place picker" ? "answer: place NAME / ADDRESS / LAT / LON, or back"
                    : s.Kind == "image chooser" ? "answer: photo FILE, or back" : "location " + (d.LocationOn ? "on" : "off") + " (gps on/off, back)");
                return;
            }
            p.Line(0, "== " + top.GetType().Name);
            top.Content?.Print(p, 1);
            foreach (var dlg in d.ShownDialogs())
            {
                p.Line(1, "dialog " + dlg.GetType().Name + (dlg.Title != null ? " " + Printer.Quote(dlg.Title) : ""));
                if (dlg is Android.App.AlertDialog a && a.Message != null) p.Line(2, "message " + Printer.Quote(a.Message));
                dlg.ContentView?.Print(p, 2);
                if (dlg is Android.App.AlertDialog b)
                    foreach (var kv in b.Buttons.OrderBy(k => -k.Key))
                        p.Line(2, "button " + Which(kv.Key) + " " + Printer.Quote(kv.Value.Text));
            }
            if ((top as AppCompatActivity)?.SupportActionBar.HomeEnabled == true) p.Line(1, "menu home");
            foreach (var m in top.OptionsMenu?.Items.Where(i => i.Visible) ?? Enumerable.Empty<Android.Views.MenuItem>())
                p.Line(1, "menu " + (m.IdName ?? "?") + (m.Title != null ? " " + Printer.Quote(m.Title) : ""));
        }

        static string Which(int k) => k == -1 ? "positive" : k == -2 ? "negative" : "neutral";

        // ---- finding what the user means ----
        IEnumerable<View> Roots()
        {
            foreach (var dlg in Enumerable.Reverse(d.ShownDialogs())) if (dlg.ContentView != null) yield return dlg.ContentView;
            if (d.Top?.Content != null) yield return d.Top.Content;
            foreach (var m in All(d.Top?.Content).OfType<MapView>()) if (m.Map.InfoView != null) yield return m.Map.InfoView;
        }

        static IEnumerable<View> All(View v)
        {
            if (v == null || !v.Shown) yield break;
            yield return v;
            foreach (var k in v.ShownKids.ToList()) foreach (var x in All(k)) yield return x;
        }

        IEnumerable<View> Shown() => Roots().SelectMany(All);

        View Find(string id) => Shown().FirstOrDefault(v => v.IdName == id) ?? throw new CommandError("no view " + id);
        T Find<T>(string id) where T : View => Find(id) as T ?? throw new CommandError(id + " is not a " + typeof(T).Name);

        static List<View> ItemsOf(View list) =>
            list is RecyclerView || list is AdapterView ? ((ViewGroup)list).Children : null;

        sealed class CommandError : Exception { public CommandError(string m) : base(m) { } }

        static int N(string s) => int.TryParse(s, out var n) ? n : throw new CommandError("not a number: " + s);
        static double Num(string s) => double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : throw new CommandError("not a number: " + s);

        void Do(string line)
        {
            var parts = line.Split(' ', 2);
            var cmd = parts[0];
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (cmd)
                {
                    case "print": break;
                    case "tap": Tap(args); break;
                    case "item": Item(Find(args[0]), N(args[1])); break;
                    case "type": Type(args[0], rest.Length > args[0].Length ? rest.Substring(args[0].Length + 1) : ""); break;
                    case "enter": Find<TextView>(args[0]).RaiseEditorAction(ImeAction.ImeNull); break;
                    case "menu": Menu(rest); break;
                    case "drawer": Drawer(rest); break;
                    case "dialog": Dialog(args[0]); break;
                    case "back": Back(); break;
                    case "page": (Shown().OfType<ViewPager>().FirstOrDefault() ?? throw new CommandError("no pager")).CurrentItem = N(args[0]); break;
                    case "refresh": Refresh(Find(args[0])); break;
                    case "seek": Find<SeekBar>(args[0]).Drag(N(args[1])); break;
                    case "check": Find<CompoundButton>(args[0]).Checked = args[1] == "on"; break;
                    case "date":
                        var dp = Shown().OfType<DatePicker>().FirstOrDefault() ?? throw new CommandError("no date picker");
                        dp.UpdateDate(N(args[2]), N(args[1]) - 1, N(args[0]));
                        break;
                    case "net": d.SetOnline(args[0] == "on"); break;
                    case "gps": d.LocationOn = args[0] == "on"; break;
                    case "at": d.MoveTo(Num(args[0]), Num(args[1])); break;
                    case "push":
                        var pm = rest.Split('/', 2);
                        if (!d.Push(pm[0].Trim(), pm.Length > 1 ? pm[1].Trim() : "")) throw new CommandError("the app has no GcmListenerService");
                        break;
                    case "token": if (!d.RefreshToken()) throw new CommandError("the app has no InstanceIDListenerService"); break;
                    case "notification": Notification(); break;
                    case "place":
                        var pl = rest.Split('/').Select(x => x.Trim()).ToArray();
                        if (pl.Length != 4) throw new CommandError("place NAME / ADDRESS / LAT / LON");
                        Screen("place picker").Answer(Android.Gms.Location.Places.UI.PlaceAutocomplete.Answer(pl[0], pl[1], Num(pl[2]), Num(pl[3])));
                        break;
                    case "photo":
                        var path = Path.GetFullPath(rest);
                        if (!File.Exists(path)) throw new CommandError("no file " + rest);
                        var screen = Screen("image chooser");
                        screen.Answer(new Intent { Data = Android.Net.Uri.Parse("content://com.android.providers.media.documents/document/image:" + d.AddMedia(path)) });
                        break;
                    case "marker":
                        var map = Map();
                        int n = N(args[0]);
                        if (n < 0 || n >= map.Markers.Count) throw new CommandError("no marker " + n);
                        map.Tap(map.Markers[n]);
                        break;
                    case "infowindow":
                        var mp = Map();
                        if (mp.Info == null) throw new CommandError("no info window");
                        mp.TapInfo();
                        break;
                    default: throw new CommandError("unknown command " + cmd);
                }
            }
            catch (CommandError e) { output.WriteLine("!! " + e.Message); }
            catch (IndexOutOfRangeException) { output.WriteLine("!! missing arguments: " + line); }
        }

        void Tap(string[] args)
        {
            if (args.Length > 1)
            {
                int n = N(args[1]);
                foreach (var list in Shown().Where(v => ItemsOf(v) != null || v is TabLayout))
                {
                    if (list.IdName == args[0]) { Item(list, n); return; }
                    var items = ItemsOf(list);
                    if (items == null || n < 0 || n >= items.Count) continue;
                    var hit = All(items[n]).FirstOrDefault(v => v.IdName == args[0]);
                    if (hit != null) { Click(hit); return; }
                }
                throw new CommandError("no view " + args[0] + " in item " + n);
            }
            Click(Find(args[0]));
        }

        static void Click(View v)
        {
            if (v is EditText) v.RequestFocus();
            if (!v.PerformClick() && v is CompoundButton c) c.Checked = !c.Checked;
        }

        void Item(View list, int n)
        {
            if (list is TabLayout tabs) { tabs.GetTabAt(n)?.Select(); return; }
            var items = ItemsOf(list) ?? throw new CommandError(list.IdName + " is not a list");
            if (n < 0 || n >= items.Count) throw new CommandError("no item " + n + " in " + list.IdName);
            if (list is AdapterView a) a.ClickItem(n); else items[n].PerformClick();
        }

        /// <summary>
        /// The whole text is set in one change. Typing on a device changes the text once per key.
        /// </summary>
        void Type(string id, string text)
        {
            var t = Find<TextView>(id);
            t.RequestFocus();
            t.Text = text;
        }

        void Menu(string id)
        {
            var top = d.Top ?? throw new CommandError("no activity");
            Android.Views.MenuItem item = id == "home" && (top as AppCompatActivity)?.SupportActionBar.HomeEnabled == true
                ? new Android.Views.MenuItem(Android.Resource.Id.Home, "home", null)
                : top.OptionsMenu?.Items.FirstOrDefault(i => i.IdName == id && i.Visible);
            if (item == null) throw new CommandError("no menu item " + id);
            if (!item.Enabled) throw new CommandError("menu item " + id + " is disabled");
            top.SelectMenuItem(item);
        }

        void Drawer(string title)
        {
            var nav = Roots().SelectMany(All).OfType<DrawerLayout>().Select(x => x.Drawer).OfType<NavigationView>().FirstOrDefault()
                ?? throw new CommandError("no drawer");
            var item = nav.Items.Items.FirstOrDefault(i => i.Visible && i.Title == title)
                ?? nav.Items.Items.FirstOrDefault(i => i.Visible && string.Equals(i.Title, title, StringComparison.OrdinalIgnoreCase))
                ?? throw new CommandError("no drawer item " + title);
            (nav.ParentGroup as DrawerLayout)?.OpenDrawer(0);
            nav.Select(item);
        }

        void Dialog(string what)
        {
            var dlg = d.ShownDialogs().LastOrDefault() as Android.App.AlertDialog ?? throw new CommandError("no dialog");
            int which = what == "positive" ? -1 : what == "negative" ? -2 : what == "neutral" ? -3 : throw new CommandError("dialog positive|negative|neutral");
            if (!dlg.Buttons.TryGetValue(which, out var b)) throw new CommandError("no " + what + " button");
            b.PerformClick();
        }

        void Back()
        {
            var dlg = d.ShownDialogs().LastOrDefault();
            if (dlg != null) { if (dlg.Cancelable) dlg.Dismiss(); return; }
            var drawer = Shown().OfType<DrawerLayout>().FirstOrDefault(x => x.Open);
            if (drawer != null) { drawer.CloseDrawers(); return; }
            d.Top?.OnBackPressed();
        }

        static void Refresh(View v)
        {
            for (var x = v; x != null; x = x.ParentGroup)
                if (x is SwipeRefreshLayout s) { s.Pull(); return; }
            var inner = All(v).OfType<SwipeRefreshLayout>().FirstOrDefault() ?? throw new CommandError(v.IdName + " can't be pulled to refresh");
            inner.Pull();
        }

        void Notification()
        {
            Android.App.Notification n;
            lock (d.Notifications) n = d.Notifications.LastOrDefault();
            if (n == null) throw new CommandError("no notification");
            if (n.AutoCancel) lock (d.Notifications) d.Notifications.Remove(n);
            if (n.ContentIntent != null) d.Launch(n.ContentIntent.Intent, null, -1);
        }

        SystemScreen Screen(string kind) =>
            d.Top is SystemScreen s && s.Kind == kind ? s : throw new CommandError("the " + kind + " is not shown");

        GoogleMap Map() => Shown().OfType<MapView>().FirstOrDefault()?.Map ?? throw new CommandError("no map");
    }
}
