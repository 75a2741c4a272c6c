/*
 * Binds a list of NotificationInfo to RecyclerView rows inflated from notification_cell. Rows use
 * the plain RowViewHolder, so each bind finds its four views through ItemView. The list passed to
 * the constructor is the one counted and indexed.
 */
using System.Collections.Generic;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Koush;

namespace ValraLor.Droid
{
    /// <summary>
    /// Notification rows: message, store, date and store icon; a read one is faded.
    /// </summary>
    public class NotificationsAdapter : RecyclerView.Adapter
    {
        private readonly List<NotificationInfo> nots;

        public NotificationsAdapter(Activity context, List<NotificationInfo> nots, string caria)
        {
            this.nots = nots;
        }

        public override int ItemCount => nots.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            View row = holder.ItemView;
            NotificationInfo not = nots[position];
            row.FindViewById<TextView>(Resource.Id.notText).Text = not.Text;
            row.FindViewById<TextView>(Resource.Id.notStore).Text = not.StoreName;
            row.FindViewById<TextView>(Resource.Id.notDate).Text = not.Date;
            UrlImageViewHelper.SetUrlDrawable(row.FindViewById<ImageView>(Resource.Id.notIcon), not.StoreUrl);
            // Alpha is set on every bind, both ways, so a recycled faded row returns to full
            // opacity when it shows an unread item.
            row.Alpha = not.Read ? 0.5f : 1f;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new RowViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.notification_cell, parent, false));
        }
    }
}
