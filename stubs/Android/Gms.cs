// Stand-in for Google Play services (Xamarin.GooglePlayServices.*): availability, the map with its
// markers, circle, camera and info window, the place picker, GCM push, instance ids and topics.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Device;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// This stub always reports success, unlike Play services, which checks whether the
        /// services are installed and current.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        /// <summary>
        /// This stub never reports an error as resolvable; the real call is true for errors such as
        /// a missing or outdated install.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) => false;
        public string GetErrorString(int errorCode) => "SUCCESS";
    }

    public class GooglePlayServicesRepairableException : Java.Lang.Exception { }
    public class GooglePlayServicesNotAvailableException : Java.Lang.Exception { }
}

namespace Android.Gms.Common.Apis
{
    public abstract class GoogleApiClient : Java.Lang.Object { }

    public sealed class Statuses : Java.Lang.Object, IParcelable
    {
        internal Statuses(string message) { StatusMessage = message; }
        public string StatusMessage { get; }
    }
}

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal LatLng Target;
        internal float? Zoom;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate { Target = latLng, Zoom = zoom };
        public static CameraUpdate NewLatLng(LatLng latLng) => new CameraUpdate { Target = latLng };
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        internal readonly List<Marker> Markers = new List<Marker>();
        internal readonly List<CircleOptions> Circles = new List<CircleOptions>();
        internal LatLng Camera;
        internal float Zoom = 2;
        internal Marker Info;
        internal View InfoView;
        IInfoWindowAdapter adapter;

        public bool MyLocationEnabled { get; set; }

        public interface IInfoWindowAdapter
        {
            View GetInfoContents(Marker marker);
            View GetInfoWindow(Marker marker);
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(bool handled, Marker marker) { Handled = handled; Marker = marker; }
            public bool Handled { get; set; }
            public Marker Marker { get; }
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }

        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public Circle AddCircle(CircleOptions options) { Circles.Add(options); return new Circle(); }
        public Marker AddMarker(MarkerOptions options) { var m = new Marker(this, options); Markers.Add(m); return m; }
        /// <summary>
        /// This stub jumps the camera at once, while the real map animates the move.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) => MoveCamera(update);
        public void MoveCamera(CameraUpdate update) { Camera = update.Target; Zoom = update.Zoom ?? Zoom; }
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => this.adapter = adapter;

        internal void ShowInfo(Marker m)
        {
            Info = m;
            InfoView = adapter?.GetInfoWindow(m) ?? adapter?.GetInfoContents(m);
        }

        internal void Tap(Marker m)
        {
            var e = new MarkerClickEventArgs(true, m);
            if (MarkerClick != null) MarkerClick(this, e);
            if (MarkerClick == null || !e.Handled) { MoveCamera(CameraUpdateFactory.NewLatLng(m.Position)); ShowInfo(m); }
        }

        internal void TapInfo() => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(Info));
    }

    public class SupportMapFragment : Android.Support.V4.App.Fragment
    {
        readonly GoogleMap map = new GoogleMap();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new MapView(inflater.Context, map);

        public void GetMapAsync(IOnMapReadyCallback callback) => Android.Device.Device.Current.Enqueue(() => callback.OnMapReady(map));
    }

    // The map's view: it shows the camera, circles, markers (numbered from 0) and the open info window.
    internal sealed class MapView : FrameLayout
    {
        internal readonly GoogleMap Map;
        public MapView(Context context, GoogleMap map) : base(context) { Map = map; }
        internal override string Kind => "Map";
        internal override bool HasText => true;

        internal override void Describe(List<string> s)
        {
            if (Map.Camera != null) s.Add("camera=" + Map.Camera + " zoom=" + Map.Zoom.ToString(CultureInfo.InvariantCulture));
            base.Describe(s);
        }

        internal override void PrintKids(Printer p, int depth)
        {
            foreach (var c in Map.Circles)
                p.Line(depth, "circle " + c.Center + " radius=" + c.Radius.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < Map.Markers.Count; i++)
            {
                var m = Map.Markers[i];
                p.Line(depth, "[" + i + "] marker " + Printer.Quote(m.Title) + " " + m.Position + (m.Icon != null ? " icon=" + m.Icon : ""));
            }
            if (Map.Info == null) return;
            p.Line(depth, "info window " + Printer.Quote(Map.Info.Title) + (Map.Info.Snippet != null ? " " + Printer.Quote(Map.Info.Snippet) : ""));
            Map.InfoView?.Print(p, depth + 1);
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() => Latitude.ToString(CultureInfo.InvariantCulture) + "," + Longitude.ToString(CultureInfo.InvariantCulture);
    }

    public sealed class BitmapDescriptor : Java.Lang.Object { internal string Name; }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image) => new BitmapDescriptor { Name = image.Width + "x" + image.Height };
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;
        internal string Title, Snippet, Icon;
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon?.Name; return this; }
    }

    public sealed class Marker : Java.Lang.Object
    {
        readonly Android.Gms.Maps.GoogleMap map;
        internal readonly string Icon;
        internal Marker(Android.Gms.Maps.GoogleMap map, MarkerOptions o) { this.map = map; Position = o.Position; Title = o.Title; Snippet = o.Snippet; Icon = o.Icon; }
        public LatLng Position { get; set; }
        public string Title { get; set; }
        internal string Snippet;
        public void ShowInfoWindow() => map.ShowInfo(this);
    }

    public class CircleOptions : Java.Lang.Object
    {
        internal LatLng Center;
        internal double Radius;
        public CircleOptions InvokeCenter(LatLng center) { Center = center; return this; }
        public CircleOptions InvokeRadius(double radius) { Radius = radius; return this; }
        /// <summary>
        /// This stub ignores fill colour, stroke colour and stroke width, which the real map draws.
        /// </summary>
        public CircleOptions InvokeFillColor(int color) => this;
        public CircleOptions InvokeStrokeColor(int color) => this;
        public CircleOptions InvokeStrokeWidth(float width) => this;
    }

    public sealed class Circle : Java.Lang.Object { }
}

namespace Android.Gms.Location.Places
{
    public interface IPlace
    {
        Java.Lang.ICharSequence NameFormatted { get; }
        Java.Lang.ICharSequence AddressFormatted { get; }
        LatLng LatLng { get; }
    }

    internal sealed class Place : Java.Lang.Object, IPlace, IParcelable
    {
        internal Place(string name, string address, double lat, double lon) { NameFormatted = new Java.Lang.String(name); AddressFormatted = new Java.Lang.String(address); LatLng = new LatLng(lat, lon); }
        public Java.Lang.ICharSequence NameFormatted { get; }
        public Java.Lang.ICharSequence AddressFormatted { get; }
        public LatLng LatLng { get; }
    }
}

namespace Android.Gms.Location.Places.UI
{
    public interface IPlaceSelectionListener
    {
        void OnPlaceSelected(IPlace place);
        void OnError(Android.Gms.Common.Apis.Statuses status);
    }

    public static class PlaceAutocomplete
    {
        public const int ModeOverlay = 2;
        internal const string Action = "com.google.android.gms.location.places.ui.AUTOCOMPLETE";

        public static IPlace GetPlace(Context context, Intent intent) => intent?.GetParcelableExtra("place") as IPlace;
        // The status an error result carries; a cancel has no intent to read it from.
        public static Android.Gms.Common.Apis.Statuses GetStatus(Context context, Intent intent) => (Android.Gms.Common.Apis.Statuses)intent.GetParcelableExtra("status");

        internal static Intent Answer(string name, string address, double lat, double lon)
        {
            var i = new Intent();
            i.PutExtra("place", new Place(name, address, lat, lon));
            return i;
        }

        public class IntentBuilder : Java.Lang.Object
        {
            /// <summary>
            /// This stub ignores the mode, which the real builder uses to open the picker as an
            /// overlay or full screen.
            /// </summary>
            public IntentBuilder(int mode) { }
            public Intent Build(Activity activity) => new Intent(Action);
        }
    }
}

namespace Android.Gms.Gcm
{
    public abstract class GcmListenerService : Service
    {
        public virtual void OnMessageReceived(string from, Bundle data) { }
    }

    public class GoogleCloudMessaging : Java.Lang.Object
    {
        public const string InstanceIdScope = "GCM";
    }

    public class GcmPubSub : Java.Lang.Object
    {
        public static GcmPubSub GetInstance(Context context) => new GcmPubSub();

        public void Subscribe(string registrationToken, string topic, Bundle extras)
        {
            var D = Android.Device.Device.Current;
            lock (D.Topics) if (!D.Topics.Contains(topic)) D.Topics.Add(topic);
            D.Event("gcm subscribed " + topic + " token=" + registrationToken);
        }
    }
}

namespace Android.Gms.Gcm.Iid
{
    public class InstanceID : Java.Lang.Object
    {
        public static InstanceID GetInstance(Context context) => new InstanceID();
        /// <summary>
        /// This stub ignores the arguments, while the real call fetches a token from the server and
        /// blocks.
        /// </summary>
        public string GetToken(string authorizedEntity, string scope, Bundle extras) => Android.Device.Device.Current.Token;
    }

    public abstract class InstanceIDListenerService : Service
    {
        public virtual void OnTokenRefresh() { }
    }
}
