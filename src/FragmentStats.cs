/*
 * Shows three horizontal lists of offers side by side in one layout, one list each for won,
 * pending and denied offers. NewInstance keeps the three lists and the activity in static fields.
 * OnCreateView then gives each RecyclerView its own horizontal layout manager and a StatsAdapter
 * over the matching list.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;

namespace ValraLor.Droid
{
	using System.Collections.Generic;

	public class FragmentStats : Android.Support.V4.App.Fragment
	{
		private static Android.App.Activity context;

		/// <summary>
		/// Static, so these lists are shared by all instances and replaced on each NewInstance
		/// call.
		/// </summary>
		private static List<OfferInfoDroid> wonList;
		private static List<OfferInfoDroid> pendingList;
		private static List<OfferInfoDroid> deniedList;

		private RecyclerView won;
		private RecyclerView pending;
		private RecyclerView denied;
		private static FragmentStats myFrag;

		public FragmentStats()
		{

		}
		public static FragmentStats NewInstance(Android.App.Activity contextaki, List<OfferInfoDroid> won, List<OfferInfoDroid> pending, List<OfferInfoDroid> denied)
		{
			myFrag = new FragmentStats();
			wonList = won;
			pendingList = pending;
			deniedList = denied;
			context = contextaki;
			return myFrag;

		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{

			View root = inflater.Inflate(Resource.Layout.list_stats, null, false);
			won = root.FindViewById<RecyclerView>(Resource.Id.won);
			pending = root.FindViewById<RecyclerView>(Resource.Id.pending);
			denied = root.FindViewById<RecyclerView>(Resource.Id.denied);

			// Each RecyclerView gets its own layout manager, because a layout manager can be
			// attached to only one RecyclerView at a time.
			var layoutManagerWon = new LinearLayoutManager(context, LinearLayoutManager.Horizontal, false);
			var layoutManagerPending = new LinearLayoutManager(context, LinearLayoutManager.Horizontal, false);
			var layoutManagerDenied = new LinearLayoutManager(context, LinearLayoutManager.Horizontal, false);
			won.SetLayoutManager(layoutManagerWon);
			pending.SetLayoutManager(layoutManagerPending);
			denied.SetLayoutManager(layoutManagerDenied);
			StatsAdapter wonadapter = new StatsAdapter(wonList, context);
			StatsAdapter pendingadapter = new StatsAdapter(pendingList, context);
			StatsAdapter deniedadapter = new StatsAdapter(deniedList, context);
			won.SetAdapter(wonadapter);
			pending.SetAdapter(pendingadapter);
			denied.SetAdapter(deniedadapter);
			return root;
		}
	}
}
