using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Koush;

namespace ValraLor.Droid
{
    /// <summary>
    /// The user's favourite categories on the profile. Each cell is a LinearLayout whose first
    /// child is the icon and second the name, as ProfileScreen reads it.
    /// </summary>
    public class ProfileCatsAdapter : RecyclerView.Adapter
    {
        private readonly List<CategoryInfo> categories;

        public ProfileCatsAdapter(List<CategoryInfo> categories)
        {
            this.categories = categories;
        }

        public override int ItemCount => categories.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            LinearLayout cell = (LinearLayout)holder.ItemView;
            UrlImageViewHelper.SetUrlDrawable((ImageView)cell.GetChildAt(0), categories[position].Image);
            ((TextView)cell.GetChildAt(1)).Text = categories[position].Name;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new RowViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.profile_cat_cell, parent, false));
        }
    }
}
