/*
 * Holds one grid card's views and handles the taps on them. Both click handlers look up the
 * category through AdapterPosition in the list they captured. They change that CategoryInfo first
 * and then redraw from it, so the state survives when the cell is recycled and rebound. The
 * bookmark tap sends the new favourite value to the server through AsyncExecutor and updates the
 * model only after a reply other than "error". The icon tap only flips the local Picked flag.
 */
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.App;

namespace ValraLor.Droid
{
    public class CategoryViewHolderGrid : RecyclerView.ViewHolder
    {
		readonly ImageView icon;
		readonly ImageView picked;
		readonly Button bookmarked;
        readonly TextView title;

        public CategoryViewHolderGrid(View view, List<CategoryInfo> categories, ISharedPreferences prefs1, Activity contextaki) : base(view)
        {
			icon = view.FindViewById<ImageView>(Resource.Id.second_level_cat_icon);
            bookmarked = view.FindViewById<Button>(Resource.Id.second_level_bookmark_cat);
			title = view.FindViewById<TextView>(Resource.Id.second_level_cat_title);
            picked = view.FindViewById<ImageView>(Resource.Id.second_level_picked_cat);

			// When the device is offline, the tap does nothing and shows no message.
			bookmarked.Click += async (b, e) =>
			{
                if (Utils.IsOnline(contextaki))
                {
                    // The code after each await runs on the UI thread, as it updates views and shows
                    // toasts. The category is taken before the awaits, so a cell rebound meanwhile
                    // still changes the category that was tapped.
                    CategoryInfo category = categories[AdapterPosition];
                    AsyncExecutor executor = (await AsyncExecutor.NewInstance());

                    // The value sent is the opposite of the current state: 0 clears a favourite
                    // and 1 sets it.
                    if (category.IsFav)
                    {
                        string res = await executor.SetCategoryAsFavorite(category.Code,
                            prefs1.GetString("token", "grjer"), 0);

                        // Any reply except the exact string "error" counts as success. On success
                        // the model and the button alpha change together. On "error" neither
                        // changes and a toast is shown.
                        if (!res.Equals("error"))
                        {
                            category.SetFav(0);
                            SetBookmarked(category.IsFav);
                        }

                        else 
                        {
                            Toast.MakeText(contextaki, Resource.String.error_please_restart, ToastLength.Short).Show();
                        }
                    }

                    else
                    {
                        string res = await executor.SetCategoryAsFavorite(category.Code,
                            prefs1.GetString("token", "grjer"), 1);

                        if (!res.Equals("error"))
                        {
                            category.SetFav(1);
                            SetBookmarked(category.IsFav);
                        }

                        else
                        {
                            Toast.MakeText(contextaki, Resource.String.error_please_restart, ToastLength.Short).Show();
                        }   
                    }
                }
			};

			// Picking is local only: nothing is sent or saved here. Each tap flips the flag and
			// then shows or hides the overlay.
			icon.Click += (b, e) =>
			{
				if (categories[AdapterPosition].Picked)
				{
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

        public ImageView GetSetIcon()
        {
            return icon;
        }

		public void SetTitle(string title)
		{
			this.title.Text = title;
		}

		/// <summary>
		/// Gone, unlike Invisible, lets the overlay stop taking up layout space.
		/// </summary>
		public void SetPicked(bool isPicked)
		{
			if (isPicked)
			{
                picked.Visibility = ViewStates.Visible;
			}
            else 
            {
				picked.Visibility = ViewStates.Gone;
            }
		}

		/// <summary>
		/// Favourites show at full opacity. Other categories show the same button faded to 0.1.
		/// </summary>
		public void SetBookmarked(bool isFav)
		{
			if (isFav)
			{
                bookmarked.Alpha = 1F;
			}

			else 
			{
                bookmarked.Alpha = 0.1F;
			}
		}
	}
}
