using Android.App;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.App;

namespace ValraLor.Droid
{
    /// <summary>
    /// The four tutorial pages; tapping one leaves for the screen named by the "caller" extra,
    /// or for the store of the extras when the caller is a store's profile.
    /// </summary>
    [Activity(Label = "WalkthroughScreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class WalkthroughScreen : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.WalkthroughScreen);
            string caria = Intent.GetStringExtra("categories");
            string caller = Intent.GetStringExtra("caller");
            StoreInfo store = BusinessProfileScreen.ReadStore(Intent);

            FindViewById<ViewPager>(Resource.Id.tutorialPager).Adapter = new MyPagerAdapter(SupportFragmentManager,
                FragmentTutorialOne.NewInstance(0, this, caria, caller, store),
                FragmentTutorialTwo.NewInstance(1, this, caria, caller, store),
                FragmentTutorialThree.NewInstance(2, this, caria, caller, store),
                FragmentTutorialFour.NewInstance(3, this, caria, caller, store));
        }
    }
}
