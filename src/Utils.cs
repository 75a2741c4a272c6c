/*
 * Static helpers that check device state and fetch a location. GetLocation registers the shared
 * LocationListener for ongoing updates and tries for an immediate last known fix. It returns a
 * task that completes only when such a fix is found here or when an exception is caught. When a
 * fix is found, its coordinates also go to preferences under the same "lat"/"lon" keys the
 * listener uses for later updates. The task and the last fix are kept in static fields, so each
 * call replaces what the previous call set.
 */
using Android.Content;
using Android.Locations;
using Android.Net;
using Android.Gms.Common;
using System.Threading.Tasks;
using System;
using Android.Gms.Location;
using static Android.Gms.Common.Apis.GoogleApiClient;
using Android.OS;

namespace ValraLor.Droid
{
    public class Utils
    {
        /// <summary>
        /// Replaced by every GetLocation call. A caller awaiting an earlier call keeps its own task
        /// reference.
        /// </summary>
        private static TaskCompletionSource<Location> gpsCompletionTask;
		static Location location;

        public static bool IsOnline(Context context)
        {
            using (var connectivityManager = context.GetSystemService(Context.ConnectivityService) as ConnectivityManager)
            {
                var activeConnection = connectivityManager.ActiveNetworkInfo;
                // A null active network counts as offline. A connection still being set up counts
                // as online.
                if ((activeConnection != null) && activeConnection.IsConnectedOrConnecting)
                {
                    return true;
                }

                else
                {
                    return false;
                }
            }
        }

        public static bool IsGpsEnabled(Context context)
        {

            using (var locationManager = context.GetSystemService(Context.LocationService) as LocationManager)
            {
                // Returns true when either the GPS or the network provider is enabled, not only
                // GPS.
                if (locationManager.IsProviderEnabled(LocationManager.GpsProvider) || locationManager.IsProviderEnabled(LocationManager.NetworkProvider))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

		public static bool ArePlayServicesAvailable(Context context)
		{
            int result = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);

            // Any status other than Success counts as unavailable, including one that a Play
            // Services update could resolve.
            if (result != ConnectionResult.Success)
            {
                return false;
            }

            return true;
		}

		/// <summary>
		/// Every provider is registered with a minimum time of 0 and a minimum distance of 20
		/// metres, so the listener gets a fix whenever the position moves by 20 m or more.
		/// </summary>
		public static Task<Location> GetLocation(Context context, ISharedPreferences prefs1, LocationListener locationListener)
        {
			using (var locationManager = context.GetSystemService(Context.LocationService) as LocationManager)
			{
				// The task is created before any provider is asked, so the catch below can always
				// fault it.
				gpsCompletionTask = new TaskCompletionSource<Location>();
				bool gpsIsEnabled = locationManager.IsProviderEnabled(LocationManager.GpsProvider);

                try
                {
                    if (gpsIsEnabled)
                    {
                        locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 20, locationListener);
                        // The GPS last known fix is tried first, then the network one. If neither
                        // exists, GPS updates are requested and the task stays pending.
                        location = locationManager.GetLastKnownLocation(LocationManager.GpsProvider);
                        // Checks to see if last location is available from either GPS or Network Provider
                        if (location != null)
                        {
                            locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 20, locationListener);
                            gpsCompletionTask.TrySetResult(location);
                        }
                        else
                        {
							locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, 0, 20, locationListener);
                            location = locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
                            if (location != null)
                            {
								locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, 0, 20, locationListener);
								gpsCompletionTask.TrySetResult(location);
                            }
                            else
                            {
								// When neither provider has a cached fix, later GPS fixes reach
								// only the listener. They update preferences but do not complete
								// the returned task.
								locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 20, locationListener);
                            }
                        }
					}

                    else 
                    {
						// When GPS is off, the order is the network provider, then the passive
						// one. With no fix from either, the task stays pending.
						locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, 0, 20, locationListener);
						location = locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
                        if (location != null)
                        {
							locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, 0, 20, locationListener);
                            gpsCompletionTask.TrySetResult(location);
                        }

                        else 
                        {
						locationManager.RequestLocationUpdates(LocationManager.PassiveProvider, 0, 20, locationListener);
						location = locationManager.GetLastKnownLocation(LocationManager.PassiveProvider);
							if (location != null) 
							{
							locationManager.RequestLocationUpdates(LocationManager.PassiveProvider, 0, 20, locationListener);
                            	gpsCompletionTask.TrySetResult(location);
                        	}	
						}
                    }

                    // The static location holds the last fix read in this call, possibly null.
                    // Only a non-null fix is saved.
                    if (location != null)
                    {
                        ISharedPreferencesEditor edit = prefs1.Edit();

                        edit.PutFloat("lat", (float)location.Latitude);
                        edit.PutFloat("lon", (float)location.Longitude);

                        edit.Apply();
                    }

                    return gpsCompletionTask.Task;
                }

                catch (Exception e)
                {
                    // The caller's await gets the exception, for example a missing permission.
                    gpsCompletionTask.TrySetException(e);
                    return gpsCompletionTask.Task;
                }
			}
        }
    }
}
