// Stand-in for Mono.Android's Android.App: activities with their lifecycle on the device's UI thread,
// the application, services, dialogs, notifications and the attributes the app's classes carry.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Device;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public class Application : ContextWrapper
    {
        public static Context Context => Device.Device.Current.Application;
    }

    public class Activity : ContextWrapper
    {
        internal const int Destroyed = -1, Initial = 0, Created = 1, Started = 2, Resumed = 3;
        internal int State;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal View Content;
        internal Menu OptionsMenu;
        internal View Focused;
        bool menuPending, everResumed;

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        internal bool IsFinishing;
        public MenuInflater MenuInflater => new MenuInflater();
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        internal string Label => GetType().GetCustomAttributes(typeof(ActivityAttribute), false).OfType<ActivityAttribute>().FirstOrDefault()?.Label ?? GetType().Name;

        internal void Attach(Intent intent, Activity caller, int requestCode) { Intent = intent; Caller = caller; RequestCode = requestCode; }

        // Moves the activity through its lifecycle to the given state, calling each callback on the way.
        internal void MoveTo(int target)
        {
            var D = Device.Device.Current;
            // OnCreate is always called with a null bundle here, whereas Android passes the saved
            // instance state when it recreates an activity.
            if (State == Initial && target >= Created) { State = Created; D.Guard(() => OnCreate(null)); Dispatch(); }
            if (State == Destroyed) return;
            // Reaching Started calls no callback, because this stub has no OnStart, unlike
            // Android's Activity, which calls OnStart between OnCreate and OnResume.
            if (State < Started && target >= Started) { State = Started; Dispatch(); }
            if (State < Resumed && target >= Resumed)
            {
                State = Resumed; D.Guard(OnResume); Dispatch();
                if (!everResumed) { everResumed = true; InvalidateOptionsMenu(); }
            }
            if (State > Started && target <= Started) { State = Started; D.Guard(OnPause); Dispatch(); }
            if (State > Created && target <= Created) { State = Created; D.Guard(OnStop); Dispatch(); }
            if (target == Destroyed && State != Destroyed) { State = Destroyed; Dispatch(); D.Guard(OnDestroy); }
        }

        internal virtual void Dispatch() { }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void InvalidateOptionsMenu()
        {
            if (menuPending) return;
            menuPending = true;
            Device.Device.Current.Enqueue(() => { menuPending = false; if (State >= Created) BuildMenu(); });
        }

        internal virtual void BuildMenu()
        {
            var m = new Menu();
            OptionsMenu = OnCreateOptionsMenu(m) ? m : null;
        }

        internal virtual bool SelectMenuItem(IMenuItem item) => OnOptionsItemSelected(item);

        public void SetContentView(int layoutResID) => Content = LayoutInflater.Inflate(layoutResID, null);
        public void SetContentView(View view) => Content = view;
        public View FindViewById(int id) => Content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action) => Device.Device.Current.RunOnUi(action);

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Device.Device.Current.Finish(this);
        }

        public void Recreate() => Device.Device.Current.Recreate(this);

        public override void StartActivity(Intent intent) => Device.Device.Current.Launch(intent, this, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Device.Device.Current.Launch(intent, this, requestCode);
        public void SetResult(Result resultCode) => SetResult(resultCode, null);
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
    }

    public class Service : ContextWrapper { }

    public abstract class IntentService : Service
    {
        protected IntentService(string name) { }
        protected IntentService() { }
        protected abstract void OnHandleIntent(Intent intent);
        internal void Handle(Intent intent) => OnHandleIntent(intent);
    }

    public class Dialog : Java.Lang.Object
    {
        internal View ContentView;
        internal string Title;
        internal bool Cancelable = true;

        public Dialog(Context context) { Context = context; }
        /// <summary>
        /// The theme id is dropped in this stub, while Android's Dialog applies the given theme.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context) { }

        public Context Context { get; }
        public Window Window { get; } = new Window();
        internal Activity Owner => Context as Activity;
        internal bool IsShowing => Device.Device.Current.ShownDialogs().Contains(this);

        public void SetContentView(int layoutResID) => ContentView = LayoutInflater.From(Context).Inflate(layoutResID, null);
        public View FindViewById(int id) => ContentView?.FindViewById(id);
        public void SetCancelable(bool flag) => Cancelable = flag;
        public void Show() => Device.Device.Current.ShowDialog(this);
        public void Dismiss() => Device.Device.Current.DismissDialog(this);
        /// <summary>
        /// Hide dismisses the dialog here, unlike Android, where Hide only makes the dialog
        /// invisible and a later Show brings the same dialog back.
        /// </summary>
        public void Hide() => Dismiss();
    }

    public class AlertDialog : Dialog
    {
        internal string Message;
        internal readonly Dictionary<int, Button> Buttons = new Dictionary<int, Button>();

        public AlertDialog(Context context) : base(context) { }

        public void SetMessage(string message) => Message = message;
        public Button GetButton(int whichButton) => IsShowing && Buttons.TryGetValue(whichButton, out var b) ? b : null;

        internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var b = new Button(Context) { Text = text };
            b.DefaultClick = () => { handler?.Invoke(this, new DialogClickEventArgs(which)); Dismiss(); };
            Buttons[which] = b;
        }

        public class Builder : DialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context, c => new AlertDialog(c)) { }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
    }

    [Flags]
    public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2, Lights = 4 }

    [Flags]
    public enum PendingIntentFlags { OneShot = 1073741824, UpdateCurrent = 134217728 }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;
        /// <summary>
        /// The context, request code and flags are ignored, and each call returns a new object.
        /// Android instead reuses a matching pending intent by its request code and applies flags
        /// such as UpdateCurrent to its extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public class Notification : Java.Lang.Object
    {
        internal int Id;
        internal string Title, Text;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            /// <summary>
            /// The icon is dropped here, while Android refuses to post a notification that has no
            /// small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            /// <summary>
            /// Defaults are ignored, so no sound, vibration or lights are recorded, unlike Android,
            /// which applies them when the notification is posted.
            /// </summary>
            public Builder SetDefaults(NotificationDefaults defaults) => this;
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Notification Build() => n;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification) => Device.Device.Current.Notify(id, notification);
    }
}

namespace Android.Device
{
    // The AlertDialog.Builder of both Android.App and Android.Support.V7.App.
    public abstract class DialogBuilder<TB, TD> : Java.Lang.Object where TB : DialogBuilder<TB, TD> where TD : Android.App.AlertDialog
    {
        readonly Context context;
        readonly Func<Context, TD> make;
        readonly List<Action<TD>> steps = new List<Action<TD>>();

        protected DialogBuilder(Context context, Func<Context, TD> make) { this.context = context; this.make = make; }

        TB Step(Action<TD> s) { steps.Add(s); return (TB)this; }
        string S(int id) => context.GetString(id);

        public TB SetTitle(int titleId) => SetTitle(S(titleId));
        public TB SetTitle(string title) => Step(d => d.Title = title);
        public TB SetMessage(int messageId) => SetMessage(S(messageId));
        public TB SetMessage(string message) => Step(d => d.Message = message);
        public TB SetView(View view) => Step(d => d.ContentView = view);
        public TB SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(-1, text, handler));
        public TB SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(S(textId), handler);
        public TB SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(-2, text, handler));
        public TB SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(S(textId), handler);

        public TD Create()
        {
            var d = make(context);
            foreach (var s in steps) s(d);
            return d;
        }

        public TD Show() { var d = Create(); d.Show(); return d; }
    }
}
