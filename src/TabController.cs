using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Locations;
using Java.Lang;

using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location.Places;
using Android.Gms.Location.Places.UI;
using Android.Support.Design.Widget;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Globalization;
using Android.Support.V7.Widget;
using System.Threading.Tasks;
using System.Threading;

namespace ValraLor.Droid
{
    /// <summary>
    /// Portrait only and AdjustResize so the search dialog and the pager are resized above the
    /// keyboard rather than covered by it.
    /// </summary>
    [Activity(Label = "TabController", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class TabController : AppCompatActivity, IPlaceSelectionListener
    {

        /// <summary>
        /// The navigation drawer
        /// </summary>

        DrawerLayout dLayout;
        /// <summary>
        /// The string for each store, json var format
        /// </summary>
        string stores;

        /// <summary>
        /// The categories of all the stores
        /// </summary>
        string categories;

        NavigationView mDrawerList;

        /// <summary>
        /// The shared preferences, where the data for the user is stored
        /// </summary>
        ISharedPreferences prefs1;

        /// <summary>
        /// The tab selected
        /// </summary>
        int selectedTab;

        /// <summary>
        /// The async executor
        /// </summary>
        AsyncExecutor executor;

        /// <summary>
        /// The list of stores as StoreInfo objects
        /// </summary>
        List<StoreInfo> storares;

        /// <summary>
        /// The list of cats in CategoryInfo
        /// </summary>
        List<CategoryInfo> cats;

        /// <summary>
        /// The last searches made by the user, the app stores them into this list
        /// </summary>
        List<string> searches;

        /// <summary>
        /// The list of prizes won
        /// </summary>
        List<OfferInfoDroid> prizesWon;

        /// <summary>
        /// The list of denied prizes
        /// </summary>
        List<OfferInfoDroid> prizesDenied;

        /// <summary>
        /// The list of pending prizes
        /// </summary>
        List<OfferInfoDroid> prizesPending;

        /// <summary>
        /// The list of notifications from the app
        /// </summary>
        List<NotificationInfo> nots;

        /// <summary>
        /// The latitude of the spot
        /// </summary>
        double lat;

        /// <summary>
        /// The longitude of the spot
        /// </summary>
        double lon;

        /// <summary>
        /// The location field
        /// </summary>
        TextView locationField;

        /// <summary>
        /// The broadcast receiver
        /// </summary>
        ConnectionBroadcastReceiver receiver;

        /// <summary>
        /// The app no network notification
        /// </summary>
        TextView connection;

        /// <summary>
        /// The position of the user when the app starts
        /// </summary>
        Location location;

        /// <summary>
        /// The showMsg for the GPS off alert
        /// </summary>
        bool showMsg;

        /// <summary>
        /// The context, it is used for showing different dialogs
        /// </summary>
        Context context;

        /// <summary>
        /// The cancellation token source for the store requests
        /// </summary>
        CancellationTokenSource cancellationToken;

        /// <summary>
        /// Called when [create].
        /// </summary>
        /// <param name="bundle">The bundle.</param>
        protected override async void OnCreate(Bundle bundle)
        {
            // Base OnCreate must run before any window or view call below.
            base.OnCreate(bundle); //Create the OnCreate function

            // Status bar colouring exists only from API 21 on; older versions skip it.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            { //If API version is 21 or higher we change the color of the status bar
                Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#303F9F"));
            }

            //Take all extras from the intent, with defaults from prefs
            prefs1 = GetSharedPreferences("draretordroid", FileCreationMode.Private);

            // The tab index picks the loading message below and the first page shown, so it must
            // stay within 0 to 3.
            selectedTab = Intent.GetIntExtra("selectedTab", 0);
            stores = Intent.GetStringExtra("stores");
            categories = Intent.GetStringExtra("categories");
            // Coordinates fall back to the last ones saved in preferences, which are stored as
            // float, so the fallback carries only float precision; with nothing saved both become
            // 0.
            lat = Intent.GetDoubleExtra("lat", prefs1.GetFloat("lat", 0));
            lon = Intent.GetDoubleExtra("lon", prefs1.GetFloat("lon", 0));

            // The layout must be set before any FindViewById call that follows.
            SetContentView(Resource.Layout.TabbedView); //Set the layout

            context = this;

            searches = new List<string>();
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar); //Set the toolbar for actionbar

            Android.Support.V7.App.ActionBar sab = SupportActionBar;

            sab.SetHomeAsUpIndicator(Resource.Drawable.home);
            sab.SetDisplayHomeAsUpEnabled(true);

            storares = new List<StoreInfo>();
            cats = new List<CategoryInfo>();
            prizesWon = new List<OfferInfoDroid>();
            prizesDenied = new List<OfferInfoDroid>();
            prizesPending = new List<OfferInfoDroid>();
            nots = new List<NotificationInfo>();

            dLayout = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
            mDrawerList = FindViewById<NavigationView>(Resource.Id.left_drawer);
            connection = FindViewById<TextView>(Resource.Id.conn_failed1);

            // Tapping the no-connection banner fades it out and then restarts this activity with
            // the current stores, categories and coordinates, which repeats the whole data load.
            connection.Click += delegate
            {
                AlphaAnimation anim = new AlphaAnimation(1.0f, 0f);
                anim.FillAfter = true;
                anim.Duration = 1500;
                anim.Interpolator = new AccelerateDecelerateInterpolator();
                anim.AnimationEnd += (object sender, Animation.AnimationEndEventArgs e) =>
                {
                    connection.Alpha = 0;
                    connection.Visibility = ViewStates.Gone;
                    // selectedTab is not passed on, so the restarted screen opens on tab 0.
                    Intent intent = new Intent(this, typeof(TabController));

                    intent.PutExtra("stores", stores);
                    intent.PutExtra("categories", categories);
                    intent.PutExtra("lat", lat);
                    intent.PutExtra("lon", lon);

                    StartActivity(intent);
                    this.Finish();
                };
                connection.StartAnimation(anim); //Calls the fade out animation
            };

            //The dialog is initialized
            var progress = new ProgressDialog(this);
            // Made before the online check: a screen opened offline searches and logs out with it
            // once the connection is back.
            this.executor = await AsyncExecutor.NewInstance();
            // Offline, nothing is loaded: the prize, notification and search lists stay empty when
            // handed to the pager.
            if (Utils.IsOnline(this)) {

                //This dialog is shown until the app gives the stores to the activity
                switch (selectedTab)
                {
                    case 0:
                        progress.SetMessage(Resources.GetString(Resource.String.loading_recommended_stores_message));
                        break;
                    case 1:
                        progress.SetMessage(Resources.GetString(Resource.String.loading_near_stores_message));
                        break;
                    case 2:
                        progress.SetMessage(Resources.GetString(Resource.String.loading_favorite_stores));
                        break;
                    case 3:
                        progress.SetMessage(Resources.GetString(Resource.String.loading_all_stores_message));
                        break;
                }


                progress.SetCancelable(false); //The user cannot cancel the dialog
                progress.Show();

                // All requests use the stored session token; the default is only used when no
                // token has been saved.
                string token = prefs1.GetString("token", "dfgsd");

                // Requests run one after another, so the dialog stays up for the sum of all five
                // round trips.

                //The different prizes info
                string responseWon = await executor.GetGiftStats(token, 1 + "");
                string responseDenied = await executor.GetGiftStats(token, 2 + "");
                string responsePending = await executor.GetGiftStats(token, 3 + "");
                string notides = await executor.GetAllNotifications(token);

                //The last searches made by the user
                string laSearches = await executor.GetSearchHistory(prefs1.GetString("token", "jgsdfh"));

                // The executor signals failure with the literal string "error"; if any of the five
                // calls fails, none of the results are parsed and the lists stay empty.
                if (responseWon.Equals("error") || responseDenied.Equals("error") ||
                   responsePending.Equals("error") || notides.Equals("error") || laSearches.Equals("error"))
                {
                    Toast.MakeText(this, Resource.String.failed_to_load_server_exception, ToastLength.Short).Show();
                }
                else
                {
                    // Parsing runs off the UI thread; it fills the shared lists, which are only
                    // handed to the pager once this task is awaited.
                    await Task.Run(async () =>
                    {
                        //We parse the results
                        JArray notifications = (JArray)JObject.Parse(notides)["rdata"];
                        JArray pending = JArray.Parse(responsePending);
                        JArray denied = JArray.Parse(responseDenied);
                        JArray received = JArray.Parse(responseWon);
                        string lasearch = JObject.Parse(laSearches)["history"].ToString();
                        // The history value is sent as a bracketed list, so the first and last
                        // characters are cut off before splitting on commas; entries keep any
                        // quotes or spaces around them. An empty history "[]" yields an empty
                        // list.
                        searches = new List<string>(lasearch.Substring(1, lasearch.Length - 2).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
                        // A receiver is registered here only when OnPause has taken away the one
                        // OnResume registered, so one receiver at a time is registered.
                        if (receiver == null)
                        {
                            receiver = new ConnectionBroadcastReceiver(connection);
                            RegisterReceiver(receiver, new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
                        }
                        foreach (JToken s in notifications)
                        {
                            NotificationInfo xs = new NotificationInfo();
                            xs.Id = int.Parse(s["id"].ToString());
                            xs.StoreId = int.Parse(s["store_id"].ToString());
                            xs.StoreName = s["store_name"].ToString();
                            xs.StoreUrl = executor.GetStoreImagesUrl() + xs.StoreId + "/icon.png";
                            xs.Text = s["msg"].ToString();
                            // Notification dates are turned into long display strings with the
                            // current culture.
                            xs.Date = DateTime.Parse(s["pdate"].ToString()).ToString("dddd, dd MMMM yyyy");
                            xs.Read = int.Parse(s["has_read"].ToString()) == 1;
                            xs.Type = int.Parse(s["notification_type"].ToString());
                            nots.Add(xs);
                        }

                        foreach (JToken r in pending)
                        {
                            OfferInfoDroid x = new OfferInfoDroid();
                            x.Name = r["rew_name"].ToString();
                            x.Address = r["store_address"].ToString();
                            x.Expiration = DateTime.Parse(r["g_expiration"].ToString());
                            x.Ammount = r["g_amount"].ToString();
                            x.Picked = DateTime.Parse(r["o_date"].ToString());
                            x.SetDatesEstimated();

                            // A pending prize whose estimated date is after its expiration is
                            // marked expired; SetDatesEstimated has to run first, as it sets
                            // DatesEstimated.
                            int diff = DateTime.Compare(x.DatesEstimated, x.Expiration);

                            if (diff > 0)
                            {

                                x.StateString = Resources.GetString(Resource.String.expired);

                            }


                            // Prize images are addressed as the gifts base URL plus the reward id
                            // and a trailing slash.
                            x.ImageURL = executor.GetGiftsUrl() + r["rew_id"].ToString() + "/";

                            prizesPending.Add(x);
                        }

                        foreach (JToken r in denied)
                        {
                            OfferInfoDroid x = new OfferInfoDroid();
                            x.Name = r["rew_name"].ToString();
                            x.Address = r["store_address"].ToString();
                            x.Expiration = DateTime.Parse(r["g_expiration"].ToString());
                            x.Ammount = r["g_amount"].ToString();
                            x.Picked = DateTime.Parse(r["o_date"].ToString());
                            x.SetDatesEstimated();

                            
                            // Every denied prize is shown with the expired label, whatever its
                            // dates.
                            x.StateString = Resources.GetString(Resource.String.expired);
                            

                            x.ImageURL = executor.GetGiftsUrl() + r["rew_id"].ToString() + "/";

                            prizesDenied.Add(x);
                        }

                        foreach (JToken r in received)
                        {
                            OfferInfoDroid x = new OfferInfoDroid();
                            x.Name = r["rew_name"].ToString();
                            x.Address = r["store_address"].ToString();
                            x.Expiration = DateTime.Parse(r["g_expiration"].ToString());
                            x.Ammount = r["g_amount"].ToString();
                            x.Picked = DateTime.Parse(r["o_date"].ToString());
                            x.SetDatesEstimated();


                            x.ImageURL = executor.GetGiftsUrl() + r["rew_id"].ToString() + "/";

                            prizesWon.Add(x);
                        }
                    });
                }

                // Category ids are 1-based positions in this list, as ReadStores reads them.
                foreach (JToken c in JArray.Parse(categories))
                {
                    CategoryInfo ci = new CategoryInfo();
                    ci.Code = int.Parse(c["cat_id"].ToString());
                    ci.Name = c["cat_name"].ToString();
                    ci.SetFav(int.Parse(c["cat_isfav"].ToString()));
                    ci.Image = executor.GetCategoryImagesUrl() + "/" + ci.Code + ".png";
                    cats.Add(ci);
                }

                // Search results and picked categories arrive as the stores extra; otherwise the
                // stores near the device are loaded.
                if (stores != null)
                {
                    ReadStores(stores);
                }
                else
                {
                    await RefreshStores();
                }

                // Reached even on a server error, so the dialog never stays open after a failed
                // load.
                progress.Dismiss();

            }

            //We initialize the fragments and the DrawerLayout
            MyPagerAdapter rpa = new MyPagerAdapter(this, this.storares, this.cats, stores, categories, this.SupportFragmentManager, lat, lon, this.executor, prizesWon,
                                                    prizesPending, prizesDenied, nots, showMsg);

            var viewPager = FindViewById<ViewPager>(Resource.Id.viewpager);
            viewPager.Adapter = rpa;
            viewPager.CurrentItem = selectedTab;
            var tabLayout = FindViewById<TabLayout>(Resource.Id.tabs);
            tabLayout.SetupWithViewPager(viewPager);
            // Four tabs are expected; icons are set by fixed position, in the same order as
            // selectedTab.
            tabLayout.GetTabAt(0).SetIcon(Resource.Drawable.recomended);
            tabLayout.GetTabAt(1).SetIcon(Resource.Drawable.nearumap);
            tabLayout.GetTabAt(2).SetIcon(Resource.Drawable.favheart);
            tabLayout.GetTabAt(3).SetIcon(Resource.Drawable.map);

            mDrawerList.InflateHeaderView(Resource.Layout.nav_header);
            mDrawerList.NavigationItemSelected += async delegate (object sender, NavigationView.NavigationItemSelectedEventArgs e)
            {
                // Menu items are told apart by their shown title, so each title string must stay
                // distinct from the others in the current language.
                string item = e.MenuItem.TitleFormatted.ToString();

                if (item.Equals(Resources.GetString(Resource.String.menu_recomended_stores)))
                {
                    viewPager.CurrentItem = 0;
                    InvalidateOptionsMenu();
                    dLayout.CloseDrawers();

                }
                else if (item.Equals(Resources.GetString(Resource.String.menu_stores_near_user)))
                {
                    viewPager.CurrentItem = 1;
                    InvalidateOptionsMenu();
                    dLayout.CloseDrawers();
                }
                else if (item.Equals(Resources.GetString(Resource.String.menu_my_stores)))
                {
                    viewPager.CurrentItem = 2;
                    InvalidateOptionsMenu();
                    dLayout.CloseDrawers();

                }
                else if (item.Equals(Resources.GetString(Resource.String.menu_all_stores)))
                {
                    viewPager.CurrentItem = 3;
                    InvalidateOptionsMenu();
                    dLayout.CloseDrawers();

                }
                else if (item.Equals(Resources.GetString(Resource.String.menu_my_profile)))
                {
                    Intent i = new Intent(this, typeof(ProfileScreen));
                    i.PutExtra("categories", this.categories);
                    i.PutExtra("caller", "TabController");

                    StartActivity(i);
                }
                else if (item.Equals(Resources.GetString(Resource.String.menu_settings)))
                {
                    Intent i = new Intent(this, typeof(SettingsScreen));
                    i.PutExtra("categories", this.categories);
                    i.PutExtra("caller", "TabController");

                    StartActivity(i);
                }
                else if (item.Equals(Resources.GetString(Resource.String.walkthrough)))
                {

                    // Setting the tutorial flag before starting the walkthrough tells it to show
                    // again.
                    var editor = prefs1.Edit();
                    editor.PutBoolean("tutorial", true);
                    editor.Apply();

                    Intent intent = new Intent(this, typeof(WalkthroughScreen));
                    intent.PutExtra("categories", this.categories);
                    intent.PutExtra("caller", "TabController");

                    StartActivity(intent);

                }
                else
                {


                            progress.SetMessage(Resources.GetString(Resource.String.wait_message_logout)); //This dialog is shown when the userwants to log out
                            progress.SetCancelable(false); //The user cannot cancel the dialog
                            progress.Show();

                            string result = await executor.LogoutUser(prefs1.GetString("token", "dfgsdg")); //The logout request
                            // Login data is only cleared when the server accepts the logout; on
                            // failure the user stays logged in.
                            if (!result.Equals("error"))
                            {
                                Intent intent = new Intent(this, typeof(LoginScreen));

                                var editor = this.prefs1.Edit();
                                editor.Remove("token");
                                editor.Remove("email");
                                editor.Remove("pass");
                                editor.Apply();

                                StartActivity(intent);
                                this.Finish();
                            }
                            else
                            {
                                Toast.MakeText(this, Resource.String.failed_to_load_server_exception, ToastLength.Short).Show();
                            }

                            progress.Dismiss();
                   


                }



            };

            dLayout.DrawerClosed += delegate (object sender, DrawerLayout.DrawerClosedEventArgs args)
            {
                // Refreshes toolbar items after the drawer closes, since menu choices may change
                // the page.
                InvalidateOptionsMenu();
                DrawerLayout d = sender as DrawerLayout;
                d.CloseDrawers();
            };
        }

        /// <summary>
        /// Called when [resume].
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            // dLayout is null if OnResume runs before OnCreate has set it; the drawer is closed so
            // coming back from profile or settings shows the page.
            if (dLayout != null)
            {
                if (dLayout.IsDrawerOpen(GravityCompat.Start))
                {
                    dLayout.CloseDrawer(GravityCompat.Start);
                }
            }

            // Registered again on a resume that follows the unregister in OnPause.
            if (receiver == null)
            {
                receiver = new ConnectionBroadcastReceiver(connection);
                RegisterReceiver(receiver, new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
            }
        }

        /// <summary>
        /// Called when [back pressed].
        /// </summary>
        public override void OnBackPressed()
        {
            // Back leaves the app entirely, killing the process rather than returning to earlier
            // screens.
            Finish();
            Java.Lang.JavaSystem.Exit(0);
        }

        /// <summary>
        /// Called when [pause].
        /// </summary>
        protected override void OnPause()
        {
            try {
                // UnregisterReceiver throws if the receiver was never registered; if it does,
                // base.OnPause is skipped.
                UnregisterReceiver(this.receiver);
                this.receiver = null;
                base.OnPause();
            }
            catch(System.Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }

        }

        /// <summary>
        /// Called when [stop].
        /// </summary>
        protected override void OnStop()
        {
            try { 
            // The returned task is not awaited, so this call does not delay anything.
            Task.Delay(500);
                base.OnStop();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }
        }
        /// <summary>
        /// Called when [create options menu].
        /// </summary>
        /// <param name="menu">The menu.</param>
        /// <returns></returns>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Supplies the search action handled in OnOptionsItemSelected.
            MenuInflater.Inflate(Resource.Menu.toptoolbar, menu); //Inflates the top toolbar
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Called when [options item selected].
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Opens a full-screen search dialog; its handlers are created anew on every open.
                case Resource.Id.action_search: // In case the user wants to search something

                    var searchDialog = new Dialog(this, Resource.Style.DialogSlideAnim); //We create the dialog with a custom style
                    searchDialog.SetContentView(Resource.Layout.SearchScreen); //We set the content view
                    Window window = searchDialog.Window;
                    window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent); //It takes the entire screen from the lowest side to the highest
                    window.SetGravity(GravityFlags.Center);
                    window.SetSoftInputMode(SoftInput.AdjustResize); //Resizes the dialog when the keyboard is shown

                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    { //If API version is 21 or higher we change the color of the status bar too
                        window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                        window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                        window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#303F9F"));
                    }

                    Button searchButton = (Button)searchDialog.FindViewById(Resource.Id.btn_search);
                    EditText searchField = (EditText)searchDialog.FindViewById(Resource.Id.et_search);

                    RelativeLayout placePicker = (RelativeLayout)searchDialog.FindViewById(Resource.Id.parent_location);



                    locationField = (TextView)searchDialog.FindViewById(Resource.Id.location_place);
                    // The hint lists the picked categories separated by ", "; with none picked the
                    // default hint is used, otherwise the trailing ", " is removed, so "A, B, "
                    // becomes "A, B".
                    searchField.Hint = string.Empty;
                        for (int i = 0; i < cats.Count; i++)
                        {
                            if (cats[i].Picked)
                            {
                                searchField.Hint += cats[i].Name + ", ";
                            }
                        }

                        if (searchField.Hint.Length == 0)
                        {
                            searchField.SetHint(Resource.String.search_hint);
                            System.Console.WriteLine(Resources.GetString(Resource.String.search_hint));
                        }
                        else
                        {
                            searchField.Hint = searchField.Hint.Remove(searchField.Hint.Length - 2);
                        }
                    
                    ListView daSearchList = (ListView)searchDialog.FindViewById(Resource.Id.da_search_list);
                    

                    searchField.ImeOptions = ImeAction.Search; //Displays the search key on the keyboard

                    InputMethodManager imm = (InputMethodManager)GetSystemService(InputMethodService); //Creates the InputMethodManager

                    imm.ShowSoftInput(searchField, ShowFlags.Implicit);




                    searchButton.Click += async delegate {
                        if (Utils.IsOnline(this)) { //We check connection status

                            //We request the stores from the user's location and the name of the item, not a category

                            string storesaux = await executor.Search(prefs1.GetString("token", "fdgsdfg"), lat.ToString(CultureInfo.GetCultureInfo("en-GB")), lon.ToString(CultureInfo.GetCultureInfo("en-GB")), searchField.Text);

                            // Success restarts this activity with the search results as its
                            // stores, so the tabs show only the matches.
                            if (!storesaux.Equals("error"))
                            {
                                JObject results = JObject.Parse(storesaux);
                                searchDialog.Dismiss();
                                Intent i = new Intent(this, typeof(TabController));
                                i.PutExtra("stores", results["results"].ToString());
                                i.PutExtra("categories", categories); //The categories array
                                i.PutExtra("lat", lat);
                                i.PutExtra("lon", lon);
                                StartActivity(i);
                                this.Finish(); //And closes the activity when it displays the stores
                            }
                            else
                            {
                                Toast.MakeText(this, Resource.String.failed_to_load_server_exception, ToastLength.Short).Show();
                                searchDialog.Dismiss();

                            }
                        }


                        // Runs whether or not the device is online.
                        imm.HideSoftInputFromWindow(searchField.WindowToken, 0);
                    };


                    //The adaptador is created, repeated searches are removed
                    HashSet<string> hSet = new HashSet<string>();
                    for (int j = 0; j < searches.Count; j++)
                    {
                        hSet.Add(searches[j]);
                    }
                    searches.Clear();
                    searches.AddRange(hSet);
                    SearchAdapter adaptador = new SearchAdapter(searches, this);
                    daSearchList.Adapter = adaptador;

                    daSearchList.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
                    {

                        searchField.Text = daSearchList.GetItemAtPosition(e.Position).ToString();
                        searchField.SetSelection(searchField.Text.Length);
                    }; //Puts one of the old searches into the text field when user clicks it




                    searchField.FocusChange += delegate (object sender, View.FocusChangeEventArgs args)
                    {
                        if (args.HasFocus == false)
                        {
                            HideKeyboard(searchField);
                        }
                    }; //Hides the keyboard when the focus of the field is lost

                    searchField.EditorAction += delegate (object sender, TextView.EditorActionEventArgs args)
                    {
                        args.Handled = false;
                        // Only ImeNull, the enter key on hardware or some keyboards, triggers the
                        // search here; other actions fall through unhandled.
                        if (args.ActionId == ImeAction.ImeNull)
                        {
                            imm.HideSoftInputFromWindow(searchField.WindowToken, 0);
                            searchButton.PerformClick(); //You do not need to press the search button, this performs the click when you press the enter key on the keyboard
                            args.Handled = true;
                        }

                    };



                    placePicker.Click += delegate
                    {
                        try
                        {
                            Intent builder = new PlaceAutocomplete.IntentBuilder(PlaceAutocomplete.ModeOverlay)
                                                           .Build(this);


                            // Request code 1000 is matched in OnActivityResult to read the chosen
                            // place.
                            this.StartActivityForResult(builder, 1000);
                        }
                        catch (GooglePlayServicesRepairableException e)
                        {
                            System.Console.WriteLine(e.StackTrace);
                            Toast.MakeText(this, Resource.String.lbl_location_api_failed, ToastLength.Short).Show();
                        }
                        catch (GooglePlayServicesNotAvailableException e)
                        {
                            System.Console.WriteLine(e.StackTrace);
                            Toast.MakeText(this, Resource.String.lbl_location_api_failed, ToastLength.Short).Show();
                        }


                    };

                    searchDialog.Show(); //Displays the dialog

                    return true;
                case Android.Resource.Id.Home: //This is the navigation button
                    dLayout.OpenDrawer(GravityCompat.Start);
                    return true;
                
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Hides the keyboard.
        /// </summary>
        /// <param name="view">The view.</param>
        private void HideKeyboard(View view)
        {
            InputMethodManager imm = (InputMethodManager)GetSystemService(InputMethodService);
            imm.HideSoftInputFromWindow(view.WindowToken, 0);
        }

        /// <summary>
        /// Called when [error].
        /// </summary>
        /// <param name="status">The status.</param>
        public void OnError(Statuses status)
        {
            Toast.MakeText(this, status.StatusMessage, ToastLength.Short).Show();
        }

        /// <summary>
        /// Called when [place selected].
        /// </summary>
        /// <param name="place">The place.</param>
        public void OnPlaceSelected(IPlace place)
        {

            // A chosen place replaces lat and lon, so the next search is run around that place
            // instead of the device position.
            locationField.Text = place.NameFormatted + ", " + place.AddressFormatted + ", ";
            lat = place.LatLng.Latitude;
            lon = place.LatLng.Longitude;
            locationField.ClearFocus();



        }

        /// <summary>
        /// Called when [activity result].
        /// </summary>
        /// <param name="requestCode">The request code.</param>
        /// <param name="resultCode">The result code.</param>
        /// <param name="data">The data.</param>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Only the place picker result is handled here; an error goes to OnError with the
            // status read from the data, and a cancel, which has no data, is ignored.
            if (requestCode == 1000)
            {
                if (resultCode == Result.Ok)
                {
                    var place = PlaceAutocomplete.GetPlace(this, data);
                    OnPlaceSelected(place);
                }
                else if (data != null)
                {
                    var status = PlaceAutocomplete.GetStatus(this, data);
                    OnError(status);
                }

            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Reads the stores, in the server's store form, into storares.
        /// </summary>
        /// <param name="stores">The stores, json array format.</param>
        private void ReadStores(string stores)
        {
            JArray storesArray = JArray.Parse(stores);
            foreach (JToken x in storesArray)
            {
                StoreInfo si = new StoreInfo();
                si.Address = x["store_address"].ToString();
                si.Code = int.Parse(x["store_id"].ToString());
                si.Name = x["store_name"].ToString();
                // The distance is parsed with the current culture while the
                // coordinates below use en-GB, so the same text can read differently
                // on a device whose culture uses a decimal comma. Format "0.##" turns
                // 0.456 into "0.46 Km" and 0 into "0 Km".
                double km = double.Parse(x["store_distance"].ToString());
                si.KmString = km.ToString("0.##") + " Km";
                si.Lat = double.Parse(x["store_lat"].ToString(), CultureInfo.GetCultureInfo("en-GB"));
                si.Lon = double.Parse(x["store_lon"].ToString(), CultureInfo.GetCultureInfo("en-GB"));
                // Category ids from the server are taken as 1-based positions into
                // cats, so id 3 maps to cats[2]; an id of 0 or above cats.Count
                // throws, and cats must already be filled in the same order as the
                // server ids.
                si.Category = cats[int.Parse(x["store_cat_id"].ToString()) - 1].Name;
                si.SetFav(int.Parse(x["store_isfav"].ToString()));
                si.SetOpen(int.Parse(x["store_is_open"].ToString()));
                si.ImageURL = executor.GetStoreImagesUrl() + si.Code + "/" + "icon.png";
                storares.Add(si);
            }
        }

        /// <summary>
        /// Refreshes the stores.
        /// </summary>
        /// <returns></returns>
        private async Task RefreshStores()
        {
            if (Utils.IsGpsEnabled(this))
            {
                if (Utils.IsOnline(this))
                {
                    this.executor = await AsyncExecutor.NewInstance();

                    var locationListener = LocationListener.NewInstance(prefs1);

                    location = await Utils.GetLocation(this, prefs1, locationListener);

                    // If no location is available, the last lat and lon are kept.
                    if (location != null)
                    {
                        lat = location.Latitude;
                        lon = location.Longitude;

                    }

                    // Cancels any running store request so an older reply cannot replace a newer
                    // one.
                    if (cancellationToken != null)
                    {
                        cancellationToken.Cancel();
                        System.Console.WriteLine("Previous task was cancelled! A new one will start!");
                    }
                    cancellationToken = new CancellationTokenSource();


                    string result = await executor.GetStores(prefs1.GetString("token", "gsgfsdfg"), lat, lon, cancellationToken.Token);

                    if (!result.Equals("error"))
                    {
                        JObject results = JObject.Parse(result);
                        // Stores are cleared only after a good reply; on error the old list stays.
                        storares.Clear();
                        this.stores = results["stores"].ToString();
                        ReadStores(this.stores);
                    }
                    else
                    {
                        Toast.MakeText(this, Resource.String.failed_to_load_server_exception, ToastLength.Short).Show();
                    }
                }
            }
            else
            {
                // Dialogs must be built on the UI thread, as this may run after awaits.
                RunOnUiThread(() =>
                {
                    Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(context);
                    builder.SetTitle(Resource.String.lbl_enable_gps_message);

                    // The button is given no handler so its Click can be hooked after Show,
                    // sending the user to the location settings.
                    builder.SetPositiveButton("OK", (EventHandler<DialogClickEventArgs>)null);

                    var dialog = builder.Create();
                    dialog.Show();
                    var button = dialog.GetButton((int)DialogButtonType.Positive);

                    button.Click += delegate (object sender, EventArgs args)
                    {
                        StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
                        dialog.Dismiss();
                    };


                    

                });
            }
        }
    }

}
