/*
 * Adapts a list of search strings to a BaseAdapter for a list view, drawing each string in a
 * search_cell row.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace ValraLor.Droid
{
    /// <summary>
    /// The user's earlier searches for the search dialog's list; each item is the search string.
    /// </summary>
    public class SearchAdapter : BaseAdapter
    {
        private readonly List<string> searches;
        private readonly Activity context;

        public SearchAdapter(List<string> searches, Activity context)
        {
            this.searches = searches;
            this.context = context;
        }

        public override int Count => searches.Count;

        public override Java.Lang.Object GetItem(int position)
        {
            // GetItem must return a Java object, so each call wraps the string in a new Java
            // string.
            return new Java.Lang.String(searches[position]);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled view is reused as it is, and only its text is replaced.
            View view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.search_cell, parent, false);
            view.FindViewById<TextView>(Resource.Id.searchText).Text = searches[position];
            return view;
        }
    }
}
