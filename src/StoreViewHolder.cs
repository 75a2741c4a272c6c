/*
 * Shows one store row and handles its two tap actions. Tapping the bookmark icon while online asks
 * AsyncExecutor to set the store's favorite flag to the opposite of its current value. Only a
 * reply other than "error" updates the StoreInfo and the icon; an "error" reply shows a toast
 * instead. Tapping the row starts BusinessProfileScreen with the store's fields as extras and
 * finishes the current activity. Both handlers find the store through AdapterPosition in the list
 * the adapter shares, so that list must match what the adapter displays. The adapter calls the
 * setters on each bind.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.App;
using System.Collections.Generic;
using Koush;

namespace ValraLor.Droid
{
    public class StoreViewHolder : RecyclerView.ViewHolder
    {
        private ImageView image;
        private ImageView bookmarked;
        private TextView title;
        private TextView address;
        private TextView distance;
        private TextView open;

        /// <summary>
        /// Replaced by a new instance on every bookmark tap.
        /// </summary>
        private AsyncExecutor executor;

        public StoreViewHolder(View view, List<StoreInfo> stores, ISharedPreferences prefs1,Activity contextaki, string caria) : base(view)
        {
            // Locate and cache view references:
            image = view.FindViewById<ImageView>(Resource.Id.teamImageView);
            bookmarked = view.FindViewById<ImageView>(Resource.Id.bookmark);
            title = view.FindViewById<TextView>(Resource.Id.titleLabelCell);
            address = view.FindViewById<TextView>(Resource.Id.address);
            distance = view.FindViewById<TextView>(Resource.Id.distance);
            open = view.FindViewById<TextView>(Resource.Id.open);

             // The handlers are attached once, when the holder is built, and stay attached when
             // the holder is rebound to another row. That is why they read AdapterPosition at tap
             // time instead of capturing a store.
             bookmarked.Click += async (b, e) =>  {      
                // When offline, the tap does nothing: no request and no toast.
                if (Utils.IsOnline(contextaki)) {
                        // The store is taken before the awaits, so a list that changes while a
                        // request is pending still has the tapped store changed.
                        StoreInfo store = stores[AdapterPosition];
                        this.executor = await AsyncExecutor.NewInstance();
                        // The flag sent is the inverse of the current state. Example: a favorite
                        // store sends 0 and, on success, SetFav(0) fades the icon.
                        if (store.IsFav)
                        {
                            string response = await executor.SetStoreAsFavorite(store.Code, prefs1.GetString("token", "grjer"), 0);
                            // Only the exact string "error" counts as failure; any other reply is
                            // taken as success.
                            if (!response.Equals("error")) {
                                store.SetFav(0);
                                // Redraws from the store's updated flag so the icon matches the
                                // model.
                                SetBookmarked(store.IsFav);
                            } else
                            {
                                Toast.MakeText(contextaki, Resource.String.set_favorite_error, ToastLength.Short).Show();
                            }
                        }
                        else {
                            string response = await executor.SetStoreAsFavorite(store.Code, prefs1.GetString("token", "grjer"), 1);
                            if (!response.Equals("error")) {
                                store.SetFav(1);
                                SetBookmarked(store.IsFav);
                            } else
                            {
                                Toast.MakeText(contextaki, Resource.String.set_favorite_error, ToastLength.Short).Show();
                            }

                        }
                }
            };





            // Tapping anywhere on the row opens the store's profile screen.
            view.Click += (b, e) =>  {

            

                        {
                            Intent o = new Intent(contextaki, typeof(BusinessProfileScreen));
                            // BusinessProfileScreen reads each value back under these keys.
                            o.PutExtra("lat", stores[AdapterPosition].Lat);
                            o.PutExtra("lon", stores[AdapterPosition].Lon);
                            o.PutExtra("name", stores[AdapterPosition].Name);
                            o.PutExtra("distance", stores[AdapterPosition].KmString);
                            o.PutExtra("address", stores[AdapterPosition].Address);
                            o.PutExtra("ssid", stores[AdapterPosition].Ssid);
                            o.PutExtra("image", stores[AdapterPosition].ImageURL);
                            o.PutExtra("code", stores[AdapterPosition].Code);
                            o.PutExtra("isOpen", stores[AdapterPosition].IsOpen);
                            o.PutExtra("isFav", stores[AdapterPosition].IsFav);
                            o.PutExtra("category", stores[AdapterPosition].Category);
                            // Passes on the caria string the adapter was given, unchanged.
                            o.PutExtra("categories", caria);

                            contextaki.StartActivity(o);
                            // Closes the list activity once the profile screen has started.
                            contextaki.Finish();
                        }
                  
            };
        }

        public ImageView GetSetIcon()
        {
            return image;
        }

        /// <summary>
        /// A non-favorite gets a faint alpha of 0.1, so the icon stays on screen and can still be
        /// tapped.
        /// </summary>
        public void SetBookmarked(bool isBooked)
        {
            if (isBooked)
            {
                bookmarked.Alpha = 1.0f;
            }
            else
            {
                bookmarked.Alpha = 0.1f;
            }
        }

        public void SetTitle(string title)
        {
            this.title.Text = title;
        }
        public void SetAddress(string address)
        {
            this.address.Text = address;
        }
        public void SetDistance(string distance)
        {
            this.distance.Text = distance;
        }

        public void SetOpen(bool isOpen)
        {
            if (isOpen)
            {
                // The open and closed labels are fixed English strings, not resources.
                this.open.Text = "Open";
                this.open.SetTextColor(Color.DarkGreen);
            }
            else
            {
                this.open.Text = "Closed";
                this.open.SetTextColor(Color.Red);
            }
        }

        /// <summary>
        /// Exposes the bookmark icon view to callers.
        /// </summary>
        public ImageView GetBookmark()
        {
            return bookmarked;
        }
    }
}
