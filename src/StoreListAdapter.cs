/*
 * Feeds a RecyclerView with store rows from a list held by reference, so the item count follows
 * that list. It opens the private preferences file once and passes that list, those preferences,
 * the activity and the caria string into every holder it creates. The holders' tap handlers index
 * into that same list, read the token from the preferences and forward caria.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Koush;

using Android.Support.V7.App;
using Android.Support.V7.Widget;

namespace ValraLor.Droid
{
    public class StoreListAdapter : RecyclerView.Adapter
    {
        private readonly List<StoreInfo> stores;
        private readonly Activity contextaki;
        private readonly ISharedPreferences prefs1;
        private readonly string caria;

        public StoreListAdapter(Activity contextaki, List<StoreInfo> stores, string caria )
        {
            this.stores = stores;
            this.contextaki = contextaki;
            // Opened once here so all holders share one preferences object instead of each opening
            // it.
            this.prefs1 = contextaki.GetSharedPreferences("draretordroid", FileCreationMode.Private);
            this.caria = caria;

        }

        public override int ItemCount => stores.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Every holder comes from OnCreateViewHolder below, so the as-cast yields a
            // StoreViewHolder.
            StoreViewHolder vh = holder as StoreViewHolder;

            // UrlImageViewHelper fetches the image from the URL and sets it on the view.
            UrlImageViewHelper.SetUrlDrawable(vh.GetSetIcon(), this.stores[position].ImageURL);
            vh.SetTitle(this.stores[position].Name);
            vh.SetAddress(this.stores[position].Address);
            vh.SetBookmarked(this.stores[position].IsFav);
            vh.SetDistance(this.stores[position].KmString);
            vh.SetOpen(this.stores[position].IsOpen);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because the RecyclerView attaches item views itself.
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.allstore, parent, false);

            StoreViewHolder vh = new StoreViewHolder(itemView, this.stores, this.prefs1, this.contextaki, this.caria);
            return vh;
        }
    }

    
}
