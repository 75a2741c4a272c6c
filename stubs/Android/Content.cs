// Stand-in for Mono.Android's Android.Content (+ .PM, .Res), Android.OS, Android.Net, Android.Provider,
// Android.Database, Android.Util and Android.Locations, backed by the device in Device.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Device;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity", LocationService = "location",
            InputMethodService = "input_method", NotificationService = "notification";
        internal static Device.Device D => Device.Device.Current;

        public virtual Android.Content.Res.Resources Resources => D.Resources;
        public ContentResolver ContentResolver => D.ContentResolver;
        public string GetString(int resId) => D.String(resId);
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => D.Prefs(name);

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            ConnectivityService => new Android.Net.ConnectivityManager(),
            LocationService => new Android.Locations.LocationManager(),
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            NotificationService => new Android.App.NotificationManager(),
            _ => null,
        };

        public virtual void StartActivity(Intent intent) => D.Launch(intent, null, -1);
        public void StartService(Intent service) => D.StartService(this, service);
        /// <summary>
        /// Always returns null, whereas Android returns the current sticky broadcast that matches
        /// the filter, such as the last connectivity change; here that intent is only posted to the
        /// receiver, by Device.Register.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { D.Register(receiver, filter, this); return null; }
        public void UnregisterReceiver(BroadcastReceiver receiver) => D.Unregister(receiver);
    }

    public class ContextWrapper : Context { }

    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { ClearTop = 67108864, NewTask = 268435456 }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT", ActionChooser = "android.intent.action.CHOOSER";
        internal readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }

        internal readonly Type Component;
        public string Action { get; set; }
        public string Type { get; set; }
        public Android.Net.Uri Data { get; set; }
        internal ActivityFlags Flags;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        /// <summary>
        /// The title is dropped in this stub, unlike Android, which stores it in the chooser intent
        /// as the EXTRA_TITLE extra.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var i = new Intent(ActionChooser);
            i.extras["android.intent.extra.INTENT"] = target;
            return i;
        }

        Intent Put(string name, object value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, Android.OS.IParcelable value) => Put(name, value);
        public Intent PutExtras(Intent src) { foreach (var kv in src.extras) extras[kv.Key] = kv.Value; return this; }

        T Get<T>(string name, T def) => extras.TryGetValue(name, out var v) && v is T t ? t : def;
        public string GetStringExtra(string name) => Get<string>(name, null);
        public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => Get(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => Get<Java.Lang.Object>(name, null);
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();
        public IntentFilter(string action) { Actions.Add(action); }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        float GetFloat(string key, float defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
        bool Commit();
    }

    // Resolves the media store's content URIs: a row holds the document id ("image:N"), the _id and the file (_data).
    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Projection, selection (other than its first argument for the images URI) and sort order
        /// are ignored, unlike Android, which honours them; a found row always has the same three
        /// columns.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var D = Device.Device.Current;
            var s = uri.ToString();
            var key = s == Android.Provider.MediaStore.Images.Media.ExternalContentUri.ToString() ? selectionArgs?.FirstOrDefault() : s.Substring(s.LastIndexOfAny(new[] { '/', ':' }) + 1);
            string path;
            lock (D.Media) path = int.TryParse(key?.Trim(), out var n) && n >= 1 && n <= D.Media.Count ? D.Media[n - 1] : null;
            return path == null ? null : new Cursor(new[] { "document_id", "_id", "_data" }, new[] { "image:" + key.Trim(), key.Trim(), path });
        }
    }

    internal sealed class Cursor : Java.Lang.Object, Android.Database.ICursor
    {
        readonly string[] columns, row;
        int pos = -1;
        public Cursor(string[] columns, string[] row) { this.columns = columns; this.row = row; }
        public bool MoveToFirst() { pos = 0; return true; }
        /// <summary>
        /// Reading before MoveToFirst throws InvalidOperationException here, where Android throws
        /// CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) => pos == 0 ? row[columnIndex] : throw new InvalidOperationException("cursor not on a row");
        public int GetColumnIndexOrThrow(string columnName) =>
            Array.IndexOf(columns, columnName) is int i && i >= 0 ? i : throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist");
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Locale = 4 }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public Configuration Configuration { get; private set; } = new Configuration();
        public string GetString(int id) => Device.Device.Current.String(id);
        public string GetText(int id) => GetString(id);
        /// <summary>
        /// Only the configuration is replaced; the metrics argument is ignored, unlike Android,
        /// which also updates the display metrics.
        /// </summary>
        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics) => Configuration = config;
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.English;
    }
}

namespace Android.OS
{
    public interface IParcelable { }
    public interface IBinder { }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public void PutString(string key, string value) => values[key] = value;
    }

    public enum BuildVersionCodes { IceCreamSandwich = 14, Lollipop = 21, M = 23 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API 23 and release 6.0 whatever the caller expects, unlike a real device,
            /// which reports its own version.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
            public static string Release => "6.0";
        }
    }

    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        protected abstract TResult RunInBackground(params TParams[] @params);
        protected virtual void OnPostExecute(TResult result) { }

        /// <summary>
        /// A second Execute on the same task just runs it again, unlike Android, which throws
        /// IllegalStateException.
        /// </summary>
        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            var D = Device.Device.Current;
            D.Work(() => { var r = RunInBackground(@params); D.Enqueue(() => OnPostExecute(r)); });
            return this;
        }
    }

}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string s;
        Uri(string s) { this.s = s; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => s;
    }

    public class NetworkInfo : Java.Lang.Object, Android.OS.IParcelable
    {
        internal NetworkInfo(bool connected) { IsConnectedOrConnecting = connected; }
        public bool IsConnectedOrConnecting { get; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
        public NetworkInfo ActiveNetworkInfo => Device.Device.Current.Online ? new NetworkInfo(true) : null;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }

    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts
                {
                    public const string Data = "_data", Id = "_id";
                }

                // Writes the bitmap to a file of the device and adds it to the media store.
                public static string InsertImage(Android.Content.ContentResolver cr, Android.Graphics.Bitmap source, string title, string description)
                {
                    var dir = Path.Combine(Path.GetTempPath(), "valralor-device-media");
                    Directory.CreateDirectory(dir);
                    var file = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".jpg");
                    using (var f = System.IO.File.Create(file)) source.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, f);
                    return ExternalContentUri + "/" + Device.Device.Current.AddMedia(file);
                }
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        string GetString(int columnIndex);
        int GetColumnIndexOrThrow(string columnName);
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
    }

    public static class Log
    {
        /// <summary>
        /// Returns 0, unlike Android, which returns the number of bytes written.
        /// </summary>
        static int W(string level, string tag, string msg) { Console.Error.WriteLine(level + "/" + tag + ": " + msg); return 0; }
        public static int Debug(string tag, string msg) => W("D", tag, msg);
        public static int Info(string tag, string msg) => W("I", tag, msg);
    }
}

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    // GPS and network are on or off together (the console's "gps on/off"); passive is always on and
    // keeps the device's last fix, also while they are off.
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps", NetworkProvider = "network", PassiveProvider = "passive";
        static Device.Device D => Device.Device.Current;

        public bool IsProviderEnabled(string provider) => provider == PassiveProvider || D.LocationOn;
        public Location GetLastKnownLocation(string provider) => D.LocationOn || provider == PassiveProvider ? D.Fix(provider) : null;

        /// <summary>
        /// minTime and minDistance are ignored, unlike Android, which uses them to throttle
        /// updates.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (D.LocationListeners) if (!D.LocationListeners.Contains(listener)) D.LocationListeners.Add(listener);
            if (D.LocationOn) { var f = D.Fix(provider); D.Enqueue(() => listener.OnLocationChanged(f)); }
        }
    }
}
