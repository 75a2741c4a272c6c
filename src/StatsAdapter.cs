using System.Collections.Generic;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Koush;

namespace ValraLor.Droid
{
    /// <summary>
    /// Prize cards of one of the won, pending and denied lists.
    /// </summary>
    public class StatsAdapter : RecyclerView.Adapter
    {
        private readonly List<OfferInfoDroid> prizes;
        private readonly Activity context;

        public StatsAdapter(List<OfferInfoDroid> prizes, Activity context)
        {
            this.prizes = prizes;
            this.context = context;
        }

        public override int ItemCount => prizes.Count;

        /// <summary>
        /// The consumed line shows the prize's state when it has one (expired), else its expiry date.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            StatsViewHolder vh = holder as StatsViewHolder;
            OfferInfoDroid prize = prizes[position];
            UrlImageViewHelper.SetUrlDrawable(vh.GetSetIcon(), prize.ImageURL);
            vh.SetTitle(prize.Name);
            vh.SetGiftCode(prize.Ammount);
            vh.SetDatePlayed(prize.Picked.ToString("dd-MM-yyyy"));
            vh.SetDateConsumed(string.IsNullOrEmpty(prize.StateString) ? prize.Expiration.ToString("dd-MM-yyyy") : prize.StateString);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.stats_cell, parent, false);
            return new StatsViewHolder(itemView, context);
        }
    }
}
