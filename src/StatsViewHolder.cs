/*
 * Binds one statistics row: the constructor caches the row's views and listens for taps on its
 * container, and the setters write each value into its text view after a localized label and a
 * colon. On a tap, the row opens an AlertDialog built from a separate layout. The dialog copies
 * the row's current title, drawable and formatted texts rather than the raw values, so the setters
 * and the image load must have run before a tap to show anything. The same context supplies both
 * the label strings and the dialog.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Text.Method;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

namespace ValraLor.Droid
{
    public class StatsViewHolder : RecyclerView.ViewHolder,View.IOnClickListener
    {
        private ImageView image;
        private TextView title;
        private TextView giftCode;
        private TextView played;
        private TextView consumed;
        private RelativeLayout container;
        private Context contextaki;


        /// <summary>
        /// The row layout must contain every id looked up here. Only the container gets this holder
        /// as its click listener, so OnClick fires for taps on that layout.
        /// </summary>
        public StatsViewHolder(View view,Context contextaki) : base(view)
        {

            // Locate and cache view references:
            image = view.FindViewById<ImageView>(Resource.Id.dealImageView);
            container = view.FindViewById<RelativeLayout>(Resource.Id.containerLay);
            title = view.FindViewById<TextView>(Resource.Id.titleLabelCell);
            giftCode = view.FindViewById<TextView>(Resource.Id.code);
            played = view.FindViewById<TextView>(Resource.Id.datePlayed);
            consumed = view.FindViewById<TextView>(Resource.Id.dateConsumed);
            this.contextaki = contextaki;
            container.SetOnClickListener(this);

        }

        public void SetTitle(string title)
        {
            this.title.Text = title;
        }

        /// <summary>
        /// Exposes the image view so the caller can load a picture into it; OnClick later reuses
        /// whatever drawable it holds at that moment.
        /// </summary>
        public ImageView GetSetIcon()
        {
            return image;
        }

        public void SetGiftCode(string code)
        {
            // Example: if the label resource reads "Code" and code is "X1", the view shows "Code:
            // X1".
            giftCode.Text = this.contextaki.Resources.GetString(Resource.String.codeString)+": "+code;
        }

        public void SetDatePlayed(string date)
        {
            played.Text = this.contextaki.Resources.GetString(Resource.String.stats_name_played) +": "+date;
        }

        public void SetDateConsumed(string date)
        {
            consumed.Text = this.contextaki.Resources.GetString(Resource.String.stats_name_consumed) +": "+date;
        }

        /// <summary>
        /// Every value is read back from the row's views, so the dialog shows the same
        /// label-prefixed text as the row.
        /// </summary>
        public void OnClick(View v)
        {
            var dialog = new AlertDialog.Builder(contextaki);
            LayoutInflater layoutInflater = LayoutInflater.FromContext(contextaki);
            // Inflated with a null root because the dialog supplies the parent once SetView
            // attaches it.
            View view = layoutInflater.Inflate(Resource.Layout.CodeDialogCell, null);
            dialog.SetView(view);
            dialog.SetTitle(this.title.Text);
            ImageView dialogImage = view.FindViewById<ImageView>(Resource.Id.dialog_dealImageView);
            // Shares the row's current Drawable instance instead of loading the image again.
            dialogImage.SetImageDrawable(this.image.Drawable);
            TextView dialogGiftCode = view.FindViewById<TextView>(Resource.Id.dialog_code);
            dialogGiftCode.Text = this.giftCode.Text;
            TextView dialogPlayed = view.FindViewById<TextView>(Resource.Id.dialog_datePlayed);
            dialogPlayed.Text = this.played.Text;
            TextView dialogConsumed = view.FindViewById<TextView>(Resource.Id.dialog_dateConsumed);
            dialogConsumed.Text = this.consumed.Text;

            dialog.SetPositiveButton("OK", (sender, args) => {
                dialog.Dispose();
            });
            dialog.Show();
        }
    }
}
