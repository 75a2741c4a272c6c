/*
 * Feeds a store's offers into RecyclerView tiles inflated from offer_cell, each held by a
 * CustomViewHolder. Each bind sets the tile's icon and title from the OfferInfoDroid list. It then
 * hands the holder the offer, the activity, the store and the matching element of the raw JSON
 * array as a string.
 */
using System.Collections.Generic;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Koush;
using Newtonsoft.Json.Linq;

namespace ValraLor.Droid
{
    /// <summary>
    /// Offer tiles of a store's profile; each tile gets its offer's JSON so a tap opens OfferScreen.
    /// </summary>
    public class OffersAdapter : RecyclerView.Adapter
    {
        private readonly Activity context;
        private readonly StoreInfo store;
        private readonly List<OfferInfoDroid> offers;
        /// <summary>
        /// Indexed alongside offers, so it must hold at least as many elements, in the same order.
        /// </summary>
        private readonly JArray json;
        private readonly string caria;

        public OffersAdapter(Activity context, StoreInfo store, List<OfferInfoDroid> offers, JArray json, string caria)
        {
            this.context = context;
            this.store = store;
            this.offers = offers;
            this.json = json;
            this.caria = caria;
        }

        public override int ItemCount => offers.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            CustomViewHolder vh = holder as CustomViewHolder;
            UrlImageViewHelper.SetUrlDrawable(vh.GetSetIcon(), offers[position].ImageURL);
            vh.SetTitle(offers[position].Title);
            vh.SetOffer(offers[position], context, store, json[position].ToString());
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.offer_cell, parent, false);
            // caria is given to each holder once, at creation; it does not vary by position.
            return new CustomViewHolder(itemView, caria);
        }
    }
}
