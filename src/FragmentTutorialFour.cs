/*
 * Shows the last tutorial page. Tapping its full-size area records the tutorial as seen in the
 * preferences, opens the screen named by the caller string and closes the hosting activity.
 * Callers TabController, ProfileScreen and SettingsScreen get their screen with tab 0 and the
 * categories JSON; any other caller gets BusinessProfileScreen, filled from the stored store. A
 * NullReferenceException, as when the caller or store is null, sends the user to LoginScreen
 * instead.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Android.Content;
using Android.Graphics;

namespace ValraLor.Droid
{
    public class FragmentTutorialFour : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Static fields are shared by every instance and set through NewInstance; a page made
        /// again without it takes the activity and preferences from itself.
        /// </summary>
        static int pos;
        static Activity context;
        static ISharedPreferences prefs1;
        static string cats, calla;
        static StoreInfo store;

        /// <summary>
        /// Android needs a public parameterless constructor to recreate fragments itself.
        /// </summary>
        public FragmentTutorialFour() {}

        /// <summary>
        /// Fills the static fields from its arguments and opens the "draretordroid" preferences
        /// through the given activity.
        /// </summary>
        public static FragmentTutorialFour NewInstance (int position, Activity contextaki,string caria,string caller, StoreInfo stori)
        {
            FragmentTutorialFour fragment = new FragmentTutorialFour ();
            FragmentTutorialFour.pos = position;
            context = contextaki;

            prefs1 = context.GetSharedPreferences("draretordroid", FileCreationMode.Private);
            cats = caria;
            calla = caller;
            store = stori;

            return fragment;
        }



        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A page the framework made again, after the process was, has had no NewInstance: its
            // own activity stands in for the one NewInstance would have stored.
            context = context ?? Activity;
            prefs1 = prefs1 ?? context.GetSharedPreferences("draretordroid", FileCreationMode.Private);
            View view = inflater.Inflate(Resource.Layout.fragment_tutorial_four, null, false);

            RelativeLayout r = view.FindViewById<RelativeLayout>(Resource.Id.rlShare);
            r.SetBackgroundResource(Resource.Drawable.tutorialtake);
            r.Click += (object b, EventArgs e) =>
            {
                // The flag is cleared before any navigation, so the tutorial counts as seen even
                // when the login fallback runs.
                var prefEditor = prefs1.Edit();
                prefEditor.PutBoolean("tutorial", false);
                prefEditor.Apply();

                try{
                    // Caller names are compared as exact strings; a null calla throws here and is
                    // handled by the catch below.
                    if (calla.Equals("TabController"))
                    {
                        Intent intent2 = new Intent(context, typeof(TabController));
                        intent2.PutExtra("selectedTab", 0);
                        intent2.PutExtra("categories", cats);

                        context.StartActivity(intent2);
                        context.Finish();
                    }
                    else if(calla.Equals("ProfileScreen"))
                    {
                        Intent intent3 = new Intent(context, typeof(ProfileScreen));
                        intent3.PutExtra("selectedTab", 0);
                        intent3.PutExtra("categories", cats);

                        context.StartActivity(intent3);
                        context.Finish();
                    }
                    else if (calla.Equals("SettingsScreen"))
                    {
                        Intent intent4 = new Intent(context, typeof(SettingsScreen));
                        intent4.PutExtra("selectedTab", 0);
                        intent4.PutExtra("categories", cats);

                        context.StartActivity(intent4);
                        context.Finish();
                    }
                    else
                    {
                        // Every caller name not matched above ends up here and needs store to be
                        // set; a null store throws and leads to the login screen.
                        Intent intent2 = new Intent(context, typeof(BusinessProfileScreen));

                        intent2.PutExtra("categories", cats);
                        intent2.PutExtra("lat", store.Lat);
                        intent2.PutExtra("lon", store.Lon);
                        intent2.PutExtra("name", store.Name);
                        intent2.PutExtra("distance", store.KmString);
                        intent2.PutExtra("address", store.Address);
                        intent2.PutExtra("ssid", store.Ssid);
                        intent2.PutExtra("image", store.ImageURL);
                        intent2.PutExtra("code", store.Code);
                        intent2.PutExtra("isOpen",store.IsOpen);
                        intent2.PutExtra("isFav",store.IsFav);
                        intent2.PutExtra("category", store.Category);

                        context.StartActivity(intent2);
                        context.Finish();
                       
                    }


                }
                catch(System.NullReferenceException){

                        // Reached when calla or store is null, as on a page rebuilt without
                        // NewInstance; only the login screen is opened.
                        Intent i = new Intent(context, typeof (LoginScreen));
                        context.StartActivity(i);
                        context.Finish();
                    
                }
            };
            return view;
        }
    }
}
