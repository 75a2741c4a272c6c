/*
 * Shows nearby stores either as a swipe-to-refresh list or as markers on a Google map, and a menu
 * item switches between the two. The mode is kept in the shared preference "storeappearance".
 * NewInstance sets it to true (the list), and the toggle flips it, then detaches and reattaches
 * the fragment so OnCreateView builds the matching layout. Store data, the search position and the
 * categories JSON are static fields set by NewInstance; the list adapter and the map code both
 * read the same storeList, which RefreshStores refills in place from the server response for the
 * current location. Each map marker carries a 1-based number in its title, which the click
 * handlers use to find the store in storeList.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Provider;
using Newtonsoft.Json.Linq;

namespace ValraLor.Droid
{
    /// <summary>
    /// Implements IOnMapReadyCallback so that GetMapAsync, called in map mode, calls back
    /// OnMapReady on this instance.
    /// </summary>
    public class FragmentStores : Android.Support.V4.App.Fragment, IOnMapReadyCallback
    {
        /// <summary>
        /// Static, so every instance and every lambda below uses the activity most recently passed
        /// to NewInstance.
        /// </summary>
        private static Activity context;
        private static ISharedPreferences prefs1;
        private GoogleMap myMap;
        RecyclerView daList;
        IMenuItem action_list;
        SwipeRefreshLayout refresher;
        SupportMapFragment daMapFragment;
        private Location location;
        /// <summary>
        /// These start as the position given to NewInstance; a successful RefreshStores overwrites
        /// them with the device location, and SetStoresOnMap centres the circle and camera on them.
        /// </summary>
        private static double lat, lon;
        /// <summary>
        /// This is the same list object handed to StoreListAdapter, so a refresh changes it in
        /// place with Clear and AddRange instead of replacing it.
        /// </summary>
        private static List<StoreInfo> storeList;
        /// <summary>
        /// JSON array of categories, indexed by store_cat_id minus one while parsing and passed on
        /// as the "categories" extra.
        /// </summary>
        private static string caria;
        AsyncExecutor executor;
        static bool showMessage;
        private static FragmentStores myFragment;
        /// <summary>
        /// Source for the request in flight; each refresh cancels the previous source before
        /// creating its own.
        /// </summary>
        private CancellationTokenSource cancellationToken;


        /// <summary>
        /// Stores every argument in static fields and writes true to "storeappearance", so a new
        /// instance always opens on the list whatever mode was chosen before.
        /// </summary>
        public static FragmentStores NewInstance(Activity context, List<StoreInfo> storakia, double lataki, double lonaki, string catonia, bool showMsg)
        {
            myFragment = new FragmentStores();

            FragmentStores.context = context;
            prefs1 = Android.App.Application.Context.GetSharedPreferences("draretordroid", FileCreationMode.Private);
            storeList = storakia;
            lat = lataki;
            lon = lonaki;
            caria = catonia;
            ISharedPreferencesEditor prefEditor1 = prefs1.Edit();
            prefEditor1.PutBoolean("storeappearance", true);
            prefEditor1.Apply();

            showMessage = showMsg;

            return myFragment; 
        }



        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view;

            // Needed for OnCreateOptionsMenu to be called for this fragment.
            HasOptionsMenu = true;

            if (!prefs1.GetBoolean("storeappearance", false))
            {
                view = inflater.Inflate(Resource.Layout.fragment_map, null, false);
                // The map fragment is declared inside fragment_map and found through
                // ChildFragmentManager; GetMapAsync later calls OnMapReady, where the markers are
                // drawn.
                daMapFragment = ChildFragmentManager.FindFragmentById(Resource.Id.bgMap) as SupportMapFragment;
                daMapFragment.GetMapAsync(this);
            }
            else
            {
                view = inflater.Inflate(Resource.Layout.fragment_requests, null, false);
                refresher = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swiperefresh);
                daList = view.FindViewById<RecyclerView>(Resource.Id.lvInterfaces);
                refresher.Refresh += HandleRefresh;


                LinearLayoutManager layoutManager = new LinearLayoutManager(context, LinearLayoutManager.Vertical, false);
                daList.SetLayoutManager(layoutManager);
                // The adapter holds the shared storeList, which RefreshStores changes in place.
                StoreListAdapter itemsAdapter = new StoreListAdapter(context, storeList, caria);
                daList.SetAdapter(itemsAdapter);
            }

            // showMessage is only set by NewInstance, so with an empty list this dialog appears
            // whenever the view is rebuilt, including after each toggle.
            if ((storeList.Count == 0) && showMessage)
            {
                Android.Support.V7.App.AlertDialog.Builder builder1 = new Android.Support.V7.App.AlertDialog.Builder(context);
                builder1.SetTitle(Resource.String.NoStores);
                builder1.SetMessage(Resource.String.NoStoresMessage);
                builder1.SetPositiveButton("OK", (sender, args) => { return; });
                builder1.Show();
            }

            return view;
        }




        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.action_menu_stores, menu);
            action_list = menu.FindItem(Resource.Id.action_list);

            // The icon follows the mode currently stored in "storeappearance".
            if (prefs1.GetBoolean("storeappearance", false))
                action_list.SetIcon(Resource.Drawable.ic_action_place);
            else
                action_list.SetIcon(Resource.Drawable.icon_map_grey);


        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int itemId = item.ItemId;
            if (itemId == Resource.Id.action_list)
            {
                // Switching needs a network connection; when offline, a toast is shown and the
                // item is reported as not handled.
                if (Utils.IsOnline(context))
                {

                    if (!prefs1.GetBoolean("storeappearance", false))
                    {
                        try
                        {
                            // The child map fragment is removed before the rebuild; any failure is
                            // only logged, so the switch still goes ahead.
                            ChildFragmentManager.BeginTransaction().Remove(daMapFragment).Commit();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.StackTrace);
                        }
                        ISharedPreferencesEditor prefEditor1 = prefs1.Edit();
                        prefEditor1.PutBoolean("storeappearance", true);
                        prefEditor1.Apply();

                        // Detaching and reattaching recreates the view, so OnCreateView runs again
                        // and reads the new flag.
                        FragmentManager.BeginTransaction().Detach(this).Attach(this).Commit();
                    }
                    else
                    {
                        ISharedPreferencesEditor prefEditor2 = prefs1.Edit();
                        prefEditor2.PutBoolean("storeappearance", false);
                        prefEditor2.Apply();
                        FragmentManager.BeginTransaction().Detach(this).Attach(this).Commit();

                    }

                    return true;


                }
                else
                {
                    Toast.MakeText (context, Resource.String.NoNetwork, ToastLength.Short).Show ();
                    return false;
                }
            }

            // Other menu items go to the base implementation.
            return base.OnOptionsItemSelected(item);

        }






        /// <summary>
        /// async void because it is an event handler; exceptions from RefreshStores, parsing errors
        /// included, land in the catch. The spinner is stopped on every path, including the GPS-off
        /// and offline ones that fetch nothing.
        /// </summary>
        private async void HandleRefresh(object sender, EventArgs e)
        {
            try
            {

                await RefreshStores();

                refresher.Refreshing = false;

            }
            catch (Exception)
            {
                // A failed refresh stops the spinner too.
                refresher.Refreshing = false;
                Toast.MakeText(context, Resource.String.NoNetwork, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Fetches the stores near the device and refills storeList; when GPS is off it only shows
        /// a dialog, and when offline it does nothing.
        /// </summary>
        private async Task RefreshStores()
        {
            LocationListener locationListener = null;
            String resp = null;

            if (!Utils.IsGpsEnabled(context))
            {
                Android.Support.V7.App.AlertDialog.Builder builder2 = new Android.Support.V7.App.AlertDialog.Builder(context);
                builder2.SetTitle(Resource.String.GpsDisabled);

                builder2.SetPositiveButton("OK", (EventHandler<DialogClickEventArgs>)null);

                Android.Support.V7.App.AlertDialog dialog2 = builder2.Create();

                dialog2.Show();

                // by doing this, we can prevent the dialog from closing
                Button positiveButton = dialog2.GetButton((int)DialogButtonType.Positive);
                // The handler can only be attached after Show, because the dialog's buttons do not
                // exist before then; it opens the location settings screen and then closes the
                // dialog.
                positiveButton.Click += delegate
                {
                    Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                    StartActivity(intent);
                    dialog2.Dismiss();
                };
            }
            else
            {
                if (Utils.IsOnline(context))
                {
                    // A new executor and location listener are created on every refresh; the
                    // location found is stored in the static lat and lon, which the map uses
                    // later.
                    this.executor = await AsyncExecutor.NewInstance();
                    locationListener = LocationListener.NewInstance(prefs1);
                    this.location = await Utils.GetLocation(context, prefs1, locationListener);
                    lat = location.Latitude;
                    lon = location.Longitude;

                    

                    // Cancelling the previous source signals any earlier request still holding its
                    // token.
                    if (this.cancellationToken != null)
                    {
                        this.cancellationToken.Cancel();
                        Console.WriteLine("Previous task was cancelled! A new one will start!");
                    }

                    this.cancellationToken = new CancellationTokenSource();

                    // Sends the saved "token" preference, or a fixed fallback string when none is
                    // saved.
                    resp = await executor.GetStores(prefs1.GetString("token", "gsgfsdfg"), lat, lon, this.cancellationToken.Token);

                    // The executor reports failure with the literal string "error", which shows a
                    // toast instead of parsing.
                    if (!resp.Equals("error"))
                    {
                        JObject jObjectResp = JObject.Parse(resp);
                        // Parsing runs off the UI thread into a list of its own; ConfigureAwait(true)
                        // brings execution back to the UI thread, where the shared list the adapter
                        // reads is refilled before NotifyDataSetChanged.
                        List<StoreInfo> fresh = new List<StoreInfo>();
                        await Task.Run(() =>
                        {
                            JArray array2 = JArray.Parse(jObjectResp["stores"].ToString());
                            // caria must parse as a JSON array whose entries have a "cat_name"
                            // field.
                            JArray categories = JArray.Parse(caria);

                            foreach (var o in array2)
                            {
                            var temp = new StoreInfo();
                            temp.Address = o["store_address"].ToString();
                            temp.Code = int.Parse(o["store_id"].ToString());
                            temp.Name = o["store_name"].ToString();
                            // Numbers are parsed with en-GB so that "2.5" reads as 2.5 whatever
                            // the device locale; "0.##" then gives "2.5 Km", and a distance below
                            // 0.005 gives "0 Km".
                            double dist = double.Parse(o["store_distance"].ToString(), System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
                            temp.KmString = dist.ToString("0.##") + " Km";
                            temp.Lat = double.Parse(o["store_lat"].ToString(), System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
                            temp.Lon = double.Parse(o["store_lon"].ToString(), System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
                            temp.CatId = int.Parse(o["store_cat_id"].ToString());
                            // Category ids are 1-based: store_cat_id 1 takes categories[0]. An id
                            // of 0, or one beyond the array, throws, and HandleRefresh turns that
                            // into a toast.
                            temp.Category = categories[temp.CatId - 1]["cat_name"].ToString();
                            // Builds the icon URL from the executor's base and the store id; for
                            // example, id 42 gives base + "42/icon.png".
                            temp.ImageURL = executor.GetStoreImagesUrl()+temp.Code+"/icon.png";

                            temp.SetFav(int.Parse(o["store_isfav"].ToString()));
                            temp.SetOpen(int.Parse(o["store_is_open"].ToString()));

                            fresh.Add(temp);

                            }
                        }).ConfigureAwait(true);

                        // Refilling the same list on the UI thread keeps the adapter's reference
                        // valid before it is notified.
                        storeList.Clear();
                        storeList.AddRange(fresh);

                        daList.GetAdapter().NotifyDataSetChanged();

                    }
                    else
                    {
                        Toast.MakeText (context, Resource.String.CantContactServer, ToastLength.Short).Show ();
                    }

                }


            }

        }

        /// <summary>
        /// Called once the map requested with GetMapAsync is ready; the markers are drawn by the
        /// awaited SetStoresOnMap.
        /// </summary>
        public async void OnMapReady(GoogleMap googleMap)
        {

            this.myMap = googleMap;
            // Turns on the device-location layer, which requires the location permission to be
            // granted already.
            myMap.MyLocationEnabled = true;
            await this.SetStoresOnMap();

        }




        /// <summary>
        /// Draws the search circle and one marker per store, then attaches the click handlers;
        /// myMap must be set before this runs.
        /// </summary>
        private async Task SetStoresOnMap()
        {
            CircleOptions cOptions = new CircleOptions();
            cOptions.InvokeCenter(new LatLng(lat, lon));
            // The "range" preference is in kilometres and the circle radius is in metres, so the
            // default of 5 gives 5000 m.
            cOptions.InvokeRadius(prefs1.GetInt("range", 5) * 1000);
            cOptions.InvokeFillColor(Color.ParseColor("#99e6ffff"));
            cOptions.InvokeStrokeColor(Color.ParseColor("#3f51b5"));
            cOptions.InvokeStrokeWidth(3.0f);
            myMap.AddCircle(cOptions);


            var cameraUpdate = CameraUpdateFactory.NewLatLngZoom(new LatLng(lat, lon), 11.0f);
            myMap.AnimateCamera(cameraUpdate);


            // Stores are handled one at a time, and each icon download is awaited before its
            // marker is added, so markers appear in list order.
            for (int i = 0; i < storeList.Count; i++)
            {

                StoreInfo storaki = storeList[i];
                LatLng daStorePosition = new LatLng(prefs1.GetFloat("lat", 0), prefs1.GetFloat("lon", 0));

                // When "isHuman" is set, a "me" marker is added at the saved lat and lon
                // preferences, once for each store in the loop, all at the same spot.
                if (prefs1.GetBoolean("isHuman", false))
                {
                    myMap.AddMarker(new MarkerOptions().SetPosition(daStorePosition).SetTitle("me"));

                }

                LatLng storePosition = new LatLng(storaki.Lat, storaki.Lon);
                Bitmap d = null;

                // The download runs on a pool thread; ConfigureAwait(true) brings execution back
                // to the UI thread, which AddMarker needs.
                await Task.Run(async () =>
                {
                    d = await ImageDownloader.DownloadImageAsync(storaki.ImageURL);

                }).ConfigureAwait(true);



                // The title starts with the 1-based position, so the third store gets "3. Name";
                // the click handlers split on '.' and use only the first part, so dots later in a
                // name do not matter.
                myMap.AddMarker(new MarkerOptions().SetPosition(storePosition).
                                SetTitle((i + 1) + ". " + storaki.Name).
                                SetIcon(BitmapDescriptorFactory.FromBitmap(Bitmap.CreateScaledBitmap(d, 80, 80, false))).
                                SetSnippet(storaki.Address));
            }

            // Attached after the loop; both handlers map a title number back to storeList.
            myMap.MarkerClick += HandleMarkerClick;
            myMap.InfoWindowClick += (object sender, GoogleMap.InfoWindowClickEventArgs args) =>
           {


               // A "me" marker title has no number, so its info window opens no store.
               string[] titleParts = args.Marker.Title.Split('.');
               int number;
               if (!int.TryParse(titleParts[0], out number)) return;
               Intent intent = new Intent(context, typeof(BusinessProfileScreen));
               // A title of "3. Name" selects storeList[2]; its details go to
               // BusinessProfileScreen, and the hosting activity finishes.
               intent.PutExtra("lat", storeList[int.Parse(titleParts[0]) - 1].Lat);
               intent.PutExtra("lon", storeList[int.Parse(titleParts[0]) - 1].Lon);
               intent.PutExtra("name", storeList[int.Parse(titleParts[0]) - 1].Name);
               intent.PutExtra("distance", storeList[int.Parse(titleParts[0]) - 1].KmString);
               intent.PutExtra("address", storeList[int.Parse(titleParts[0]) - 1].Address);
               intent.PutExtra("ssid", storeList[int.Parse(titleParts[0]) - 1].Ssid);
               intent.PutExtra("image", storeList[int.Parse(titleParts[0]) - 1].ImageURL);
               intent.PutExtra("code", storeList[int.Parse(titleParts[0]) - 1].Code);
               intent.PutExtra("isOpen", storeList[int.Parse(titleParts[0]) - 1].IsOpen);
               intent.PutExtra("isFav", storeList[int.Parse(titleParts[0]) - 1].IsFav);
               intent.PutExtra("category", storeList[int.Parse(titleParts[0]) - 1].Category);
               intent.PutExtra("categories", caria);

               context.StartActivity(intent);
               context.Finish();
           };

            // When "currentloc" is 1, the camera jumps to the current position at zoom 16,
            // replacing the zoom 11 view animated above, and a "me" marker is added there.
            if (prefs1.GetInt("currentloc", 0) == 1)
            {
                LatLng position = new LatLng(lat, lon);
                myMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(position, 16.0f));
                myMap.AddMarker(new MarkerOptions().SetPosition(position).SetTitle("me"));
            }

        }

        /// <summary>
        /// Centres the camera on the tapped marker before its info window is shown.
        /// </summary>
        void HandleMarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            string[] titleParts = e.Marker.Title.Split('.');

            myMap.MoveCamera(CameraUpdateFactory.NewLatLng(e.Marker.Position));
            // The adapter is swapped on every click so the info window describes the store tapped;
            // the "me" marker, whose title has no number, gets the map's own info window.
            int number;
            myMap.SetInfoWindowAdapter(int.TryParse(titleParts[0], out number) ? new MyInfoWindowAdapter(context, storeList[number - 1]) : null);
            e.Marker.ShowInfoWindow();

        }







    }
}
