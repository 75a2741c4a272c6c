/*
 * Runs the user's profile screen: an activity that loads the user's details, favourite categories
 * and favourite stores from the server through AsyncExecutor, and lets the user edit and save
 * those details or replace the profile photo. OnCreate reads the launching intent, wires the
 * views, fills the fields when online, then attaches the list adapters, the navigation drawer and
 * the click handlers. Edits to the text fields reveal OK and cancel menu items through ShowOption.
 * OK sends the fields to the server and cancel puts back the values kept in the *Server fields,
 * and both then rebuild the menu, which hides the items again. The caria extra is passed on to the
 * app screens this one opens, apart from the login screen, and caller decides where the back
 * button leads.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Newtonsoft.Json.Linq;
using Android.Content;
using Android.Database;
using Android.Provider;
using Android.Gms.Location.Places;
using Android.Gms.Location.Places.UI;
using System.Threading.Tasks;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Util;

namespace ValraLor.Droid
{
    /// <summary>
    /// A portrait-locked activity. Every server call takes its token from the "token" entry of
    /// prefs1, with a fixed fallback string when the entry is missing.
    /// </summary>
    [Activity(Label = "ProfileScreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ProfileScreen : AppCompatActivity
    {
        private ImageView profileImage;
        private EditText name;
        private EditText surname;
        private EditText phoneText;
        private EditText addressText;
        private TextView emailText;
        private TextView dateText;

        /// <summary>
        /// Horizontal lists of favourite stores and favourite categories. Their adapters are
        /// attached only after the server loads in OnCreate have finished.
        /// </summary>
        private RecyclerView stores;
        private RecyclerView cats;

        private Android.Support.V4.Widget.DrawerLayout dLayout;
        private NavigationView mDrawerList;

        /// <summary>
        /// Favourite categories parsed from the server. ProfileCatsAdapter gets this list, so it
        /// has to be filled before the adapter is built.
        /// </summary>
        private List<CategoryInfo> categoriesList;
        private List<CategoryInfo> categoriesTotal;
        /// <summary>
        /// Filled on the UI thread from the background parse of the favourite stores, then handed
        /// to ProfileScreenStoresAdapter.
        /// </summary>
        private List<StoreInfo> storesList;
        /// <summary>
        /// Server client created in OnCreate. The logout item, the save handler, the image URLs and
        /// the photo upload also use it.
        /// </summary>
        private AsyncExecutor executor;
        /// <summary>
        /// Private preferences holding the token and the stored login entries that logout removes.
        /// </summary>
        private ISharedPreferences prefs1;

        /// <summary>
        /// Tells whether OK and cancel are currently shown. It starts true so that no edit can call
        /// ShowOption before OnCreateOptionsMenu has stored the menu. OnCreateOptionsMenu and
        /// HideOption set it to false.
        /// </summary>
        private bool areOptionsShown = true;

        /// <summary>
        /// The store passed in through the intent extras. OnBackPressed uses it to rebuild those
        /// extras when returning to BusinessProfileScreen.
        /// </summary>
        private StoreInfo stori;
        private string id;
        private string path;
        /// <summary>
        /// Categories extra from the launching intent, passed on unchanged to the screens this one
        /// opens.
        /// </summary>
        private string caria;
        /// <summary>
        /// Name of the screen that opened this one. OnBackPressed compares it to pick the return
        /// target, and a null value falls back to the default back behaviour.
        /// </summary>
        private string caller;

        private TextView connection;
        /// <summary>
        /// Created anew on every resume and unregistered on pause. It is given the connection
        /// banner view.
        /// </summary>
        private ConnectionBroadcastReceiver receiver;

        /// <summary>
        /// Options menu saved by OnCreateOptionsMenu. HideOption and ShowOption look the OK and
        /// cancel items up in it, so neither can run before the menu exists.
        /// </summary>
        private IMenu menu;

        /// <summary>
        /// Last values loaded from the server, which cancel writes back into the fields. They stay
        /// null when the profile load fails or the device is offline.
        /// </summary>
        private string nameServer;
        private string surnameServer;
        private string phoneServer;
        private string addressServer;
        private string dateServer;

        /// <summary>
        /// As an async void override, the setup before the first await runs at once, and the rest
        /// runs later on the UI thread. The adapters, drawer and click handlers are therefore wired
        /// only after all server loads complete.
        /// </summary>
        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The status bar is coloured only above Lollipop. The translucent flag has to be
            // cleared and system bar drawing enabled for SetStatusBarColor to take effect.
            if (Android.OS.Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
            {
                var window = this.Window;

                window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

                window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#303F9F"));
            }

            SetContentView(Resource.Layout.ProfileScreen);

            prefs1 = GetSharedPreferences("draretordroid", FileCreationMode.Private);

            caria = Intent.GetStringExtra("categories");

            caller = Intent.GetStringExtra("caller");

            // Rebuilds the store shown by the launching screen, so that going back can reopen it
            // with the same extras. Missing numeric extras fall back to 0.
            stori = new StoreInfo();
            stori.Address = Intent.GetStringExtra("address");
            stori.Name = Intent.GetStringExtra("name");
            stori.Lat = Intent.GetDoubleExtra("lat", 0.0);
            stori.Lon = Intent.GetDoubleExtra("lon", 0.0);
            stori.KmString = Intent.GetStringExtra("distance");
            stori.Code = Intent.GetIntExtra("code", 0);
            stori.Ssid = Intent.GetStringExtra("ssid");
            stori.Category = Intent.GetStringExtra("category");
            // The boolean extras become StoreInfo's 1/0 flags, and a missing extra counts as
            // false.
            if (Intent.GetBooleanExtra("isFav", false) == true)
            {
                stori.SetFav(1);
            }
            else
            {
                stori.SetFav(0);
            }
            if (Intent.GetBooleanExtra("isOpen", false) == true)
            {
                stori.SetOpen(1);
            }
            else
            {
                stori.SetOpen(0);
            }
            stori.ImageURL = Intent.GetStringExtra("image");

            

            stores = FindViewById<RecyclerView>(Resource.Id.generalStoreList);
            cats = FindViewById<RecyclerView>(Resource.Id.generalCategoriesList);

            name = FindViewById<EditText>(Resource.Id.profile_user_name);
            surname = FindViewById<EditText>(Resource.Id.profile_user_surname);
            phoneText = FindViewById<EditText>(Resource.Id.profile_user_phone);
            addressText = FindViewById<EditText>(Resource.Id.profile_user_address);
            profileImage = FindViewById<ImageView>(Resource.Id.profile_user_image);
            connection = FindViewById<TextView>(Resource.Id.connection);
            dateText = FindViewById<TextView>(Resource.Id.editDate);

            // Each editable field hides the soft keyboard once it loses focus.
            name.FocusChange += (sender, args) => {
                if (!args.HasFocus)
                {
                    HideKeyboard(name);
                }
            };

            surname.FocusChange += (sender, args) => {
                if (!args.HasFocus)
                {
                    HideKeyboard(surname);
                }
            };

            phoneText.FocusChange += (sender, args) => {
                if (!args.HasFocus)
                {
                    HideKeyboard(phoneText);
                }
            };


            addressText.FocusChange += (sender, args) => {
                if (!args.HasFocus)
                {
                    HideKeyboard(addressText);
                }
            };

            // Each field keeps its text from just before a change, and the after-change handler
            // compares against it. An edit that leaves the text the same, such as replacing a
            // character with itself, therefore does not reveal the menu items.
            String namePrev = String.Empty;
            name.BeforeTextChanged += (b, e) =>
            {
                namePrev = name.Text;
            };

            name.AfterTextChanged += (b, e) =>
            {
                if (!namePrev.Equals(name.Text))
                {
                    // Only a real change reveals the items, and only while they are hidden, so
                    // further keystrokes don't keep replacing the action views.
                    if (!areOptionsShown)
                    {
                        ShowOption(Resource.Id.action_ok, Resource.Id.action_cancel);
                    }
                }
            };

            String surnamePrev = String.Empty;
            surname.BeforeTextChanged += (b, e) =>
            {
                surnamePrev = surname.Text;
            };

            surname.AfterTextChanged += (b, e) =>
            {
                if (!surnamePrev.Equals(surname.Text))
                {
                    if (!areOptionsShown)
                    {
                        ShowOption(Resource.Id.action_ok, Resource.Id.action_cancel);
                    }
                }
            };

            String phonePrev = String.Empty;
            phoneText.BeforeTextChanged += (b, e) =>
            {
                phonePrev = phoneText.Text;
            };

            phoneText.AfterTextChanged += (b, e) =>
            {
                if (!phonePrev.Equals(phoneText.Text))
                {
                    if (!areOptionsShown)
                    {
                        ShowOption(Resource.Id.action_ok, Resource.Id.action_cancel);
                    }
                }
            };

            String addressPrev = String.Empty;
            addressText.BeforeTextChanged += (b, e) =>
            {
                addressPrev = addressText.Text;
            };

            addressText.AfterTextChanged += (b, e) =>
            {
                if (!addressPrev.Equals(addressText.Text))
                {
                    if (!areOptionsShown)
                    {
                        ShowOption(Resource.Id.action_ok, Resource.Id.action_cancel);
                    }
                }
            };

            // The birthday field is a TextView filled by the date dialog rather than by typing,
            // yet its changes reveal the items the same way.
            String datePrev = String.Empty;
            dateText.BeforeTextChanged += (b, e) =>
            {
                datePrev = dateText.Text;
            };

            dateText.AfterTextChanged += (b, e) =>
            {
                if (!datePrev.Equals(dateText.Text))
                {
                    if (!areOptionsShown)
                    {
                        ShowOption(Resource.Id.action_ok, Resource.Id.action_cancel);
                    }
                }
            };

            // Tapping the connection banner fades it out over 1500 ms. When the fade ends, the
            // banner is hidden and this screen is restarted, which reloads all server data. Only
            // the categories and caller extras are passed on, so the restarted screen's stori
            // holds just default values.
            connection.Click += delegate
            {
                AlphaAnimation animation = new AlphaAnimation(1.0f, 0.0f);
                // FillAfter keeps the banner transparent after the animation until the end handler
                // sets Alpha and Gone.
                animation.FillAfter = true;
                animation.Duration = 1500;
                animation.Interpolator = new AccelerateDecelerateInterpolator();
                animation.AnimationEnd += (object v, Animation.AnimationEndEventArgs ev) => {
                    this.connection.Alpha = 0;
                    this.connection.Visibility = ViewStates.Gone;
                    Intent intent = new Intent(this, typeof(ProfileScreen));
                    intent.PutExtra("categories", caria);
                    intent.PutExtra("caller", caller);
                    StartActivity(intent);
                    this.Finish();
                };

                connection.StartAnimation(animation);
            };

            this.emailText = FindViewById<TextView>(Resource.Id.profile_user_email);

           

            // Opens a spinner-style DatePicker inside a dialog, and OK writes the chosen date as
            // dd-MM-yyyy.
            dateText.Click += delegate {

                var picker = new DatePicker(this);
                picker.CalendarViewShown = false;

                var builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                builder.SetView(picker);

                builder.SetPositiveButton("OK", delegate {
                    // DatePicker months count from 0, hence the +1. Picking 5 March 1990 gives
                    // DayOfMonth 5, Month 2 and the text "05-03-1990".
                    dateText.Text = picker.DayOfMonth.ToString("D2") + "-" + (picker.Month + 1).ToString("D2") + "-" + picker.Year ;
                });
                builder.SetNegativeButton(Resource.String.cancel_string, delegate { });
                builder.Show();
            };

            // Both lists scroll horizontally, and each RecyclerView needs its own layout manager
            // instance.
            LinearLayoutManager mLayoutManager = new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false);
            LinearLayoutManager cLayoutManager = new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false);

            stores.SetLayoutManager(mLayoutManager);
            cats.SetLayoutManager(cLayoutManager);

            storesList = new List<StoreInfo>();
             categoriesList = new List<CategoryInfo>();

             //---- Server Stuff ---//
            categoriesTotal = new List<CategoryInfo>();

            // Made before the online check: log-out and the photo use it on a screen opened offline too.
            executor = await AsyncExecutor.NewInstance();
            // When offline, all loading is skipped and the lists below get their adapters while
            // still empty.
            if (Utils.IsOnline(this))
            {
                //Show Progress Dialog
                ProgressDialog progressD = new ProgressDialog(this);
                progressD.SetMessage(Application.Context.Resources.GetString(Resource.String.wait_message));
                progressD.SetCancelable(false);
                progressD.Show();

                //---------- Get User Info ---------//
                // The names go into the hints, which save sends when a name field is left empty;
                // cancel restores the *Server copies.
                string user = await executor.GetProfileInfo(prefs1.GetString("token", "tokensjkdf"));
                // The executor reports failure with the string "error". Any other reply is parsed
                // as the profile JSON.
                if (!user.Equals("error"))
                {
                    UserInfo info = new UserInfo();
                    info.parse_user(JObject.Parse(user));
                    name.Hint = nameServer = info.Uname;
                    surname.Hint = surnameServer = info.Usurname;
                    phoneText.Text = phoneServer = info.Utelephone;
                    addressText.Text = addressServer = info.Uaddress;
                    emailText.Text = info.Email;
                    // A new user has no birthday yet: the field stays empty.
                    dateText.Text = dateServer = string.IsNullOrEmpty(info.Birthday) ? "" : DateTime.Parse(info.Birthday).ToString("dd-MM-yyyy");
                    // The photo is fetched by user id. DownloadUserImage keeps retrying until a
                    // download completes, so the screen waits here behind the progress dialog.
                    profileImage.SetImageBitmap(await DownloadUserImage(info.Id + ""));
                    // Filling the fields is no edit, so the menu is re-made with OK and cancel hidden.
                    InvalidateOptionsMenu();
                }

                //---------- Get User Favorite Categories ---------//
                string favCats = await executor.GetFavCats(prefs1.GetString("token", "tokensjkdf"));
                if (!favCats.Equals("error"))
                {
                    // Each entry of the "categories" array gives a code and a name. The icon URL
                    // is built from the code, so code 7 gives the category image base URL followed
                    // by "/7.png".
                    foreach (JToken c in JObject.Parse(favCats)["categories"])
                    {
                        CategoryInfo category = new CategoryInfo();
                        category.Code = (int)c["cat_id"];
                        category.Name = c["cat_name"].ToString();
                        category.Image = executor.GetCategoryImagesUrl() + "/" + category.Code + ".png";
                        categoriesList.Add(category);
                    }
                }

                //---------- Get User Favorite Stores ---------//
                string parsed = await executor.GetFavStores(prefs1.GetString("token", "tokensjkdf"));

                if (!parsed.Equals("error"))
                {
                    // The store JSON is parsed on a worker thread. storesList and the views are
                    // touched only inside RunOnUiThread, because views must not be changed off the
                    // UI thread.
                    await Task.Run(async () =>
                   {
                    

                       JObject jObject = JObject.Parse(parsed);
                       JArray jArray = (JArray)jObject["stores"];

                       foreach (JToken item in jArray)
                       {
                          
                           // Each array item is parsed again as its own object. A missing or
                           // mistyped numeric or boolean field makes its cast throw inside the
                           // task, and the exception is rethrown at the await.
                           jObject = JObject.Parse(item.ToString());
                           int code = (int)jObject["code"];
                           string name = (String)jObject["name"];
                           string tel = (String)jObject["telephone"];
                           string website = (String)jObject["website"];
                           // Street and number are joined with a comma: "Main St" and "12" give
                           // "Main St, 12". A missing number leaves a trailing ", ".
                           string address = (String)jObject["address"] + ", " + (String)jObject["number"];
                           string ssid = (String)jObject["ssid"];
                           double lat = (double)jObject["lat"];
                           double lon = (double)jObject["lon"];
                           bool isOpen = (bool)jObject["isOpen"];
                           bool isFav = (bool)jObject["isFav"];
                           string category = (string)jObject["category"];
                           string logoUrl = (string)jObject["logoURL"];
                           bool isActive = (bool)jObject["isActive"];

                           StoreInfo store = new StoreInfo();
                           store.Code = code;
                           store.Name = name;
                           store.Address = address;
                           store.Tel = tel;
                           store.WebsiteUrl = website;
                           store.ImageURL = logoUrl;
                           store.Ssid = ssid;
                           store.Lat = lat;
                           store.Lon = lon;
                           store.SetOpen(isOpen ? 1 : 0);
                           store.SetFav(isFav ? 1 : 0);
                           store.Category = category;
                           store.setActive(isActive ? 1:0);

                           RunOnUiThread(() =>
                           {
                               storesList.Add(store);
                               // Walks the category rows currently on screen and reads the
                               // TextView at child index 1 of each. For the first row whose text
                               // equals the store's category, the screen's stori takes that
                               // store's favourite flag.
                               for(int k = 0; k < cats.ChildCount; k++)
                               {
                                   LinearLayout ll = (LinearLayout)cats.GetChildAt(k);
                                   TextView type = (TextView)ll.GetChildAt(1);
                                   if (type.Text.Equals(store.Category))
                                    {
                                        this.stori.SetFav(isFav ? 1 : 0);
                                        break;
                                    }
                                    
                               }
                           });
                       }
                   });
                }
                else
                {
                    //some error while loading
                    Toast.MakeText(this, Resource.String.error_message, ToastLength.Short).Show();
                }

                // Dismissed once all three loads have finished, whether they succeeded or returned
                // "error".
                progressD.Dismiss();
            }

            // The adapters receive the lists as filled above, or empty when offline.
            ProfileScreenStoresAdapter mAdapter = new ProfileScreenStoresAdapter(this, storesList, this.caria);
            ProfileCatsAdapter cAdapter = new ProfileCatsAdapter(categoriesList);

            stores.SetAdapter(mAdapter);
            cats.SetAdapter(cAdapter);
            //---------------- DRAWER PART -------------//


            dLayout = FindViewById<Android.Support.V4.Widget.DrawerLayout>(Resource.Id.drawer_layout);
            mDrawerList = FindViewById<NavigationView>(Resource.Id.drawer);

            // Tapping the address field opens the place autocomplete overlay. Its result comes
            // back to OnActivityResult under request code 1000.
            this.addressText.Click += delegate{
                try
                {
                    var inten = new PlaceAutocomplete.IntentBuilder(PlaceAutocomplete.ModeOverlay)
                                        .Build(this);
                    StartActivityForResult(inten, 1000);
                }
                catch (GooglePlayServicesRepairableException e)
                {
                    Console.WriteLine(e.StackTrace);
                    Toast.MakeText(this, Resource.String.google_play_error, ToastLength.Short).Show();
                }
                catch (GooglePlayServicesNotAvailableException e)
                {
                    Console.WriteLine(e.StackTrace);
                    Toast.MakeText(this, Resource.String.google_play_error, ToastLength.Short).Show();
                }
            };




            // The toolbar becomes the action bar, and its home button shows the drawer icon.
            // OnOptionsItemSelected opens the drawer when that button is tapped.
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.drawer_toolbar);
            SetSupportActionBar(toolbar);
            var ab = SupportActionBar;
            ab.SetHomeAsUpIndicator(Resource.Drawable.ic_dehaze_white);
            ab.SetDisplayHomeAsUpEnabled(true);

            ab.Title = Application.Context.Resources.GetString(Resource.String.drawer_profile);

            mDrawerList.InflateHeaderView(Resource.Layout.DrawerHeader);

            // Drawer items are matched by their title text against string resources, so titles and
            // resources have to agree. A title that matches none of them is handled as logout.
            mDrawerList.NavigationItemSelected += async (sender, e) => {

                string title = e.MenuItem.TitleFormatted.ToString();

                if (title.Equals(Resources.GetString(Resource.String.drawer_mainPage)))
                {
                    //All stores

                    Intent intent1 = new Intent(this, typeof(TabController));
                    // TabController opens at tab index 0, 1, 2 or 3 for the main page, map, scan
                    // and list items.
                    intent1.PutExtra("selectedTab", 0);
                    intent1.PutExtra("categories", caria);
                    StartActivity(intent1);
                    Finish();
                }
                else if (title.Equals(Resources.GetString(Resource.String.drawer_mapTitle)))
                {
                    //map

                    Intent intent1 = new Intent(this, typeof(TabController));
                    intent1.PutExtra("selectedTab", 1);
                    intent1.PutExtra("categories", caria);
                    StartActivity(intent1);
                    Finish();
                }
                else if (title.Equals(Resources.GetString(Resource.String.drawer_scanTitle)))
                {
                    //scan

                    Intent intent1 = new Intent(this, typeof(TabController));
                    intent1.PutExtra("selectedTab", 2);
                    intent1.PutExtra("categories", caria);
                    StartActivity(intent1);
                    Finish();
                }
                else if (title.Equals(Resources.GetString(Resource.String.drawer_listTitle)))
                {
                    //list

                    Intent intent1 = new Intent(this, typeof(TabController));
                    intent1.PutExtra("selectedTab", 3);
                    intent1.PutExtra("categories", caria);
                    StartActivity(intent1);
                    Finish();
                }
                else if (title.Equals(Resources.GetString(Resource.String.drawer_profile)))
                {
                    // The profile item only closes the drawer, since this screen is already
                    // showing.
                    dLayout.CloseDrawers();
                }
                else if (title.Equals(Resources.GetString(Resource.String.drawer_settings)))
                {
                    Intent intent1 = new Intent(this, typeof(SettingsScreen));
                    intent1.PutExtra("categories", caria);
                    intent1.PutExtra("caller", "ProfileScreen");
                    StartActivity(intent1);
                    Finish();
                }
                else if (title.Equals(Resources.GetString(Resource.String.drawer_whatsnew)))
                {
                    // Sets the "tutorial" preference before opening the walkthrough.
                    ISharedPreferencesEditor editor = prefs1.Edit();
                    editor.PutBoolean("tutorial", true);
                    editor.Apply();
                    Intent intent1 = new Intent(this, typeof(WalkthroughScreen));
                    intent1.PutExtra("categories", caria);
                    intent1.PutExtra("caller", "ProfileScreen");
                    StartActivity(intent1);
                    Finish();
                }
                else
                {
                    //logout

                    ProgressDialog progressDialog = new ProgressDialog(this);
                    progressDialog.SetMessage(Application.Context.Resources.GetString(Resource.String.logout_wait_message));
                    progressDialog.SetCancelable(false);
                    progressDialog.Show();

                    // On success the token, email and pass entries are removed and the login
                    // screen replaces this one. On "error" the user stays here and sees a toast.
                    string parsedmessage = await executor.LogoutUser(prefs1.GetString("token", "dfgsdg"));

                    if (!parsedmessage.Equals("error"))
                    {
                        Intent intent1 = new Intent(this, typeof(LoginScreen));
                        ISharedPreferencesEditor editor = prefs1.Edit();
                        editor.Remove("token");
                        editor.Remove("email");
                        editor.Remove("pass");
                        editor.Apply();
                        StartActivity(intent1);
                        Finish();
                    }
                    else
                    {
                        Toast.MakeText(this, Resource.String.error_message, ToastLength.Short).Show();
                    }

                    progressDialog.Dismiss();
                }
            };

           

            // Once the drawer reports closed, CloseDrawers is called on it again.
            this.dLayout.DrawerClosed += (object sender, DrawerLayout.DrawerClosedEventArgs args) =>
            {
                var draw = sender as DrawerLayout;
                draw.CloseDrawers();
            };

            // Tapping the photo lets the user pick any image through a chooser, and the pick
            // returns under request code 5000.
            this.profileImage.Click += delegate {


                Intent imageIntent = new Intent();
                imageIntent.SetType("image/*");
                imageIntent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(
                    Intent.CreateChooser(imageIntent, "Select photo"),
                    5000);


            };
        }

        /// <summary>
        /// A new receiver is registered on every resume and unregistered in OnPause, so the
        /// registrations pair up while the screen is in the foreground.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            receiver = new ConnectionBroadcastReceiver(this.connection);
            this.RegisterReceiver(receiver, new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
        }

        protected override void OnPause()
        {
            this.UnregisterReceiver(receiver);
            base.OnPause();
        }

        /// <summary>
        /// Hides the soft keyboard using the window token of the given view. Any view in this
        /// window works, which is why the save and cancel handlers pass dateText.
        /// </summary>
        private void HideKeyboard(View view)
        {
            InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(view.WindowToken, 0);
        }

        /// <summary>
        /// Starts the banner fade first, whose end handler restarts this screen when the fade
        /// completes. Then caller picks the target: TabController on tab 0, this screen,
        /// SettingsScreen, or otherwise BusinessProfileScreen rebuilt from stori. A null caller
        /// throws on Equals and falls back to the default back behaviour.
        /// </summary>
        public override void OnBackPressed()
        {
           

            this.connection.PerformClick();

            try
            {
                if (caller.Equals("TabController"))
                {
                    Intent intent = new Intent(this, typeof(TabController));
                    intent.PutExtra("selectedTab", 0);
                    intent.PutExtra("categories", caria);
                    StartActivity(intent);
                    this.Finish();
                }
                else if (caller.Equals("ProfileScreen"))
                {
                    Intent intent = new Intent(this, typeof(ProfileScreen));
                    intent.PutExtra("selectedTab", 0);
                    intent.PutExtra("categories", caria);
                    StartActivity(intent);
                    this.Finish();
                }
                else if (caller.Equals("SettingsScreen"))
                {
                    Intent intent = new Intent(this, typeof(SettingsScreen));
                    intent.PutExtra("selectedTab", 0);
                    intent.PutExtra("categories", caria);
                    StartActivity(intent);
                    this.Finish();
                }
                else
                {
                    // Any other caller value reopens the store page with the extras this screen
                    // received, carrying the current favourite flag from stori.
                    Intent intent = new Intent(this, typeof(BusinessProfileScreen));
                    intent.PutExtra("categories", caria);
                    intent.PutExtra("lat", stori.Lat);
                    intent.PutExtra("lon", stori.Lon);
                    intent.PutExtra("name", stori.Name);
                    intent.PutExtra("distance", stori.KmString);
                    intent.PutExtra("address", stori.Address);
                    intent.PutExtra("ssid", stori.Ssid);
                    intent.PutExtra("image", stori.ImageURL);
                    intent.PutExtra("code", stori.Code);
                    intent.PutExtra("isOpen", stori.IsOpen);
                    intent.PutExtra("isFav",stori.IsFav);
                    intent.PutExtra("category", this.stori.Category);
                    StartActivity(intent);
                    this.Finish();
                }
            }
            catch(NullReferenceException)
            {
                base.OnBackPressed();
                this.Finish();
            }
        }

        /// <summary>
        /// Downloads the user's photo from the user image base URL followed by the code and
        /// "/1.jpg", so code "42" gives the base followed by "42/1.jpg". The loop repeats until one
        /// download finishes. A WebException is logged and triggers another attempt, while any
        /// other exception leaves the method.
        /// </summary>
        private async Task<Bitmap> DownloadUserImage(string code)
        {
            Bitmap result = null;
            bool flag = false;

            while (!flag)
            {
                try
                {

                    await Task.Run(async () => {

                        var http = new HttpClient();

                        string image_url = executor.GetUserImagesUrl() + code + "/1.jpg";
                        // string.Format leaves the URL unchanged unless it contains format
                        // placeholders.
                        var url = new System.Uri(string.Format(image_url, string.Empty));

                        var fileContents = await http.GetByteArrayAsync(url);
                        // DecodeByteArray returns null when the bytes are not a decodable image,
                        // and that null is what the method returns.
                        result = BitmapFactory.DecodeByteArray(fileContents, 0, fileContents.Length);
                        flag = true;

                    });
                }
                catch(System.Net.WebException e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                }
            }

            return result;

        }

        /// <summary>
        /// Shows the status message of a failed autocomplete request.
        /// </summary>
        private void OnError(Statuses status)
        {
            Toast.MakeText(this, status.StatusMessage, ToastLength.Short).Show();
        }

        private void OnPlaceSelected(IPlace place)
        {
            // Adding String.Empty turns a null formatted address into an empty string.
            addressText.Text = place.AddressFormatted + String.Empty;
        }

        /// <summary>
        /// Request 1000 is the address autocomplete and request 5000 is the photo pick. Because of
        /// the awaits, the base call at the end runs only after the upload and its toast have
        /// finished.
        /// </summary>
        protected async override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == 1000)
            {
                if(resultCode == Result.Ok)
                {
                    var place = PlaceAutocomplete.GetPlace(this, data);
                    OnPlaceSelected(place);
                }else if (data != null)
                {
                    // A cancel has no data and is ignored.
                    var status = PlaceAutocomplete.GetStatus(this, data);
                    OnError(status);
                }
            }
            else if (requestCode == 5000 && resultCode == Result.Ok)
            {
                // The picked URI is turned into a file path, then decoded scaled down to the
                // ImageView's current size.
                this.path = GetPathToImage(data.Data);

                var options = await BitmapUtils.GetBitmapOptionsOfImageAsync(path);
                int height = profileImage.Height;
                int width = profileImage.Width;
                Bitmap bmp = await BitmapUtils.LoadScaledDownBitmapForDisplayAsync(path, options, width, height);
                Log.Debug("Img Compr", String.Format("New Size= {0}x{1}", bmp.Width, bmp.Height));
                profileImage.SetImageBitmap(bmp);

                //Convert To File

                string temp = Android.Provider.MediaStore.Images.Media.InsertImage(this.ContentResolver, bmp, "DrareTorUserProfileImage", "Profile Image");

                Android.Net.Uri uri = Android.Net.Uri.Parse(temp);

                await Task.Run(() =>
                {
                    using (var myWebClient = new System.Net.WebClient())
                    {
                        myWebClient.Headers.Add("Content-Type", "binary/octet-stream");
                        myWebClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                        var file = GetPathToImage(uri);
                        // The file is sent as a POST with the token as a query parameter. The
                        // reply is only written to the console.
                        byte[] responseArray = myWebClient.UploadFile(executor.GetServicesUrl() + "mb.updateprofileimage.php/?token=" + prefs1.GetString("token", "dsgahasd") , "POST", file);
                        System.Console.WriteLine(System.Text.Encoding.UTF8.GetString(responseArray, 0, responseArray.Length));
                    }
                    }).ContinueWith((task) => {
                        // The continuation runs on the UI thread because of
                        // FromCurrentSynchronizationContext, which the toasts need. A failed
                        // upload throws, which faults the task and shows the error toast.
                        if (task.Status == TaskStatus.RanToCompletion && !task.IsFaulted)
                        {
                            //some message toast for success
                            Toast.MakeText(this, "Image Updated Successful", ToastLength.Long).Show();
                        }
                        else
                        {
                            Toast.MakeText(this, Resource.String.error, ToastLength.Short).Show();
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }

            

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Resolves a content URI to a file path in two queries. The first reads column 0 of the
        /// URI's first row as an id. The second looks that id up among external images and returns
        /// its data column, or null when that query returns no cursor.
        /// </summary>
        private string GetPathToImage(Android.Net.Uri contentURI)
        {
            string trimmedId = string.Empty;
            using (ICursor idCursor = this.ContentResolver.Query(contentURI, null, null, null, null))
            {
                idCursor.MoveToFirst();
                string fullId = idCursor.GetString(0);
                // Keeps the text after the last colon, so "image:123" gives "123". With no colon,
                // LastIndexOf returns -1 and the whole value is kept.
                trimmedId = fullId.Substring(fullId.LastIndexOf(":") + 1);
            }

            string path = null;
            string selection = "_id =? ";
            using (ICursor imageCursor = ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, null, selection, new string[] { trimmedId }, null))
            {
                if (imageCursor == null) return path;
                int columnIndex = imageCursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                imageCursor.MoveToFirst();
                path = imageCursor.GetString(columnIndex);
            }

            return path;
        }

        /// <summary>
        /// Runs at creation and again after each InvalidateOptionsMenu. Every rebuild hides OK and
        /// cancel, which is how save, cancel and the initial fill return the menu to its resting
        /// state.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            areOptionsShown = false;
            MenuInflater.Inflate(Resource.Menu.profile_options_menu, menu);
            this.menu = menu;
            this.HideOption(Resource.Id.action_ok, Resource.Id.action_cancel);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Hides and disables both items and gives each a fresh icon view. Setting areOptionsShown
        /// to false lets the next edit show them again.
        /// </summary>
        private void HideOption(int id1, int id2)
        {
            Animation startRotateAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.drop_down);
            ImageView menuIcon = new ImageView(this); // We need some image!
            menuIcon.SetImageResource(Resource.Drawable.ok_selector);
            ImageView menuIcon2 = new ImageView(this); // We need some image!
            menuIcon2.SetImageResource(Resource.Drawable.cancel_selector);
            menuIcon.StartAnimation(startRotateAnimation);
            menuIcon2.StartAnimation(startRotateAnimation);
            this.areOptionsShown = false;
            IMenuItem item = menu.FindItem(id1);
            IMenuItem item2 = menu.FindItem(id2);
            item.SetVisible(false);
            item2.SetVisible(false);

            item.SetActionView(menuIcon);
            item2.SetActionView(menuIcon2);
            item.SetEnabled(false);
            item2.SetEnabled(false);
        }

        /// <summary>
        /// Makes both items visible and enabled, each with a new icon view that carries the save or
        /// cancel handler. Because the icons are new on every call, handlers from earlier calls
        /// stay on discarded views and do not run twice.
        /// </summary>
        private void ShowOption(int id1, int id2)
        {
            Animation startRotateAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.drop_down);
            ImageView menuIcon = new ImageView(this); // We need some image!
            menuIcon.SetImageResource(Resource.Drawable.ok_selector);
            ImageView menuIcon2 = new ImageView(this); // We need some image!
            menuIcon2.SetImageResource(Resource.Drawable.cancel_selector);
            menuIcon.StartAnimation(startRotateAnimation);
            menuIcon2.StartAnimation(startRotateAnimation);
            this.areOptionsShown = true;
            IMenuItem item = menu.FindItem(id1);
            IMenuItem item2 = menu.FindItem(id2);
            item.SetVisible(true);
            item2.SetVisible(true);

            item.SetActionView(menuIcon);
            item2.SetActionView(menuIcon2);
            item.SetEnabled(true);
            item2.SetEnabled(true);



            menuIcon.Click += async delegate {

                if (Utils.IsOnline(this))
                {
                    ProgressDialog prg = new ProgressDialog(this);

                    //show progress dialog
                    prg.SetMessage(GetString(Resource.String.updateInfoTitle));
                    prg.SetCancelable(false);
                    prg.Show();

                    string f, l;
                    // An empty name or surname is sent as its hint, which holds the server value
                    // loaded in OnCreate.
                    if (name.Text.Length > 0)
                    {
                        f = name.Text;
                    }
                    else
                    {
                        f = name.Hint;
                    }

                    if (surname.Text.Length > 0)
                    {
                        l = surname.Text;
                    }
                    else
                    {
                        l = surname.Hint;
                    }

                    // A date in dd-MM-yyyy form is sent reversed as yyyy-MM-dd, because the parts
                    // are indexed 0 to 2. For example "05-03-1990" is sent as "1990-03-05"; an
                    // empty field is sent as an empty birthday.
                    var datelist = dateText.Text.Split('-');
                    string birthday = dateText.Text.Length == 0 ? "" : datelist[2] + "-" + datelist[1] + "-" + datelist[0];

                    //----------- Update server data -----//
                    string parsed = await executor.UpdateProfileInfo(prefs1.GetString("token", "dfsgsdfg"), f, l, phoneText.Text, addressText.Text, 21 + "", birthday);

                    // Success hides the items at once. Failure shows a toast, and the rebuild
                    // below hides them as well.
                    if (parsed.Equals("error"))
                    {
                        //some error
                        Toast.MakeText(this, Resource.String.user_stores_error, ToastLength.Short).Show();

                    }
                    else
                    {
                        HideOption(Resource.Id.action_ok, Resource.Id.action_cancel);
                    }

                    HideKeyboard(dateText);

                    // The menu is rebuilt after success or failure alike, so OK and cancel end up
                    // hidden either way.
                    InvalidateOptionsMenu();
                    prg.Dismiss();
                }
                else
                {
                    // When offline nothing is sent, and the items stay visible for another try.
                    Toast.MakeText(this, Resource.String.offlinedata, ToastLength.Short).Show();

                    HideKeyboard(dateText);
                }

            };

            // Name and surname get the server values as text rather than as hints. Setting the
            // fields fires the change handlers, but areOptionsShown is still true, so they do
            // nothing, and InvalidateOptionsMenu then hides the items.
            menuIcon2.Click += delegate {
                name.Text = nameServer;
                surname.Text = surnameServer;
                phoneText.Text = phoneServer;
                addressText.Text = addressServer;
                dateText.Text = dateServer;
                HideKeyboard(dateText);
                InvalidateOptionsMenu();
            };



        }

        /// <summary>
        /// The OK and cancel items forward to their action view's click, so tapping the item or its
        /// icon runs the same handler that ShowOption attached.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    // The home button opens the drawer from the start edge.
                    dLayout.OpenDrawer((int)GravityFlags.Start);
                    return true;
                default:
                    if(item.ItemId == Resource.Id.action_ok || item.ItemId == Resource.Id.action_cancel)
                    {
                        IMenuItem i = menu.FindItem(item.ItemId);
                        i.ActionView.PerformClick();
                        return true;
                    }
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
