/*
 * Holds a fixed array of fragments made by the caller and serves them to the pager by index. The
 * long constructor builds the four tab fragments and chains to the short one, so both paths share
 * the same array, Count and GetItem.
 */
using System.Collections.Generic;
using Android.App;
using Android.Support.V4.App;

namespace ValraLor.Droid
{
    /// <summary>
    /// Pages of a ViewPager, made once. TabController's four tabs are in the order selectedTab,
    /// the drawer and the tab icons use; WalkthroughScreen hands in its tutorial pages.
    /// </summary>
    public class MyPagerAdapter : FragmentPagerAdapter
    {
        /// <summary>
        /// Each page is built once and never rebuilt, so every call to GetItem for a position
        /// returns the same fragment instance.
        /// </summary>
        private readonly Android.Support.V4.App.Fragment[] pages;

        public MyPagerAdapter(Android.Support.V4.App.FragmentManager fm, params Android.Support.V4.App.Fragment[] pages) : base(fm)
        {
            this.pages = pages;
        }

        /// <summary>
        /// Pages are placed in the order categories, stores, stats, notifications. For example,
        /// GetItem(2) returns the stats fragment, which gets the won, pending and denied lists.
        /// </summary>
        public MyPagerAdapter(Activity context, List<StoreInfo> stores, List<CategoryInfo> cats, string storesString, string categories,
                              Android.Support.V4.App.FragmentManager fm, double lat, double lon, AsyncExecutor executor, List<OfferInfoDroid> won,
                              List<OfferInfoDroid> pending, List<OfferInfoDroid> denied, List<NotificationInfo> nots, bool showMsg)
            : this(fm, FragmentCategories.NewInstance(cats, categories, context, executor),
                   FragmentStores.NewInstance(context, stores, lat, lon, categories, showMsg),
                   FragmentStats.NewInstance(context, won, pending, denied),
                   FragmentNotifications.NewInstance(context, nots, categories))
        {
        }

        public override int Count => pages.Length;

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            // The position must lie between 0 and Count - 1. Any other value throws
            // IndexOutOfRangeException.
            return pages[position];
        }
    }
}
