/*
 * Feeds a list of categories to a RecyclerView. Each row is a CategoryViewHolderList built with
 * the list, the private preferences and the activity. Binding loads the row's icon from the
 * category's Image URL and sets its title, bookmarked and picked states.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Koush;
using Newtonsoft.Json;
using Refractored.Controls;
using Splat;
using Android.Support.V7.Widget;
using Android.Views;
using Android.App;

namespace ValraLor.Droid
{
    public class ItemCategoryAdapter : RecyclerView.Adapter
    {
        Activity context;
        private ISharedPreferences prefs1;
        List<CategoryInfo> categories;

        public ItemCategoryAdapter(Activity context, List<CategoryInfo> categories)
        {

            this.categories = categories;
            this.context = context;
            this.prefs1 = context.GetSharedPreferences("draretordroid", FileCreationMode.Private);
        }

        /// <summary>
        /// Reads the list live, so changes to it show only after the adapter is notified.
        /// </summary>
        public override int ItemCount { get { return categories.Count; } }


        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // holder must come from OnCreateViewHolder, because the as-cast yields null for any
            // other type.
            CategoryViewHolderList vh = holder as CategoryViewHolderList;
            UrlImageViewHelper.SetUrlDrawable(vh.GetSetIcon(), categories[position].Image);
            vh.SetTitle(categories[position].Name);
            vh.SetBookmarked(categories[position].IsFav);
            vh.SetPicked(categories[position].Picked);

        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            // Inflating against parent without attaching gives the row the parent's layout params,
            // and RecyclerView attaches it later.
            View itemView = LayoutInflater.From(parent.Context).
                   Inflate(Resource.Layout.fav_category_listview, parent, false);

            CategoryViewHolderList vh = new CategoryViewHolderList(itemView, categories, prefs1, context);
            return vh;
        }




    }


}
