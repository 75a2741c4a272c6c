/*
 * Binds one category row in a RecyclerView list and keeps the shared category list in step with
 * taps on it. The constructor looks up the row's views and wires two handlers that read the
 * category at the holder's current AdapterPosition. Tapping the favorite button asks the server
 * through AsyncExecutor to set or clear the favorite flag, and only on a reply other than "error"
 * does it update the category and brighten or dim the button. Tapping the row toggles Picked and
 * swaps the tick image. SetTitle, SetPicked, SetBookmarked and GetSetIcon fill the row's views.
 */
using System;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace ValraLor.Droid
{
    public class CategoryViewHolderList : RecyclerView.ViewHolder
    {
        readonly ImageView icon;
        readonly ImageView picked;
        readonly Button bookmarked;
        readonly TextView title;


        /// <summary>
        /// categories must be the same list the rows are bound from, because both handlers index it
        /// with AdapterPosition; prefs1 supplies the stored token, and contextaki is used for the
        /// online check and the toasts.
        /// </summary>
        public CategoryViewHolderList(View view, List<CategoryInfo> categories, ISharedPreferences prefs1, Activity contextaki) : base(view)
        {
            icon = view.FindViewById<ImageView>(Resource.Id.icon);
            bookmarked = view.FindViewById<Button>(Resource.Id.favorite);
            title = view.FindViewById<TextView>(Resource.Id.title);
            picked = view.FindViewById<ImageView>(Resource.Id.picked);

            bookmarked.Click += async delegate
            {
                // When the device is offline, a tap does nothing and shows no message.
                if (Utils.IsOnline(contextaki))
                {
                    // The category is taken before the awaits, so a row rebound or removed
                    // meanwhile still changes the category that was tapped.
                    CategoryInfo category = categories[AdapterPosition];
                    var executor = await AsyncExecutor.NewInstance();

                    // The request sends the opposite of the current state, 0 to clear and 1 to
                    // set, and the local flag changes only after the reply, so a failed call
                    // leaves the button as it was.
                    if (category.IsFav)
                    {
                        String response = await executor.SetCategoryAsFavorite(category.Code, prefs1.GetString("token","grjer"), 0);

                        if (!response.Equals("error"))
                        {
                            category.SetFav(0);
                            SetBookmarked(category.IsFav);
                        }
                        else
                        {
                            Toast.MakeText(contextaki, Resource.String.error, ToastLength.Short).Show();
                        }
                    }
                    else
                    {
                        String response = await executor.SetCategoryAsFavorite(category.Code, prefs1.GetString("token", "grjer"), 1);

                        if (!response.Equals("error"))
                        {
                            category.SetFav(1);
                            SetBookmarked(category.IsFav);
                        }
                        else
                        {
                            Toast.MakeText(contextaki, Resource.String.error, ToastLength.Short).Show();
                        }
                    }
                }
            };

            // Picked changes only in memory here; no request is sent.
            view.Click += delegate
            {
                if (categories[AdapterPosition].Picked) {
                    categories[AdapterPosition].Picked = false;
                    SetPicked(categories[AdapterPosition].Picked);
                }
                else
                {
                    categories[AdapterPosition].Picked = true;
                    SetPicked(categories[AdapterPosition].Picked);
                }
            };

        }

        public ImageView GetSetIcon () {
            return icon;
        }

        public void SetTitle(string title)
        {
            this.title.Text = title;
        }

        public void SetPicked(bool isPicked) {

            if (isPicked) {
                picked.SetImageResource(Resource.Mipmap.selected);
            } else
            {
                picked.SetImageResource(Resource.Mipmap.unselected);
            }
        }


        /// <summary>
        /// A category that is not a favorite keeps its button visible at 10% opacity rather than
        /// hidden, so it can still be tapped.
        /// </summary>
        public void SetBookmarked(bool isFav)
        {
            if (isFav) {
                bookmarked.Alpha = 1;
            } else
            {
                bookmarked.Alpha = 0.1f;
            }
        }
        
    }
}
