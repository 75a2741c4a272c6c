// Stand-in for Mono.Android's Android.Views (+ .Animations, .InputMethods) and Android.Text: views as
// plain objects with id, visibility, alpha, focus, events and children; menus; layout inflation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Device;
using Android.Views.Animations;

namespace Android.Views
{
    /// <summary>
    /// Views here are plain objects held in memory. Focus is tracked on the owning activity, and
    /// animations finish through the device's queue. Layout and menu inflation are handed to the
    /// device.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Left = 3, Right = 5, Top = 48, Bottom = 80, Center = 17, Start = 8388611, End = 8388613 }

    [Flags]
    public enum WindowManagerFlags { TranslucentStatus = 67108864, DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }

    public enum WindowFeatures { NoTitle = 1 }

    [Flags]
    public enum SoftInput { StateHidden = 2, AdjustResize = 16, AdjustPan = 32 }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// The flag, colour, layout, gravity and input-mode setters do nothing in this stub.
        /// RequestFeature returns true even where Android would throw because content was already
        /// set.
        /// </summary>
        public void ClearFlags(WindowManagerFlags flags) { }
        public void AddFlags(WindowManagerFlags flags) { }
        public void SetStatusBarColor(Android.Graphics.Color color) { }
        public bool RequestFeature(WindowFeatures featureId) => true;
        public void SetLayout(int width, int height) { }
        public void SetGravity(GravityFlags gravity) { }
        public void SetSoftInputMode(SoftInput mode) { }
    }

    internal sealed class Binder : Java.Lang.Object, Android.OS.IBinder { internal static readonly Binder Token = new Binder(); }

    public class View : Java.Lang.Object
    {
        int id = -1;
        internal string IdName;
        internal ViewGroup ParentGroup;
        internal float? FillAlpha;
        internal string Bg;
        internal Action DefaultClick;
        IOnClickListener clickListener;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get => id; set { id = value; IdName = Device.Device.Current.Name("id", value); } }
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1;
        internal bool Enabled = true;
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(-2, -2);
        public Android.OS.IBinder WindowToken => Binder.Token;
        internal Animation Animation;
        /// <summary>
        /// Width and height come from the layout parameters, the parent or a fixed 1080 by 1920
        /// screen rather than from a measure and layout pass. Unlike Android, they can be non-zero
        /// before the view is laid out.
        /// </summary>
        public int Width => Size(LayoutParameters.Width, p => p.Width, 1080, true);
        public int Height => Size(LayoutParameters.Height, p => p.Height, 1920, false);
        internal virtual int Natural(bool width) => 0;
        int Size(int spec, Func<View, int> parent, int screen, bool w) =>
            spec >= 0 ? spec : spec == -1 ? (ParentGroup == null ? screen : parent(ParentGroup)) : Natural(w);

        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public interface IOnClickListener { void OnClick(View v); }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public void SetOnClickListener(IOnClickListener l) => clickListener = l;

        /// <summary>
        /// A disabled view returns false without calling any handler, whereas Android's
        /// PerformClick does not check the enabled state.
        /// </summary>
        public bool PerformClick()
        {
            if (!Enabled) return false;
            if (Click != null) Click(this, EventArgs.Empty);
            else if (clickListener != null) clickListener.OnClick(this);
            else if (DefaultClick != null) DefaultClick();
            else return false;
            return true;
        }

        internal Android.App.Activity Owner => Context as Android.App.Activity;
        bool IsFocused => Owner != null && Owner.Focused == this;

        internal void RequestFocus()
        {
            var a = Owner;
            if (a == null || a.Focused == this) return;
            var old = a.Focused;
            a.Focused = this;
            old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
        }

        public void ClearFocus()
        {
            if (!IsFocused) return;
            Owner.Focused = null;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void SetBackgroundColor(Android.Graphics.Color color) => Bg = color.ToString();
        public void SetBackgroundResource(int resid) => Bg = Device.Device.Current.ImageName(resid);

        // An animation ends on the UI thread's next turn, unless the view's activity has finished.
        public void StartAnimation(Animation animation)
        {
            // Duration and Interpolator are ignored, and only an AlphaAnimation with FillAfter
            // leaves a lasting effect.
            Animation = animation;
            Device.Device.Current.Enqueue(() =>
            {
                if (Owner != null && (Owner.IsFinishing || Owner.State == Android.App.Activity.Destroyed) || Animation != animation) return;
                if (animation.FillAfter && animation is AlphaAnimation a) FillAlpha = a.To;
                Animation = null;
                animation.RaiseEnd();
            });
        }

        // Attributes of the layout element; a missing attribute leaves the default.
        internal virtual void Apply(Func<string, string> a)
        {
            var D = Device.Device.Current;
            if (a("id") is string i) { id = D.Id("id", Device.Device.Ref(i)); IdName = Device.Device.Ref(i); }
            if (a("visibility") is string v) Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (a("alpha") is string al) Alpha = float.Parse(al, CultureInfo.InvariantCulture);
            if (a("enabled") == "false") Enabled = false;
            if (a("background") is string b) Bg = b.TrimStart('@');
            if (a("layout_width") is string w) LayoutParameters.Width = Dimension(w);
            if (a("layout_height") is string h) LayoutParameters.Height = Dimension(h);
        }

        internal static int Dimension(string s)
        {
            if (s == "match_parent" || s == "fill_parent") return -1;
            var n = new string(s.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            if (n.Length == 0) return -2;
            var f = float.Parse(n, CultureInfo.InvariantCulture);
            // Units other than px are multiplied by a fixed 3 instead of by the device density.
            return (int)(s.EndsWith("px") ? f : f * 3);
        }

        // ---- for the console ----
        internal bool Shown => Visibility == ViewStates.Visible;
        internal virtual IEnumerable<View> Kids => Enumerable.Empty<View>();
        internal virtual IEnumerable<View> ShownKids => Kids;
        internal virtual string Kind => GetType().Name;
        internal virtual bool HasText => false;

        internal virtual void Describe(List<string> s)
        {
            var alpha = Alpha * (FillAlpha ?? 1);
            if (alpha < 1) s.Add("alpha=" + alpha.ToString("0.##", CultureInfo.InvariantCulture));
            if (!Enabled) s.Add("disabled");
            if (Bg != null) s.Add("bg=" + Bg);
        }

        internal virtual void Print(Printer p, int depth)
        {
            if (!Shown) return;
            bool line = IdName != null || HasText;
            if (line)
            {
                var s = new List<string>();
                Describe(s);
                p.Line(depth, string.Join(" ", new[] { IdName, Kind }.Where(x => x != null).Concat(s)));
            }
            PrintKids(p, line ? depth + 1 : depth);
        }

        internal virtual void PrintKids(Printer p, int depth)
        {
            foreach (var k in ShownKids.ToList()) k.Print(p, depth);
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;
        public void AddView(View child) => AddView(child, -1);

        internal void AddView(View child, int index)
        {
            // A child that already has a parent is silently moved here, whereas Android's AddView
            // throws IllegalStateException.
            child.ParentGroup?.RemoveView(child);
            if (index < 0 || index > Children.Count) Children.Add(child); else Children.Insert(index, child);
            child.ParentGroup = this;
        }

        internal void RemoveView(View view) { if (Children.Remove(view)) view.ParentGroup = null; }
        internal void RemoveAllViews() { foreach (var c in Children) c.ParentGroup = null; Children.Clear(); }

        public override View FindViewById(int id) =>
            base.FindViewById(id) ?? Kids.Select(k => k.FindViewById(id)).FirstOrDefault(v => v != null);

        internal override IEnumerable<View> Kids => Children;

        internal virtual void PlaceFragmentView(Android.Support.V4.App.Fragment f, View v) => AddView(v, f.Slot);
        internal virtual void RemoveFragmentView(Android.Support.V4.App.Fragment f, View v) { f.Slot = Children.IndexOf(v); RemoveView(v); }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Android.Support.V4.App.Fragment owner;
        internal LayoutInflater(Context context, Android.Support.V4.App.Fragment owner) { Context = context; this.owner = owner; }

        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context, null);
        public static LayoutInflater FromContext(Context context) => From(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) =>
            Device.Device.Current.Inflate(Context, resource, root, attachToRoot, owner);
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        View ActionView { get; }
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetActionView(View view);
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal readonly string IdName, Title;
        internal string Icon;
        internal bool Visible = true, Enabled = true;

        public MenuItem(int id, string idName, string title) { ItemId = id; IdName = idName; Title = title; }
        public int ItemId { get; }
        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title ?? "");
        public View ActionView { get; private set; }
        public IMenuItem SetIcon(int iconRes) { Icon = Device.Device.Current.ImageName(iconRes); return this; }
        public IMenuItem SetVisible(bool visible) { Visible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { Enabled = enabled; return this; }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public void Inflate(int menuRes, IMenu menu) => Device.Device.Current.InflateMenu(menuRes, menu);
    }
}

namespace Android.Views.Animations
{
    public interface IInterpolator { }

    public class AccelerateDecelerateInterpolator : Java.Lang.Object, IInterpolator { }

    public class Animation : Java.Lang.Object
    {
        internal Animation() { }
        public long Duration { get; set; }
        public bool FillAfter { get; set; }
        public IInterpolator Interpolator { get; set; }
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;
        internal void RaiseEnd() => AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }
    }

    public class AlphaAnimation : Animation
    {
        internal readonly float To;
        public AlphaAnimation(float fromAlpha, float toAlpha) { To = toAlpha; }
    }

    public static class AnimationUtils
    {
        /// <summary>
        /// The resource id is ignored and a blank animation is returned, whereas Android loads the
        /// resource and throws if it is missing.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) => new Animation();
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { ImeNull = 0, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Both calls return true without showing or hiding any keyboard.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags) => true;
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs { }

    public class AfterTextChangedEventArgs : EventArgs { }
}

namespace Android.Text.Method
{
    public class ScrollingMovementMethod : Java.Lang.Object { }
}
