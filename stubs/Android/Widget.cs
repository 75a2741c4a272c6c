// Stand-in for Mono.Android's Android.Widget: text, buttons, images, switches, seek bars, layouts,
// adapter views that make a view for every item of their adapter, the date picker and toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Device;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context) { }

        public string Text
        {
            get => text;
            set
            {
                BeforeTextChanged?.Invoke(this, new TextChangedEventArgs());
                text = value ?? "";
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }

        public string Hint { get; set; }
        public ImeAction ImeOptions { get; set; }
        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetHint(int resid) => Hint = Context.GetString(resid);
        public void SetTextColor(Android.Graphics.Color color) { }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId) { Handled = handled; ActionId = actionId; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
        }

        internal bool RaiseEditorAction(ImeAction action)
        {
            var e = new EditorActionEventArgs(false, action);
            EditorAction?.Invoke(this, e);
            return e.Handled;
        }

        internal override void Apply(Func<string, string> a)
        {
            base.Apply(a);
            var D = Device.Device.Current;
            if (a("text") is string t) text = D.Text(t);
            if (a("hint") is string h) Hint = D.Text(h);
        }

        internal override bool HasText => Text.Length > 0 || !string.IsNullOrEmpty(Hint);

        internal override void Describe(List<string> s)
        {
            if (Text.Length > 0 || this is EditText) s.Add(Printer.Quote(Text));
            if (!string.IsNullOrEmpty(Hint)) s.Add("hint=" + Printer.Quote(Hint));
            base.Describe(s);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public void SetSelection(int index) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;
        public CompoundButton(Context context) : base(context) { }

        public bool Checked
        {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        internal override void Apply(Func<string, string> a) { base.Apply(a); if (a("checked") == "true") isChecked = true; }
        internal override bool HasText => true;
        internal override void Describe(List<string> s) { base.Describe(s); s.Insert(s.Count(x => x.StartsWith("\"")), Checked ? "on" : "off"); }
    }


    public class ImageView : View
    {
        internal string Image;
        internal Android.Graphics.Bitmap Bitmap;

        public ImageView(Context context) : base(context) { }

        public Android.Graphics.Drawables.Drawable Drawable =>
            Image == null ? null : new Android.Graphics.Drawables.BitmapDrawable(Bitmap) { Name = Image };

        public void SetImageBitmap(Android.Graphics.Bitmap bm) { Bitmap = bm; Image = bm == null ? null : bm.Width + "x" + bm.Height; }
        public void SetImageResource(int resId) { Bitmap = null; Image = Device.Device.Current.ImageName(resId); }
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
            Bitmap = (drawable as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap;
            Image = drawable?.Name;
        }

        internal override int Natural(bool width) => Bitmap == null ? 0 : width ? Bitmap.Width : Bitmap.Height;
        internal override void Apply(Func<string, string> a) { base.Apply(a); if (a("src") is string s) Image = s.TrimStart('@'); }
        internal override void Describe(List<string> s) { if (Image != null) s.Add("image=" + Image); base.Describe(s); }
        internal override bool HasText => Image != null;
    }

    public class ProgressBar : View
    {
        int progress;
        public ProgressBar(Context context) : base(context) { }
        internal int Max = 100;

        public int Progress
        {
            get => progress;
            set => SetProgress(value, false);
        }

        internal virtual void SetProgress(int value, bool fromUser) => progress = Math.Max(0, Math.Min(Max, value));

        internal override void Apply(Func<string, string> a)
        {
            base.Apply(a);
            if (a("max") is string m) Max = int.Parse(m);
            if (a("progress") is string p) progress = int.Parse(p);
        }

        internal override bool HasText => true;
        internal override void Describe(List<string> s) { s.Add("progress=" + Progress + "/" + Max); base.Describe(s); }
    }

    public class SeekBar : ProgressBar
    {
        IOnSeekBarChangeListener listener;
        public SeekBar(Context context) : base(context) { }

        public interface IOnSeekBarChangeListener
        {
            void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);
            void OnStartTrackingTouch(SeekBar seekBar);
            void OnStopTrackingTouch(SeekBar seekBar);
        }

        public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l) => listener = l;

        internal override void SetProgress(int value, bool fromUser)
        {
            int old = Progress;
            base.SetProgress(value, fromUser);
            if (Progress == old) return;
            listener?.OnProgressChanged(this, Progress, fromUser);
        }

        // The user drags the bar to value and lets go.
        internal void Drag(int value)
        {
            listener?.OnStartTrackingTouch(this);
            SetProgress(value, true);
            listener?.OnStopTrackingTouch(this);
        }
    }

    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }
    public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
    public class RelativeLayout : ViewGroup { public RelativeLayout(Context context) : base(context) { } }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { UpdateDate(DateTime.Today.Year, DateTime.Today.Month - 1, DateTime.Today.Day); }
        public int Year { get; private set; }
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }
        public bool CalendarViewShown { get; set; }
        internal void UpdateDate(int year, int month, int dayOfMonth) { Year = year; Month = month; DayOfMonth = dayOfMonth; }
        internal override bool HasText => true;
        internal override void Describe(List<string> s) { s.Add("date=" + DayOfMonth + "-" + (Month + 1) + "-" + Year); base.Describe(s); }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Device.Device.Current.Event("toast " + Printer.Quote(text));
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal readonly List<AdapterView> Views = new List<AdapterView>();
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() { foreach (var v in Views.ToList()) v.Rebind(); }
    }

    // Makes a view for every item of the adapter, again after each change of its data.
    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter adapter;
        bool pending;

        protected AdapterView(Context context) : base(context) { }

        public BaseAdapter Adapter
        {
            get => adapter;
            set { adapter?.Views.Remove(this); adapter = value; adapter?.Views.Add(this); Rebind(); }
        }

        public Java.Lang.Object GetItemAtPosition(int position) => adapter?.GetItem(position);
        public event EventHandler<ItemClickEventArgs> ItemClick;

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        internal void Rebind()
        {
            if (pending) return;
            pending = true;
            Device.Device.Current.Enqueue(() =>
            {
                pending = false;
                var old = Children.ToList();
                RemoveAllViews();
                for (int i = 0; i < (adapter?.Count ?? 0); i++)
                    AddView(adapter.GetView(i, i < old.Count ? old[i] : null, this));
            });
        }

        internal void ClickItem(int i) => ItemClick?.Invoke(this, new ItemClickEventArgs(this, Children[i], i, adapter.GetItemId(i)));

        internal override void PrintKids(Printer p, int depth) => p.Items(Children, depth);
    }

    public abstract class AbsListView : AdapterView
    {
        protected AbsListView(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ListView : AbsListView { public ListView(Context context) : base(context) { } }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.View { public WebView(Android.Content.Context context) : base(context) { } }
}
