using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Koush;
using Newtonsoft.Json.Linq;

namespace ValraLor.Droid
{
    /// <summary>
    /// One offer of a store, with its slot images and a play button. The offer and its store come
    /// in the extras CustomViewHolder puts.
    /// </summary>
    [Activity(Label = "OfferScreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class OfferScreen : AppCompatActivity
    {
        private int campaign;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.OfferScreen);
            campaign = Intent.GetIntExtra("campaign", 0);

            FindViewById<TextView>(Resource.Id.offerTitle).Text = Intent.GetStringExtra("title");
            FindViewById<TextView>(Resource.Id.offerDate).Text = Intent.GetStringExtra("date");
            FindViewById<TextView>(Resource.Id.offerDescription).Text = Intent.GetStringExtra("description");
            UrlImageViewHelper.SetUrlDrawable(FindViewById<ImageView>(Resource.Id.offerImage), Intent.GetStringExtra("url"));
            FindViewById<Button>(Resource.Id.playButton).Click += OnPlay;

            // Each slot image is added below the offer once downloaded; a failed one (null) is left out.
            LinearLayout slots = FindViewById<LinearLayout>(Resource.Id.offerSlots);
            foreach (JToken slot in JArray.Parse(Intent.GetStringExtra("offers")))
            {
                byte[] image = await ValraLor.ImageDownloader.DownloadPromoImage(campaign, slot.ToString());
                if (image != null)
                {
                    ImageView view = (ImageView)LayoutInflater.Inflate(Resource.Layout.slot_image, slots, false);
                    view.SetImageBitmap(BitmapFactory.DecodeByteArray(image, 0, image.Length));
                    slots.AddView(view);
                }
            }
        }

        /// <summary>
        /// One play: a win shows the prize and its code, which now stands among the pending prizes.
        /// </summary>
        private async void OnPlay(object sender, System.EventArgs e)
        {
            if (!Utils.IsOnline(this))
            {
                Toast.MakeText(this, Resource.String.noconn, ToastLength.Short).Show();
                return;
            }
            var progress = new ProgressDialog(this);
            progress.SetMessage(Resources.GetString(Resource.String.checking));
            progress.SetCancelable(false);
            progress.Show();
            AsyncExecutor executor = await AsyncExecutor.NewInstance();
            ISharedPreferences prefs1 = GetSharedPreferences("draretordroid", FileCreationMode.Private);
            string result = await executor.GetWinningOffer(prefs1.GetString("token", "dfgsd"), campaign.ToString());
            progress.Dismiss();
            if (result.Equals("error"))
            {
                Toast.MakeText(this, Resource.String.error, ToastLength.Short).Show();
                return;
            }
            JObject j = JObject.Parse(result);
            var alert = new Android.Support.V7.App.AlertDialog.Builder(this);
            if ((int?)j["won"] == 1)
            {
                alert.SetTitle(Resource.String.offer_won);
                alert.SetMessage(j["rew_name"] + "\n" + Resources.GetString(Resource.String.codeString) + ": " + j["gift_code"]);
            }
            else
            {
                alert.SetTitle(Resource.String.offer_lost);
                alert.SetMessage(Resource.String.offer_lost_message);
            }
            alert.SetPositiveButton("OK", (s, a) => { });
            alert.Show();
        }

        /// <summary>
        /// BusinessProfileScreen finished itself when it opened this one, so back reopens it with
        /// the store's extras and the categories.
        /// </summary>
        public override void OnBackPressed()
        {
            Intent intent = new Intent(this, typeof(BusinessProfileScreen));
            intent.PutExtras(Intent);
            StartActivity(intent);
            Finish();
        }
    }
}
