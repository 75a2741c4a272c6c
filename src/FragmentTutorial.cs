/*
 * Three support-library fragments, each showing one full-screen image in the same layout and each
 * ending the tutorial when that image is tapped. A page is built with NewInstance, which stores
 * the caller's activity, category string, caller name and store in static fields of that page's
 * class. OnCreateView reads those fields back when the page is drawn and again when it is tapped.
 * A tap writes "tutorial" = false to the private preferences, picks the next activity from the
 * caller name, starts it with extras and finishes the current activity. The three classes differ
 * only in the image they show.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace ValraLor.Droid
{
    /// <summary>
    /// Credit tutorial page. Its state lives in static fields, so every FragmentTutorialOne in the
    /// process reads the same values, and those values outlive the page.
    /// </summary>
    public class FragmentTutorialOne : Android.Support.V4.App.Fragment
    {
        private static int pos;
        /// <summary>
        /// Activity that starts the next screen and is then finished; set by NewInstance, or in
        /// OnCreateView from the page's own activity when it is still null.
        /// </summary>
        private static Android.App.Activity context;
        private static ISharedPreferences prefs1;

        /// <summary>
        /// cats goes out unchanged as the "categories" extra on every route except login; calla
        /// picks the route and is matched by exact, case-sensitive string equality.
        /// </summary>
        private static String cats, calla;
        /// <summary>
        /// Read only on the BusinessProfileScreen route, so callers naming one of the three other
        /// screens may pass null.
        /// </summary>
        private static StoreInfo store;

        /// <summary>
        /// The framework recreates fragments through this constructor, for example after a
        /// configuration change. The static fields keep whatever the last NewInstance call stored,
        /// or null if none ran in this process; OnCreateView then takes the activity and the
        /// preferences from the page itself.
        /// </summary>
        public FragmentTutorialOne()
        {

        }

        /// <summary>
        /// Returns a fresh fragment but writes every argument to the class's statics, so a later
        /// call changes what earlier pages do on tap. Example: NewInstance(0, a, c,
        /// "TabController", null) followed by NewInstance(1, a, c, "ProfileScreen", null) leaves
        /// both pages opening ProfileScreen.
        /// </summary>
        public static FragmentTutorialOne NewInstance(int position, Android.App.Activity contextaki, String caria, String caller,StoreInfo stori)
        {
            var fragment = new FragmentTutorialOne();
            pos = position;
            context = contextaki;
            // contextaki must be non-null, because the preferences are opened at once. The file
            // "draretordroid" is the one the tap writes "tutorial" into, and ItemCategoryAdapter
            // opens it as well.
            prefs1 = context.GetSharedPreferences("draretordroid", FileCreationMode.Private);

            cats = caria;
            calla = caller;

            store = stori;

            return fragment;
        }

        private static EventHandler fd = null;

       
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A page the framework made again, after the process was, has had no NewInstance: its
            // own activity stands in for the one NewInstance would have stored.
            context = context ?? Activity;
            // The ?? keeps a handle already opened by NewInstance. Only a page rebuilt without
            // that call opens the file here, from the activity chosen on the line above.
            prefs1 = prefs1 ?? context.GetSharedPreferences("draretordroid", FileCreationMode.Private);
           
            View view = inflater.Inflate(Resource.Layout.tutorial_slider_layout, null, false);
            RelativeLayout backgroundImage = view.FindViewById<RelativeLayout>(Resource.Id.tutorialBgImage);

            // The only line that sets this page apart from the other two: the credit image.
            backgroundImage.SetBackgroundResource(Resource.Mipmap.tutorial_credit);

            // A new handler is attached each time the view is created. It reads the statics at tap
            // time, not at creation, so it follows the latest NewInstance.
            backgroundImage.Click += (b, e) =>
            {
                // The flag is written before any route is taken, so it is set even when navigation
                // ends on the login screen. Apply updates the in-memory preferences at once and
                // writes to disk in the background.
                ISharedPreferencesEditor edit = prefs1.Edit();
                edit.PutBoolean("tutorial", false);
                edit.Apply();

                try
                {
                    // A null calla throws here and lands in the catch, so a page that never had
                    // NewInstance goes to LoginScreen.
                    if (calla.Equals("TabController"))
                    {
                        Intent intent = new Intent(context, typeof(TabController));
                        // The three named screens all open on tab 0 with the categories; none of
                        // them gets store data.
                        intent.PutExtra("selectedTab", 0);
                        intent.PutExtra("categories", cats);
                        context.StartActivity(intent);
                        // Finishing the current activity takes the tutorial off the back stack, so
                        // Back from the new screen does not return to it.
                        context.Finish();
                    }
                    else if (calla.Equals("ProfileScreen"))
                    {
                        Intent intent = new Intent(context, typeof(ProfileScreen));
                        intent.PutExtra("selectedTab", 0);
                        intent.PutExtra("categories", cats);
                        context.StartActivity(intent);
                        context.Finish();
                    }
                    else if (calla.Equals("SettingsScreen"))
                    {
                        Intent intent = new Intent(context, typeof(SettingsScreen));
                        intent.PutExtra("selectedTab", 0);
                        intent.PutExtra("categories", cats);
                        context.StartActivity(intent);
                        context.Finish();
                    }
                    else
                    {
                        // Any other non-null caller name, including an empty string, lands here.
                        // Every store field is read before StartActivity, so a null store throws
                        // at "lat" and sends the user to login instead.
                        Intent intent = new Intent(context, typeof(BusinessProfileScreen));
                        intent.PutExtra("categories", cats);
                        intent.PutExtra("lat", store.Lat);
                        intent.PutExtra("lon", store.Lon);
                        intent.PutExtra("name", store.Name);
                        intent.PutExtra("distance", store.KmString);
                        intent.PutExtra("address", store.Address);
                        intent.PutExtra("ssid", store.Ssid);
                        intent.PutExtra("image", store.ImageURL);
                        intent.PutExtra("code", store.Code);
                        intent.PutExtra("isOpen", store.IsOpen);
                        intent.PutExtra("isFav", store.IsFav);
                        intent.PutExtra("category", store.Category);
                        context.StartActivity(intent);
                        context.Finish();
                    }
                }
                catch (NullReferenceException nre)
                {
                    Intent intent = new Intent(context, typeof(LoginScreen));
                    context.StartActivity(intent);
                    context.Finish();
                }


               
            };


            return view;
        }

    }

    /// <summary>
    /// Coupon deals tutorial page, with the same tap flow as FragmentTutorialOne. Its statics are
    /// its own, so calling FragmentTutorialOne.NewInstance does not set them.
    /// </summary>
    public class FragmentTutorialThree : Android.Support.V4.App.Fragment
    {
        private static int pos;
        private static Android.App.Activity context;
        private static ISharedPreferences prefs1;

        private static String cats, calla;
        private static StoreInfo store;

        public FragmentTutorialThree()
        {

        }

        /// <summary>
        /// Stores its arguments in this class's statics only; the last call before a tap decides
        /// the route for every page of this class.
        /// </summary>
        public static FragmentTutorialThree NewInstance(int position, Android.App.Activity contextaki, String caria, String caller, StoreInfo stori)
        {
            var fragment = new FragmentTutorialThree();
            pos = position;
            context = contextaki;
            prefs1 = context.GetSharedPreferences("draretordroid", FileCreationMode.Private);

            cats = caria;
            calla = caller;

            store = stori;

            return fragment;
        }

        private static EventHandler ff = null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A page the framework made again, after the process was, has had no NewInstance: its
            // own activity stands in for the one NewInstance would have stored.
            context = context ?? Activity;
            prefs1 = prefs1 ?? context.GetSharedPreferences("draretordroid", FileCreationMode.Private);

            View view = inflater.Inflate(Resource.Layout.tutorial_slider_layout, null, false);
            RelativeLayout backgroundImage = view.FindViewById<RelativeLayout>(Resource.Id.tutorialBgImage);

            // Coupon deals image; the layout and view id are the same as on the other pages.
            backgroundImage.SetBackgroundResource(Resource.Mipmap.tutorial_coupondeals);

            backgroundImage.Click += (b, e) =>
            {
                ISharedPreferencesEditor edit = prefs1.Edit();
                edit.PutBoolean("tutorial", false);
                edit.Apply();

                try
                {
                    // Routes are checked in the order TabController, ProfileScreen,
                    // SettingsScreen, and anything else goes to BusinessProfileScreen. Example:
                    // calla "settingsscreen" in lower case fails all three checks and opens the
                    // business profile.
                    if (calla.Equals("TabController"))
                    {
                        Intent intent = new Intent(context, typeof(TabController));
                        intent.PutExtra("selectedTab", 0);
                        intent.PutExtra("categories", cats);
                        context.StartActivity(intent);
                        context.Finish();
                    }
                    else if (calla.Equals("ProfileScreen"))
                    {
                        Intent intent = new Intent(context, typeof(ProfileScreen));
                        intent.PutExtra("selectedTab", 0);
                        intent.PutExtra("categories", cats);
                        context.StartActivity(intent);
                        context.Finish();
                    }
                    else if (calla.Equals("SettingsScreen"))
                    {
                        Intent intent = new Intent(context, typeof(SettingsScreen));
                        intent.PutExtra("selectedTab", 0);
                        intent.PutExtra("categories", cats);
                        context.StartActivity(intent);
                        context.Finish();
                    }
                    else
                    {
                        // The extras here are the store's fields under their own keys, plus
                        // "categories" but no "selectedTab".
                        Intent intent = new Intent(context, typeof(BusinessProfileScreen));
                        intent.PutExtra("categories", cats);
                        intent.PutExtra("lat", store.Lat);
                        intent.PutExtra("lon", store.Lon);
                        intent.PutExtra("name", store.Name);
                        intent.PutExtra("distance", store.KmString);
                        intent.PutExtra("address", store.Address);
                        intent.PutExtra("ssid", store.Ssid);
                        intent.PutExtra("image", store.ImageURL);
                        intent.PutExtra("code", store.Code);
                        intent.PutExtra("isOpen", store.IsOpen);
                        intent.PutExtra("isFav", store.IsFav);
                        intent.PutExtra("category", store.Category);
                        context.StartActivity(intent);
                        context.Finish();
                    }
                }
                catch (NullReferenceException nre)
                {
                    Intent intent = new Intent(context, typeof(LoginScreen));
                    context.StartActivity(intent);
                    context.Finish();
                }



            };


            return view;
        }

    }

    /// <summary>
    /// Dashboard tutorial page; only the image resource differs from the other two.
    /// </summary>
    public class FragmentTutorialTwo : Android.Support.V4.App.Fragment
    {
        private static int pos;
        private static Android.App.Activity context;
        private static ISharedPreferences prefs1;

        private static String cats, calla;
        private static StoreInfo store;

        public FragmentTutorialTwo()
        {

        }

        /// <summary>
        /// This class's NewInstance must run for a tap to route anywhere but login, because the
        /// statics of the other two classes are not consulted.
        /// </summary>
        public static FragmentTutorialTwo NewInstance(int position, Android.App.Activity contextaki, String caria,String caller,StoreInfo stori)
        {
            var fragment = new FragmentTutorialTwo();
            pos = position;
            context = contextaki;
            prefs1 = context.GetSharedPreferences("draretordroid", FileCreationMode.Private);

            cats = caria;
            calla = caller;

            store = stori;

            return fragment;
        }

        private static EventHandler fh = null;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A page the framework made again, after the process was, has had no NewInstance: its
            // own activity stands in for the one NewInstance would have stored.
            context = context ?? Activity;
            prefs1 = prefs1 ?? context.GetSharedPreferences("draretordroid", FileCreationMode.Private);

            View view = inflater.Inflate(Resource.Layout.tutorial_slider_layout, null, false);
            RelativeLayout backgroundImage = view.FindViewById<RelativeLayout>(Resource.Id.tutorialBgImage);

            // Dashboard image, set as the background of the view that also takes the tap.
            backgroundImage.SetBackgroundResource(Resource.Mipmap.tutorial_dashboard);

            backgroundImage.Click += (b, e) =>
            {
                ISharedPreferencesEditor edit = prefs1.Edit();
                edit.PutBoolean("tutorial", false);
                edit.Apply();

                try
                {
                    if (calla.Equals("TabController"))
                    {
                        Intent intent = new Intent(context, typeof(TabController));
                        intent.PutExtra("selectedTab", 0);
                        intent.PutExtra("categories", cats);
                        context.StartActivity(intent);
                        context.Finish();
                    }
                    else if (calla.Equals("ProfileScreen"))
                    {
                        Intent intent = new Intent(context, typeof(ProfileScreen));
                        intent.PutExtra("selectedTab", 0);
                        intent.PutExtra("categories", cats);
                        context.StartActivity(intent);
                        context.Finish();
                    }
                    else if (calla.Equals("SettingsScreen"))
                    {
                        Intent intent = new Intent(context, typeof(SettingsScreen));
                        intent.PutExtra("selectedTab", 0);
                        intent.PutExtra("categories", cats);
                        context.StartActivity(intent);
                        context.Finish();
                    }
                    else
                    {
                        // BusinessProfileScreen receives the keys lat, lon, name, distance,
                        // address, ssid, image, code, isOpen, isFav and category, each typed after
                        // its StoreInfo member.
                        Intent intent = new Intent(context, typeof(BusinessProfileScreen));
                        intent.PutExtra("categories", cats);
                        intent.PutExtra("lat", store.Lat);
                        intent.PutExtra("lon", store.Lon);
                        intent.PutExtra("name", store.Name);
                        intent.PutExtra("distance", store.KmString);
                        intent.PutExtra("address", store.Address);
                        intent.PutExtra("ssid", store.Ssid);
                        intent.PutExtra("image", store.ImageURL);
                        intent.PutExtra("code", store.Code);
                        intent.PutExtra("isOpen", store.IsOpen);
                        intent.PutExtra("isFav", store.IsFav);
                        intent.PutExtra("category", store.Category);
                        context.StartActivity(intent);
                        context.Finish();
                    }
                }
                catch (NullReferenceException nre)
                {
                    Intent intent = new Intent(context, typeof(LoginScreen));
                    context.StartActivity(intent);
                    context.Finish();
                }



            };


            return view;
        }
    }

}
