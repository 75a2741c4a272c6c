/*
 * Shows the available categories either as a vertical list inside a swipe-refresh layout or as a
 * two-column grid, chosen by the "gridappearance" preference. NewInstance puts the category list,
 * activity, preferences, pass-through category string and executor into static fields, and
 * OnCreateView and every handler read them, so NewInstance must run before the view is created.
 * The floating button reads the device location and gathers the picked category codes. It then
 * asks the executor for matching stores and opens TabController with them. The menu item flips the
 * preference and re-attaches the fragment so OnCreateView rebuilds with the other layout.
 */
using System;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Locations;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ValraLor.Droid
{
	public class FragmentCategories : Android.Support.V4.App.Fragment
	{
		private RecyclerView list;
		private RecyclerView grid;

		/// <summary>
		/// Static, so every instance shares it and only NewInstance sets it. Both adapters and the
		/// confirm handler work on this same list object, which is where the Picked flags are read.
		/// </summary>
		private static List<CategoryInfo> categories;
		private ItemCategoryAdapter adapter;
		private CategoryGridAdapter gridAdapter;

		private SwipeRefreshLayout refresher;
		private static ISharedPreferences prefs1;
		private CoordinatorLayout containeria;
		private FloatingActionButton confirm;
		private bool moveForward;

		private static string msgText;

		private static string categsToBePassed;

		private static Activity activity;
		private double lat;
		private double lon;
		private IMenuItem action_grid;
		private Location location;
		private static AsyncExecutor executor;
		private static FragmentCategories myFragment;

		public FragmentCategories()
		{

		}
		/// <summary>
		/// Returns a fresh fragment but keeps its arguments in static fields rather than a Bundle.
		/// A later call overwrites what an earlier fragment sees.
		/// </summary>
		public static FragmentCategories NewInstance(List<CategoryInfo> cats, string catsToBePassed, Activity context, AsyncExecutor executoras)
		{
			myFragment = new FragmentCategories();
			categories = cats;
			activity = context;
			// Reopened in OnCreateView from the stored activity; both calls use the same
			// "draretordroid" preferences file.
			prefs1 = Android.App.Application.Context.GetSharedPreferences("draretordroid", FileCreationMode.Private);
			categsToBePassed = catsToBePassed;
			executor = executoras;
			return myFragment;
		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{


			// Inflated without a parent, so the layout's root layout parameters are not applied
			// from a container here.
			View root = inflater.Inflate(Resource.Layout.list_categories, null, false);
			prefs1 = activity.GetSharedPreferences("draretordroid", FileCreationMode.Private);
			HasOptionsMenu = true;



			list = root.FindViewById<RecyclerView>(Resource.Id.daList);
			refresher = root.FindViewById<SwipeRefreshLayout>(Resource.Id.refresher);
			confirm = root.FindViewById<FloatingActionButton>(Resource.Id.fab);
			grid = root.FindViewById<RecyclerView>(Resource.Id.daGrid);
			containeria = root.FindViewById<CoordinatorLayout>(Resource.Id.coordinator);
			// When Play Services is missing and the error is not user-resolvable, the check also
			// finishes the activity.
			if (IsPlayServicesAvailable())
			{
				Intent intent = new Intent(activity, typeof(RegistrationIntentService));
				activity.StartService(intent);
			}
			// Must follow the FindViewById calls, because GetData sets layout managers and
			// adapters on both list and grid.
			GetData();

			// Below API 14 only the older SetColorScheme call is used for the spinner colours.
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich)
			{
				refresher.SetColorSchemeResources(Android.Resource.Color.HoloBlueDark,
					Android.Resource.Color.HoloPurple,
					Android.Resource.Color.DarkerGray,
					Android.Resource.Color.HoloGreenLight);
			}
			else
			{
				refresher.SetColorScheme(Android.Resource.Color.HoloBlueDark,
					Android.Resource.Color.HoloPurple,
					Android.Resource.Color.DarkerGray,
					Android.Resource.Color.HoloGreenLight);
			}

			confirm.SetBackgroundColor(Android.Graphics.Color.ParseColor("#3f51b5"));

			// Runs as an async lambda on the UI thread. The progress dialog cannot be cancelled
			// and blocks input until it is dismissed below.
			confirm.Click += async (b, e) =>
		   {
			   var progress = new ProgressDialog(activity);
			   progress.SetMessage(Resources.GetString(Resource.String.waitagain));
			   progress.SetCancelable(false);
			   progress.Show();
			   var locationListener = LocationListener.NewInstance(prefs1);
			   // The awaited location supplies the coordinates that are sent with the store
			   // request.
			   location = await Utils.GetLocation(activity, prefs1, locationListener);

			   lat = location.Latitude;
			   lon = location.Longitude;

			   var storesIntent = new Intent(activity, typeof(TabController));
			   List<int> pickedCategories = new List<int>();
			   for (int i = 0; i < categories.Count; i++)
			   {
				   if (categories[i].Picked == true)
				   {
					   pickedCategories.Add(categories[i].Code);
				   }
			   }
			   // With nothing picked, every category's code is sent. For example, three categories
			   // with none picked send all three codes.
			   if (pickedCategories.Count == 0)
			   {
				   for (int i = 0; i < categories.Count; i++)
				   {
					   pickedCategories.Add(categories[i].Code);
				   }
			   }
			   // The executor returns the literal string "error" on failure; anything else is
			   // parsed as JSON with a "stores_list" member.
			   var stores = await executor.GetFilteredStores(pickedCategories, prefs1.GetString("token", "tokensjkdf"), lat, lon);
			   if (!stores.Equals("error"))
			   {
				   JObject j = JObject.Parse(stores);
				   moveForward = true;
				   // Both adapters are refreshed so the list and grid redraw from the shared
				   // category list before the next activity opens.
				   ItemCategoryAdapter a = list.GetAdapter() as ItemCategoryAdapter;
				   a.NotifyDataSetChanged();
				   CategoryGridAdapter ad = grid.GetAdapter() as CategoryGridAdapter;
				   ad.NotifyDataSetChanged();
				   if (moveForward == true)
				   {

					   // The store list travels as a JSON string extra, next to the category
					   // string passed through unchanged from NewInstance.
					   storesIntent.PutExtra("stores", j["stores_list"].ToString());
					   storesIntent.PutExtra("categories", categsToBePassed);
					   StartActivity(storesIntent);

				   }
			   }
			   else
			   {
				   Toast.MakeText(activity, Resource.String.NoConnection, ToastLength.Short).Show();

			   }
			   progress.Dismiss();

		   };

			refresher.Refresh += HandleRefresh;
			// Only one of the two views is visible at a time. The grid mode also turns the
			// coordinator background grey instead of white.
			if (prefs1.GetBoolean("gridappearance", false) == true)
			{
				grid.Visibility = ViewStates.Visible;
				refresher.Visibility = ViewStates.Gone;
				containeria.SetBackgroundColor(Android.Graphics.Color.ParseColor("#f4f4f4"));
			}
			else
			{
				refresher.Visibility = ViewStates.Visible;
				grid.Visibility = ViewStates.Gone;
				containeria.SetBackgroundColor(Android.Graphics.Color.ParseColor("#ffffff"));
			}

			return root;
		}
		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.menu_main, menu);
			action_grid = menu.FindItem(Resource.Id.action_grid);
			// The icon shows the layout the user can switch to: the grid icon while the list is
			// shown, the list icon while the grid is shown.
			if (prefs1.GetBoolean("gridappearance", false) == false)
			{
				action_grid.SetIcon(Resource.Drawable.grid);

			}
			else
			{
				action_grid.SetIcon(Resource.Drawable.list2);

			}
		}
		public override bool OnOptionsItemSelected(IMenuItem item)
		{

			switch (item.ItemId)
			{
				case Resource.Id.action_grid:
					if (prefs1.GetBoolean("gridappearance", false) == false)
					{
						var edit = prefs1.Edit();

						edit.PutBoolean("gridappearance", true);
						edit.Apply();
						// Detaching and re-attaching destroys and recreates the fragment's view,
						// so OnCreateView runs again and reads the new preference. Apply updates
						// the in-memory value at once, so that read already sees it.
						FragmentManager.BeginTransaction().Detach(this).Attach(this).Commit();


					}
					else
					{

						var edit = prefs1.Edit();

						edit.PutBoolean("gridappearance", false);
						edit.Apply();
						FragmentManager.BeginTransaction().Detach(this).Attach(this).Commit();
					}

					return true;
				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		/* Swipe to refresh pages*/
		private void HandleRefresh(object sender, EventArgs e)
		{
			// A refresh only rebuilds the adapters from the same in-memory list and fetches
			// nothing. If a SystemException is thrown, Refreshing is not reset and only the toast
			// is shown.
			try
			{
				GetData();

				refresher.Refreshing = false;
			}
			catch (System.SystemException)
			{
				Toast.MakeText(activity, Resource.String.SwipingSlowly, ToastLength.Short).Show();
			}
		}

		/*
         * Populate our lists with our data
         */
		private void GetData()
		{
			// Each call builds new adapters and layout managers over the shared list and replaces
			// the ones already set.
			adapter = new ItemCategoryAdapter(activity, categories);
			gridAdapter = new CategoryGridAdapter(categories, activity);
			var layoutManager = new LinearLayoutManager(activity, LinearLayoutManager.Vertical, false);
			list.SetLayoutManager(layoutManager);
			list.SetAdapter(adapter);
			list.SetItemAnimator(new DefaultItemAnimator());

			var glayoutManager = new GridLayoutManager(activity, 2);
			grid.SetLayoutManager(glayoutManager);

			var m = activity.Resources.DisplayMetrics;
			// Spacing scales with screen width through integer division. For example, a 1080-pixel
			// width gives 2160 / 130 = 16 pixels.
			var p = (2 * m.WidthPixels) / 130;
			grid.AddItemDecoration(new ColumnSpacing(p));
			grid.SetAdapter(gridAdapter);
		}

		private bool IsPlayServicesAvailable()
		{
			// Returns true only for Success. Every other result code returns false, and the
			// message is written to the console in both cases.
			int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(activity);
			if (resultCode != Android.Gms.Common.ConnectionResult.Success)
			{
				if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
					msgText = GoogleApiAvailability.Instance.GetErrorString(resultCode);
				else
				{
					msgText = "Sorry, this device is not supported";
					activity.Finish();
				}
				System.Console.WriteLine(msgText);
				return false;
			}
			else
			{
				msgText = "Google Play Services is available.";
				System.Console.WriteLine(msgText);
				return true;
			}
		}
	}
}
