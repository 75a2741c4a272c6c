/*
 * Stores each location fix it is given in shared preferences as float "lat" and "lon" values,
 * which are the keys Utils.GetLocation also writes. One instance is shared by the whole process.
 * It derives from Java.Lang.Object so that Android can call it as an ILocationListener.
 */
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Java.Lang;

namespace ValraLor.Droid
{
    public class LocationListener : Object, ILocationListener
    {
        static ISharedPreferences prefs1;
        static LocationListener listener;

        private LocationListener() { }

		public static LocationListener NewInstance(ISharedPreferences prefs)
        {
			// Only the first call sets the preferences. Later calls get the same listener, and any
			// prefs they pass are ignored.
			if (listener == null)
            {
                prefs1 = prefs;
				listener = new LocationListener();
            }
			return listener;
        }

        public void OnLocationChanged(Location location)
        {
            // Apply writes in the background, so a read straight after this may still see the old
            // values.
            ISharedPreferencesEditor edit = prefs1.Edit();

            edit.PutFloat("lat", (float)location.Latitude);
            edit.PutFloat("lon", (float)location.Longitude);

            // The cast to float keeps about seven significant digits of each coordinate.
            edit.Apply();
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }
    }
}
