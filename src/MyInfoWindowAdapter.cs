using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;

namespace ValraLor.Droid
{
    /// <summary>
    /// Info window of a store's map marker: its name, address and distance.
    /// </summary>
    public class MyInfoWindowAdapter : Java.Lang.Object, GoogleMap.IInfoWindowAdapter
    {
        private readonly Activity context;
        private readonly StoreInfo store;

        public MyInfoWindowAdapter(Activity context, StoreInfo store)
        {
            this.context = context;
            this.store = store;
        }

        public View GetInfoContents(Marker marker)
        {
            View view = context.LayoutInflater.Inflate(Resource.Layout.info_window, null);
            view.FindViewById<TextView>(Resource.Id.infoName).Text = store.Name;
            view.FindViewById<TextView>(Resource.Id.infoAddress).Text = store.Address;
            view.FindViewById<TextView>(Resource.Id.infoDistance).Text = store.KmString;
            return view;
        }

        // Null keeps the default window frame around the contents.
        public View GetInfoWindow(Marker marker)
        {
            return null;
        }
    }
}
