/*
 * Shows categories as a grid of square cards. Each card is bound from the shared category list: an
 * icon loaded from a URL, the name, the favourite state and the picked state. The adapter opens
 * one preferences store and hands it, the same list and the activity to every view holder it
 * creates. Because of this, taps on a card change the same CategoryInfo objects that later binds
 * read back.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Koush;
using Android.Util;
using Android.App;
using Android.Content;
using Android.Widget;

namespace ValraLor.Droid
{
    public class CategoryGridAdapter : RecyclerView.Adapter
    {
        private readonly List<CategoryInfo> categories;
        private readonly Activity context;
        private readonly ISharedPreferences prefs1;


        /// <summary>
        /// Preferences are opened once per adapter. Every holder reuses this instance to read the
        /// token.
        /// </summary>
        public CategoryGridAdapter(List<CategoryInfo> categories, Activity context)
        {
            this.categories = categories;
            this.context = context;
            prefs1 = Application.Context.GetSharedPreferences("draretordroid", FileCreationMode.Private);
        }

        public override int ItemCount => categories.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
			// The cast assumes that every holder came from OnCreateViewHolder below.
			CategoryViewHolderGrid vh = holder as CategoryViewHolderGrid;
            UrlImageViewHelper.SetUrlDrawable(vh.GetSetIcon(), categories[position].Image);
			vh.SetTitle(categories[position].Name);
            vh.SetBookmarked(categories[position].IsFav);
            vh.SetPicked(categories[position].Picked);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View categoryView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.card_view_grid, parent, false);
			var metrics = context.Resources.DisplayMetrics;
			// 65/130 of the screen width gives a square cell half the width wide. With integer
			// maths, a width of 1080 gives 70200/130 = 540 px, and a width of 1081 gives 70265/130
			// = 540 px.
			AbsListView.LayoutParams layoutParams = new AbsListView.LayoutParams(65 * metrics.WidthPixels / 130, 65 * metrics.WidthPixels / 130);
            categoryView.LayoutParameters = layoutParams;
			CategoryViewHolderGrid vh = new CategoryViewHolderGrid(categoryView, categories, prefs1, context);
            
            return vh;
        }
    }
}
