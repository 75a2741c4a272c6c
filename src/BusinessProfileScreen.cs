/*
 * Shows one store's details from the launching intent's extras, then fetches and lists that
 * store's offers. OnCreate fills the header at once from ReadStore. Only when the device is online
 * does it await the offers request, sending the saved session token. It builds OfferInfoDroid
 * items from the reply's "offers" array. The same JArray goes to OffersAdapter beside the parsed
 * list, so index i in both refers to the same offer. The "categories" extra is kept in caria and
 * passed forward to the adapter and back to TabController.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Widget;
using Koush;
using Newtonsoft.Json.Linq;

namespace ValraLor.Droid
{
    /// <summary>
    /// A store's profile and its offers. The store comes in the extras StoreViewHolder puts.
    /// </summary>
    [Activity(Label = "BusinessProfileScreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class BusinessProfileScreen : AppCompatActivity
    {
        private StoreInfo store;
        /// <summary>
        /// Raw "categories" extra, carried unchanged to OffersAdapter and to TabController on back;
        /// it is null when the launching intent lacks it.
        /// </summary>
        private string caria;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.BusinessProfileScreen);
            caria = Intent.GetStringExtra("categories");
            // ReadStore must run before any view is filled, since every header field below reads
            // the StoreInfo it returns.
            store = ReadStore(Intent);

            UrlImageViewHelper.SetUrlDrawable(FindViewById<ImageView>(Resource.Id.storeIcon), store.ImageURL);
            FindViewById<TextView>(Resource.Id.storeName).Text = store.Name;
            FindViewById<TextView>(Resource.Id.storeAddress).Text = store.Address;
            FindViewById<TextView>(Resource.Id.storeDistance).Text = store.KmString;
            FindViewById<TextView>(Resource.Id.storeCategory).Text = store.Category;
            TextView open = FindViewById<TextView>(Resource.Id.storeOpen);
            // IsOpen comes from the "isOpen" extra through SetOpen, so a missing extra shows the
            // closed text in red.
            open.SetText(store.IsOpen ? Resource.String.store_open : Resource.String.store_closed);
            open.SetTextColor(store.IsOpen ? Color.DarkGreen : Color.Red);

            RecyclerView offersList = FindViewById<RecyclerView>(Resource.Id.offersList);
            offersList.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            // Going offline stops here: the header stays filled, but the list never gets an
            // adapter and stays empty.
            if (!Utils.IsOnline(this))
            {
                Toast.MakeText(this, Resource.String.noconn, ToastLength.Short).Show();
                return;
            }
            AsyncExecutor executor = await AsyncExecutor.NewInstance();
            ISharedPreferences prefs1 = GetSharedPreferences("draretordroid", FileCreationMode.Private);
            // A missing "token" preference sends the default string instead of failing; the store
            // is identified by its integer "code" extra, which is 0 when absent.
            string result = await executor.GetStoreOffers(prefs1.GetString("token", "dfgsd"), store.Code);
            // The literal "error" marks failure here; any other reply is parsed as JSON that must
            // hold an "offers" array.
            if (result.Equals("error"))
            {
                Toast.MakeText(this, Resource.String.error, ToastLength.Short).Show();
                return;
            }
            JArray json = (JArray)JObject.Parse(result)["offers"];
            List<OfferInfoDroid> offers = new List<OfferInfoDroid>();
            foreach (JToken o in json)
            {
                OfferInfoDroid offer = new OfferInfoDroid();
                offer.Title = o["title"].ToString();
                offer.Description = o["description"].ToString();
                offer.EndingDate = o["end_date"].ToString();
                offer.ImageURL = o["image"].ToString();
                offers.Add(offer);
            }
            // offers and json are built in the same order from the same array, so OffersAdapter
            // can pair offers[i] with json[i].
            offersList.SetAdapter(new OffersAdapter(this, store, offers, json, caria));
        }

        /// <summary>
        /// The list finished itself when it opened this screen, so back opens the main screen.
        /// </summary>
        public override void OnBackPressed()
        {
            Intent intent = new Intent(this, typeof(TabController));
            intent.PutExtra("categories", caria);
            StartActivity(intent);
            Finish();
        }

        /// <summary>
        /// The store named by the extras StoreViewHolder puts.
        /// </summary>
        public static StoreInfo ReadStore(Intent intent)
        {
            // Absent extras fall back: coordinates and code to 0, open and favourite to false
            // (stored as 0), and strings to null.
            StoreInfo stori = new StoreInfo();
            stori.Lat = intent.GetDoubleExtra("lat", 0);
            stori.Lon = intent.GetDoubleExtra("lon", 0);
            stori.Name = intent.GetStringExtra("name");
            stori.KmString = intent.GetStringExtra("distance");
            stori.Address = intent.GetStringExtra("address");
            stori.Ssid = intent.GetStringExtra("ssid");
            stori.ImageURL = intent.GetStringExtra("image");
            stori.Code = intent.GetIntExtra("code", 0);
            stori.SetOpen(intent.GetBooleanExtra("isOpen", false) ? 1 : 0);
            stori.SetFav(intent.GetBooleanExtra("isFav", false) ? 1 : 0);
            stori.Category = intent.GetStringExtra("category");
            return stori;
        }
    }
}
