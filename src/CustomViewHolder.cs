/*
 * Holds one offer row and, when the row is tapped, opens OfferScreen with the store, campaign and
 * offer details attached through SetOffer. The constructor registers the holder itself as the
 * row's click listener. SetOffer must have been called for the row before any tap, because OnClick
 * reads all four values it stores. The caria string given at construction is forwarded unchanged
 * as the "categories" extra.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json.Linq;

namespace ValraLor.Droid
{
    public class CustomViewHolder : RecyclerView.ViewHolder, View.IOnClickListener
    {
        ImageView icon;
        TextView title;
        private OfferInfoDroid offer;
        private Activity context;
        private String caria;
        string campaign;
        StoreInfo store;

        public CustomViewHolder(View view, string caria) : base(view)
        {
            view.SetOnClickListener(this);
            icon = view.FindViewById<ImageView>(Resource.Id.pImage);
            title = view.FindViewById<TextView>(Resource.Id.title);
            this.caria = caria;

        }

        public void OnClick(View v)
        {
            // campaign is JSON text: offer_id is parsed into the int "campaign" extra, and
            // campaign_slots is passed on as raw JSON text under "offers".
            JObject jObject = JObject.Parse(campaign);
            int campaignID = int.Parse(jObject["offer_id"].ToString());
            Intent intent = new Intent(context, typeof(OfferScreen));
            intent.PutExtra("lat", store.Lat);
            intent.PutExtra("lon", store.Lon);
            intent.PutExtra("name", store.Name);
            intent.PutExtra("distance", store.KmString);
            intent.PutExtra("address",store.Address);
            intent.PutExtra("ssid",store.Ssid);
            intent.PutExtra("campaign",campaignID);
            intent.PutExtra("offers",jObject["campaign_slots"].ToString());
            intent.PutExtra("image",store.ImageURL);
            intent.PutExtra("code",store.Code);
            intent.PutExtra("isOpen",store.IsOpen);
            intent.PutExtra("isFav",store.IsFav);
            intent.PutExtra("category",store.Category);

            intent.PutExtra("title", offer.Title);
            intent.PutExtra("date", offer.EndingDate);
            intent.PutExtra("description", offer.Description);
            intent.PutExtra("url", offer.ImageURL);
            intent.PutExtra("categories", caria);

            // The current activity is finished after the launch, so going back from OfferScreen
            // does not return here.
            context.StartActivity(intent);
            context.Finish();


        }

         public ImageView GetSetIcon () {
            return icon;
        }

        /// <summary>
        /// Each call overwrites the previous values, so a recycled holder opens whichever offer was
        /// set last.
        /// </summary>
        public void SetOffer(OfferInfoDroid offer, Activity contextaki, StoreInfo store, String campaign)
        {
            this.offer = offer;
            context = contextaki;
            this.store = store;
            this.campaign = campaign;
        }

        public void SetTitle(String title1)
        {
            this.title.Text = title1;
        }
    }
}
