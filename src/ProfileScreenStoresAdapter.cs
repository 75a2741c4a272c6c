using System.Collections.Generic;
using Android.App;

namespace ValraLor.Droid
{
    /// <summary>
    /// The user's favourite stores on the profile: the store list's rows, so a tap opens the
    /// store's BusinessProfileScreen with the categories and the bookmark unsets the favourite.
    /// </summary>
    public class ProfileScreenStoresAdapter : StoreListAdapter
    {
        public ProfileScreenStoresAdapter(Activity contextaki, List<StoreInfo> stores, string caria) : base(contextaki, stores, caria)
        {
        }
    }
}
