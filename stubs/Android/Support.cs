// Stand-in for the Android support libraries (Xamarin.Android.Support.v4, v7 AppCompat/RecyclerView/CardView,
// Design): fragments and their manager, pager, drawer, refresher, toolbar, recycler view, tabs, navigation view.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Device;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        internal const int None = 0, Created = 1, ViewCreated = 2;
        internal int State;
        internal FragmentManager Manager;
        internal FragmentManager Child;
        internal ViewGroup Container;
        internal int ContainerId;
        internal string Tag;
        internal View View;
        internal bool Detached, MenuVisible = true, Removed;
        internal int Slot = -1;
        bool hasOptionsMenu;

        public FragmentActivity Activity => Manager?.Host;
        internal bool IsAdded => Manager != null && !Removed;
        public Context Context => Activity;
        public Android.Content.Res.Resources Resources => Activity.Resources;
        public FragmentManager FragmentManager => Manager;
        public FragmentManager ChildFragmentManager => Child ??= new FragmentManager(Manager.Host, this);

        public bool HasOptionsMenu
        {
            get => hasOptionsMenu;
            set { hasOptionsMenu = value; if (IsAdded && !Detached) Activity?.InvalidateOptionsMenu(); }
        }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        // Moves the fragment towards target: its view is made on the way up and dropped on the way down.
        internal void MoveTo(int target)
        {
            if (Detached && target > Created) target = Created;
            if (State < ViewCreated && target >= ViewCreated)
                Device.Device.Current.Guard(() =>
                {
                    View = OnCreateView(new LayoutInflater(Activity, this), Container, null);
                    if (View != null) Container?.PlaceFragmentView(this, View);
                });
            if (target < ViewCreated && View != null)
            {
                Container?.RemoveFragmentView(this, View);
                View.ParentGroup?.RemoveView(View);
                View = null;
            }
            State = target;
            Child?.Dispatch();
        }

        internal bool ShowsMenu => IsAdded && !Detached && MenuVisible && HasOptionsMenu && State >= ViewCreated;
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager fm;
        public FragmentManager SupportFragmentManager => fm ??= new FragmentManager(this, null);

        internal override void Dispatch() => fm?.Dispatch();

        internal override void BuildMenu()
        {
            var m = new Menu();
            bool show = OnCreateOptionsMenu(m);
            var fs = fm?.MenuFragments() ?? new List<Fragment>();
            foreach (var f in fs) Device.Device.Current.Guard(() => f.OnCreateOptionsMenu(m, MenuInflater));
            OptionsMenu = show || fs.Count > 0 ? m : null;
        }

        internal override bool SelectMenuItem(IMenuItem item) =>
            OnOptionsItemSelected(item) || (fm?.MenuFragments() ?? new List<Fragment>()).Any(f => f.OnOptionsItemSelected(item));
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity Host;
        readonly Fragment parent;
        internal readonly List<Fragment> Fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity host, Fragment parent) { Host = host; this.parent = parent; }

        // An activity created, started or resumed lets its fragments have views (ViewCreated and up).
        int HostState => parent != null ? parent.State : Host.State >= Android.App.Activity.Created ? Host.State + 1 : Fragment.None;

        internal void Dispatch()
        {
            int s = HostState;
            foreach (var f in Fragments.ToList()) f.MoveTo(s);
        }

        internal List<Fragment> MenuFragments() =>
            Fragments.Where(f => f.ShowsMenu).Concat(Fragments.Where(f => f.Child != null).SelectMany(f => f.Child.MenuFragments())).ToList();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentById(int id) => Fragments.LastOrDefault(f => f.ContainerId == id);
        internal Fragment FindFragmentByTag(string tag) => Fragments.LastOrDefault(f => f.Tag == tag);

        internal void Add(Fragment f, ViewGroup container, int containerId, string tag)
        {
            f.Manager = this; f.Container = container; f.ContainerId = containerId; f.Tag = tag ?? f.Tag; f.Removed = false;
            if (!Fragments.Contains(f)) Fragments.Add(f);
            f.MoveTo(HostState);
        }

        internal View AddFromLayout(Fragment f, int id, string tag)
        {
            Add(f, null, id, tag);
            f.MoveTo(Math.Max(HostState, Fragment.ViewCreated));
            return f.View ?? new FrameLayout(Host);
        }

        internal void Remove(Fragment f) { f.MoveTo(Fragment.None); f.Removed = true; Fragments.Remove(f); }
        internal void SetDetached(Fragment f, bool detached) { f.Detached = detached; f.MoveTo(detached ? Fragment.Created : HostState); }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager fm;
        readonly List<Action> ops = new List<Action>();
        internal FragmentTransaction(FragmentManager fm) { this.fm = fm; }

        FragmentTransaction Op(Action a) { ops.Add(a); return this; }
        public FragmentTransaction Remove(Fragment fragment) => Op(() => fm.Remove(fragment));
        public FragmentTransaction Detach(Fragment fragment) => Op(() => fm.SetDetached(fragment, true));
        public FragmentTransaction Attach(Fragment fragment) => Op(() => fm.SetDetached(fragment, false));

        public int Commit()
        {
            Device.Device.Current.Enqueue(() => { foreach (var op in ops) op(); fm.Host.InvalidateOptionsMenu(); });
            return 0;
        }
    }

    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        protected FragmentPagerAdapter(FragmentManager fm) { Fm = fm; }
        public abstract Fragment GetItem(int position);
        internal override Fragment MakePage(int position) => GetItem(position);
    }
}

namespace Android.Support.V4.View
{
    using Fragment = Android.Support.V4.App.Fragment;

    public static class GravityCompat
    {
        public const int Start = 8388611;
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        internal App.FragmentManager Fm;
        public abstract int Count { get; }
        internal virtual Fragment MakePage(int position) => null;
    }

    // Makes the fragment and view of every page; only the current page is shown.
    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        int current;
        internal readonly List<Fragment> Pages = new List<Fragment>();

        public ViewPager(Context context) : base(context) { }

        public PagerAdapter Adapter
        {
            get => adapter;
            set { adapter = value; Populate(); }
        }

        public int CurrentItem
        {
            get => current;
            set
            {
                int n = adapter?.Count ?? 0;
                int v = n == 0 ? value : Math.Max(0, Math.Min(n - 1, value));
                if (v == current && adapter != null) return;
                current = v;
                if (adapter == null) return;
                ShowMenus();
                PageChanged?.Invoke();
            }
        }

        internal event Action PageChanged;

        internal void Populate()
        {
            var fm = adapter?.Fm;
            for (int i = 0; i < (adapter?.Count ?? 0); i++)
            {
                if (i < Pages.Count && Pages[i] != null && Pages[i].IsAdded) continue;
                var tag = "android:switcher:" + Id + ":" + i;
                var f = fm?.FindFragmentByTag(tag) ?? adapter.MakePage(i);
                if (f == null) continue;
                while (Pages.Count <= i) Pages.Add(null);
                Pages[i] = f;
                f.MenuVisible = i == current;
                fm?.Add(f, this, Id, tag);
            }
            if (adapter != null && current >= adapter.Count) current = Math.Max(0, adapter.Count - 1);
            PageChanged?.Invoke();
        }

        void ShowMenus()
        {
            for (int i = 0; i < Pages.Count; i++) if (Pages[i] != null) Pages[i].MenuVisible = i == current;
            (Context as Android.App.Activity)?.InvalidateOptionsMenu();
        }

        internal override void PlaceFragmentView(Fragment f, Android.Views.View v) { }
        internal override void RemoveFragmentView(Fragment f, Android.Views.View v) { }
        internal override IEnumerable<Android.Views.View> Kids => Pages.Where(p => p?.View != null).Select(p => p.View);
        internal override IEnumerable<Android.Views.View> ShownKids =>
            current < Pages.Count && Pages[current]?.View != null ? new[] { Pages[current].View } : Enumerable.Empty<Android.Views.View>();
        internal override bool HasText => true;
        internal override void Describe(List<string> s) { s.Add("page=" + current); base.Describe(s); }
    }
}

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }
        internal bool Open;

        public void OpenDrawer(int gravity) => Open = true;

        public void CloseDrawer(int gravity) => CloseDrawers();

        public void CloseDrawers()
        {
            if (!Open) return;
            Open = false;
            DrawerClosed?.Invoke(this, new DrawerClosedEventArgs());
        }

        public bool IsDrawerOpen(int drawerGravity) => Open;
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public class DrawerClosedEventArgs : EventArgs { }

        // The drawer is the navigation view among the children; it is shown while open.
        internal View Drawer => Children.OfType<Android.Support.Design.Widget.NavigationView>().FirstOrDefault() ?? Children.Skip(1).FirstOrDefault();
        internal override IEnumerable<View> ShownKids => Children.Where(c => Open || c != Drawer);
        internal override bool HasText => true;
        internal override void Describe(List<string> s) { s.Add(Open ? "drawer=open" : "drawer=closed"); base.Describe(s); }
    }

    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;
        public void SetColorSchemeResources(params int[] colorResIds) { }
        public void SetColorScheme(params int[] colorResIds) { }
        internal void Pull() { Refreshing = true; Refresh?.Invoke(this, EventArgs.Empty); }
        internal override void Describe(List<string> s) { if (Refreshing) s.Add("refreshing"); base.Describe(s); }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        ActionBar bar;
        public ActionBar SupportActionBar => bar ??= new ActionBar(null, this);
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => bar = new ActionBar(toolbar, this);
    }

    public class ActionBar : Java.Lang.Object
    {
        readonly Android.Support.V7.Widget.Toolbar toolbar;
        readonly Android.App.Activity activity;
        string title;
        internal bool HomeEnabled;

        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar, Android.App.Activity activity)
        {
            this.toolbar = toolbar; this.activity = activity;
            if (toolbar != null) { toolbar.Title ??= activity.Label; toolbar.Bar = this; }
        }

        public string Title
        {
            get => toolbar?.Title ?? title;
            set { title = value; if (toolbar != null) toolbar.Title = value; }
        }

        public void SetTitle(int resId) => Title = activity.GetString(resId);
        public void SetHomeAsUpIndicator(int resId) { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeEnabled = showHomeAsUp;
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        public AlertDialog(Context context) : base(context) { }

        public new class Builder : DialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context, c => new AlertDialog(c)) { }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public string Title { get; set; }
        internal Android.Support.V7.App.ActionBar Bar;
        internal override bool HasText => !string.IsNullOrEmpty(Title);
        internal override void Describe(List<string> s)
        {
            if (!string.IsNullOrEmpty(Title)) s.Add(Printer.Quote(Title));
            if (Bar?.HomeEnabled == true) s.Add("home");
            base.Describe(s);
        }
    }

    public class CardView : FrameLayout { public CardView(Context context) : base(context) { } }
    public class SwitchCompat : CompoundButton { public SwitchCompat(Context context) : base(context) { } }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;
        public LinearLayoutManager(Context context) { }
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { }
    }

    public class DefaultItemAnimator : RecyclerView.ItemAnimator { }

    // Makes and binds a holder for every item of the adapter, again after each change of its data.
    public class RecyclerView : ViewGroup
    {
        Adapter adapter;
        bool pending;
        readonly List<ViewHolder> holders = new List<ViewHolder>();

        public RecyclerView(Context context) : base(context) { }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual long GetItemId(int position) => -1;
            public void NotifyDataSetChanged() { foreach (var v in Views.ToList()) v.Rebind(); }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal int Position = -1;
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int AdapterPosition => Position;
        }

        public abstract class LayoutManager : Java.Lang.Object { }
        public abstract class ItemAnimator : Java.Lang.Object { }
        public class State : Java.Lang.Object { }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Android.Graphics.Rect outRect, View view, RecyclerView parent, State state) { }
        }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.Views.Remove(this);
            this.adapter = adapter;
            adapter?.Views.Add(this);
            holders.Clear();
            RemoveAllViews();
            Rebind();
        }

        public Adapter GetAdapter() => adapter;
        public void SetLayoutManager(LayoutManager layout) { }
        public void SetItemAnimator(ItemAnimator animator) { }
        public void AddItemDecoration(ItemDecoration decor) { }
        public int GetChildLayoutPosition(View child) => holders.FindIndex(h => h.ItemView == child);

        internal void Rebind()
        {
            if (pending) return;
            pending = true;
            Device.Device.Current.Enqueue(() =>
            {
                pending = false;
                var a = adapter;
                int n = a?.ItemCount ?? 0;
                while (holders.Count > n) { RemoveView(holders[^1].ItemView); holders.RemoveAt(holders.Count - 1); }
                for (int i = 0; i < n; i++)
                {
                    if (i == holders.Count) { var h = a.OnCreateViewHolder(this, 0); holders.Add(h); AddView(h.ItemView); }
                    holders[i].Position = i;
                    a.OnBindViewHolder(holders[i], i);
                }
            });
        }

        internal override void PrintKids(Printer p, int depth) => p.Items(Children, depth);
    }
}

namespace Android.Support.Design.Widget
{
    public class CoordinatorLayout : ViewGroup { public CoordinatorLayout(Context context) : base(context) { } }
    public class FloatingActionButton : ImageView { public FloatingActionButton(Context context) : base(context) { } }

    public class NavigationView : FrameLayout
    {
        internal readonly Android.Views.Menu Items = new Android.Views.Menu();
        readonly List<View> headers = new List<View>();

        public NavigationView(Context context) : base(context) { }

        public IMenu Menu => Items;

        public View InflateHeaderView(int res)
        {
            var v = LayoutInflater.From(Context).Inflate(res, null);
            headers.Add(v);
            AddView(v, headers.Count - 1);
            return v;
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; }
            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }

        internal void Select(IMenuItem item) => NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, item));

        internal override void Apply(Func<string, string> a)
        {
            base.Apply(a);
            var D = Device.Device.Current;
            if (a("menu") is string m) D.InflateMenu(D.Id("menu", Device.Device.Ref(m)), Items);
            if (a("headerLayout") is string h) InflateHeaderView(D.Id("layout", Device.Device.Ref(h)));
        }

        internal override void PrintKids(Printer p, int depth)
        {
            base.PrintKids(p, depth);
            foreach (var i in Items.Items.Where(i => i.Visible)) p.Line(depth, "drawer " + Printer.Quote(i.Title));
        }
    }

    public class TabLayout : FrameLayout
    {
        readonly List<Tab> tabs = new List<Tab>();
        Android.Support.V4.View.ViewPager pager;

        public TabLayout(Context context) : base(context) { }

        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;

        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            pager = viewPager;
            viewPager.PageChanged += Sync;
            Sync();
        }

        void Sync()
        {
            int n = pager.Adapter?.Count ?? 0;
            while (tabs.Count > n) tabs.RemoveAt(tabs.Count - 1);
            for (int i = tabs.Count; i < n; i++) tabs.Add(new Tab(this, i));
        }

        internal void SelectTab(int i) { if (pager != null) pager.CurrentItem = i; }

        public sealed class Tab : Java.Lang.Object
        {
            readonly TabLayout layout;
            internal string Icon;
            internal Tab(TabLayout layout, int position) { this.layout = layout; Position = position; }
            internal readonly int Position;
            internal bool IsSelected => layout.pager?.CurrentItem == Position;
            public Tab SetIcon(int resId) { Icon = Device.Device.Current.ImageName(resId); return this; }
            internal void Select() => layout.SelectTab(Position);
        }

        internal override void PrintKids(Printer p, int depth)
        {
            foreach (var t in tabs)
                p.Line(depth, "[" + t.Position + "] tab"
                    + (t.Icon != null ? " icon=" + t.Icon : "") + (t.IsSelected ? " selected" : ""));
        }
    }
}
