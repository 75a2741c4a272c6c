/*
 * Shows a list of notifications that NewInstance passes in and stores statically together with the
 * activity, preferences and a category string for the adapter. A swipe triggers a download through
 * a new AsyncExecutor. The "rdata" array in the reply is parsed into NotificationInfo objects, and
 * they replace the contents of the same list the adapter holds. The adapter is then told to
 * redraw.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace ValraLor.Droid
{
	public class FragmentNotifications : Android.Support.V4.App.Fragment
	{
		private static ISharedPreferences prefs1;
		private static Activity context;
		private RecyclerView daList;
		/// <summary>
		/// The adapter keeps this list object, so a refresh must change its contents in place
		/// rather than assign a new list.
		/// </summary>
		private static List<NotificationInfo> nots;
		private SwipeRefreshLayout refresher;
		private static string caria;
		private AsyncExecutor executor;
		private static FragmentNotifications myFragment;

		public FragmentNotifications()
		{

		}
		public static FragmentNotifications NewInstance(Activity context1, List<NotificationInfo> notides, string categs)
		{
			myFragment = new FragmentNotifications();
			context = context1;
			prefs1 = Android.App.Application.Context.GetSharedPreferences("draretordroid", FileCreationMode.Private);
			nots = notides;
			caria = categs;
			return myFragment;
		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{

			var view = inflater.Inflate(Resource.Layout.list_notifications, null, false);

			refresher = view.FindViewById<SwipeRefreshLayout>(Resource.Id.refresher);
			daList = view.FindViewById<RecyclerView>(Resource.Id.daList);

			LinearLayoutManager layoutManager = new LinearLayoutManager(context, LinearLayoutManager.Vertical, false);
			daList.SetLayoutManager(layoutManager);
			refresher.Refresh += HandleRefresh;

			NotificationsAdapter adapter = new NotificationsAdapter(context, nots, caria);
			daList.SetAdapter(adapter);

			return view;


		}
		/// <summary>
		/// async void, because it is an event handler. Exceptions from the awaited refresh are
		/// caught here and reset the spinner, since no caller could observe them.
		/// </summary>
		private async void HandleRefresh(object sender, EventArgs e)
		{
			try
			{
				await RefreshNotifications();

				// Runs once the download is in, and its exceptions are caught here.
				refresher.Refreshing = false;
			}
			catch (System.Exception)
			{
				refresher.Refreshing = false;
				Toast.MakeText(context, Resource.String.SwipingSlowly, ToastLength.Short).Show();
			}
		}

		private async Task RefreshNotifications()
		{
			// When offline, the method returns without a toast, and the handler then just stops
			// the spinner.
			if (Utils.IsOnline(Context))
			{
				// A new executor is created on each refresh, and it also supplies the store image
				// base URL used in the parsing loop.
				this.executor = await AsyncExecutor.NewInstance();
				var s = await this.executor.GetAllNotifications(prefs1.GetString("token", "dfgsd"));

				if (!s.Equals("error"))
				{
					JObject j = JObject.Parse(s);
					JArray notifications = JArray.Parse(j["rdata"].ToString());
					List<NotificationInfo> fresh = new List<NotificationInfo>();
					await  Task.Run(() =>
{
	// The notifications are read on a worker thread into a list of their own; the shared list
	// the adapter reads is refilled on the UI thread, right before NotifyDataSetChanged.
	foreach (JToken noti in notifications)
	{
		NotificationInfo not = new NotificationInfo();
		// Only a has_read value of 1 marks the notification read; any other number leaves it
		// unread.
		if (int.Parse(noti["has_read"].ToString()) == 1)
		{
			not.Read = true;
		}
		else
		{
			not.Read = false;
		}
		// Keeps the date part before the space and reverses its dash-separated fields, so
		// "YYYY-MM-DD hh:mm:ss" becomes "DD-MM-YYYY".
		var pdate = noti["pdate"].ToString().Split(' ');
		var pdataBreak =  pdate[0].Split('-');
		not.Date = pdataBreak[2] + "-" + pdataBreak[1] + "-" + pdataBreak[0];
		not.StoreName = noti["store_name"].ToString();
		not.Id = int.Parse(noti["id"].ToString());
		not.StoreId = int.Parse(noti["store_id"].ToString());
		// The icon URL is the image base URL followed by the store id and "/icon.png".
		not.StoreUrl = this.executor.GetStoreImagesUrl() + not.StoreId + "/icon.png";
		not.Text = noti["msg"].ToString();
		not.Type = int.Parse(noti["notification_type"].ToString());
		fresh.Add(not);

	}
});
					nots.Clear();
					nots.AddRange(fresh);
					this.daList.GetAdapter().NotifyDataSetChanged();

				}
				else
				{
					Toast.MakeText(context, Resource.String.NoConnection, ToastLength.Short).Show();
				}
			}
		}
	}
}
