/*
 * Runs the settings screen: the search range on a seekbar is kept in step with the server, and its
 * label follows the saved distance unit. Three notification switches are stored in shared
 * preferences, and a dialog switches the app language. A navigation drawer leads to the other
 * screens or logs out, and a banner reacts to connectivity broadcasts. OnCreate reads the opening
 * intent's extras and wires every handler before it awaits the network work. The "caller" extra
 * then decides where Back goes, and the store details are passed on when Back returns to a
 * business profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Support.V7.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Content.Res;
using Android.Webkit;
using Android.Locations;
using Newtonsoft.Json.Linq;
using Android.Gms.Maps;
using Android.Gms.Gcm;
using Android.Gms.Common;
using Refractored.Controls;
using System.Net.Http;
using Android.Gms.Maps.Model;
using Splat;
using System.Threading.Tasks;

namespace ValraLor.Droid
{
	/// <summary>
	/// Portrait-only activity that listens to its own seekbar. Because locale is declared as a
	/// handled configuration change, the language dialog below calls Recreate itself to reload the
	/// strings.
	/// </summary>
	[Activity(Label = "SettingsScreen", ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class SettingsScreen : AppCompatActivity, SeekBar.IOnSeekBarChangeListener
	{
		Android.Support.Design.Widget.NavigationView mDrawerList;
		DrawerLayout dLayout;
		ISharedPreferences prefs1;
		RelativeLayout languageKeeper;
		TextView lang, distance;
		SeekBar seekbar;
		SwitchCompat vibrateSwitch, notificationSwitch, soundSwitch;
		/// <summary>
		/// caria carries the "categories" extra forward to every screen opened from here, and
		/// caller names the screen that opened this one, which OnBackPressed uses to pick its
		/// target.
		/// </summary>
		string caria, caller;
		/// <summary>
		/// Connectivity receiver bound to the banner text; OnPause sets it to null so OnResume
		/// knows it must register a fresh one.
		/// </summary>
		ConnectionBroadcastReceiver receiver;
		TextView connection;
		/// <summary>
		/// Created asynchronously near the end of OnCreate, so it has no value until that await
		/// finishes.
		/// </summary>
		AsyncExecutor executor;
		/// <summary>
		/// Store details copied from the opening intent, kept only so Back can hand them to the
		/// business profile screen.
		/// </summary>
		StoreInfo stori;


		/// <summary>
		/// The await on AsyncExecutor.NewInstance splits this method: every handler above it is
		/// live before the executor exists, while the range fetch, seekbar setup and switch restore
		/// run only after it.
		/// </summary>
		protected override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Only on versions above Lollipop is the translucent status bar cleared and a solid
			// status bar colour drawn.
			if (Build.VERSION.SdkInt > BuildVersionCodes.Lollipop) {
                var window = Window;

               window.ClearFlags(WindowManagerFlags.TranslucentStatus);
               window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
              window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#303F9F"));
            }
			// Set our view from the settings layout resource
			SetContentView(Resource.Layout.SettingsScreen);

			// Missing extras fall back to null for strings and 0 for lat, lon and code.
			caria = Intent.GetStringExtra("categories");
			caller = Intent.GetStringExtra("caller");
			stori = new StoreInfo();
			stori.Address = Intent.GetStringExtra("address");
			stori.Name = Intent.GetStringExtra("name");
			stori.Lat = Intent.GetDoubleExtra("lat", 0);
			stori.Lon = Intent.GetDoubleExtra("lon", 0);
			stori.KmString = Intent.GetStringExtra("distance");
			stori.Ssid = Intent.GetStringExtra("ssid");
			stori.Code = Intent.GetIntExtra("code", 0);
			stori.Category = Intent.GetStringExtra("category");
			// The boolean extras are turned into 1 or 0 for the StoreInfo setters; a missing extra
			// counts as false.
			if (Intent.GetBooleanExtra("isFav", false))
			{
				stori.SetFav(1);
			}
			else
			{
				stori.SetFav(0);
			}
			if (Intent.GetBooleanExtra("isOpen", false))
			{
				stori.SetOpen(1);
			}
			else
			{
				stori.SetOpen(0);
			}
			stori.ImageURL = Intent.GetStringExtra("image");
			//toolbar
			var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			// Private preferences file shared by every setting on this screen, holding token,
			// range, distanceUnit, language and the three switch flags.
			prefs1 = this.GetSharedPreferences("draretordroid", Android.Content.FileCreationMode.Private);
			Android.Support.V7.App.ActionBar actionBar = SupportActionBar;
			actionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_menu_white_24dp);
			actionBar.SetDisplayHomeAsUpEnabled(true);
			actionBar.SetTitle(Resource.String.settings);

			//languageKeeper
			languageKeeper = FindViewById<RelativeLayout>(Resource.Id.languageKeeper);
			lang = FindViewById<TextView>(Resource.Id.language);

			// bind UI variables
			seekbar = FindViewById<SeekBar>(Resource.Id.seekbar1);
			distance = FindViewById<TextView>(Resource.Id.distancekm);
			vibrateSwitch = FindViewById<SwitchCompat>(Resource.Id.vibrateNotSwitch);
			notificationSwitch = FindViewById<SwitchCompat>(Resource.Id.notNotSwitch);
			soundSwitch = FindViewById<SwitchCompat>(Resource.Id.soundNotSwitch);

			connection = FindViewById<TextView>(Resource.Id.txtNetworkStatus);
			// Tapping the banner fades it out over 1500 ms before the restart below runs.
			connection.Click += delegate {
				Android.Views.Animations.AlphaAnimation fadeOut = new Android.Views.Animations.AlphaAnimation(1, 0);
				fadeOut.FillAfter = true;
				fadeOut.Duration = 1500;
				fadeOut.Interpolator = new Android.Views.Animations.AccelerateDecelerateInterpolator();
				// When the fade ends the screen restarts itself with the extras it was opened with,
				// so the store details go back to the business profile too.
				fadeOut.AnimationEnd += (v, ars) =>
				{
					connection.Alpha = 0;
					connection.Visibility = Android.Views.ViewStates.Gone;

					// PutExtras copies every extra from the opening intent first, then categories
					// and caller are written again from the fields.
					Intent ints = new Intent(this, typeof(SettingsScreen));
					ints.PutExtras(Intent);
					ints.PutExtra("categories", caria);
					ints.PutExtra("caller", caller);
					this.StartActivity(ints);
					this.Finish();
				};
				connection.StartAnimation(fadeOut);
			};

			receiver = new ConnectionBroadcastReceiver(connection);
			// The receiver registered here is unregistered in OnPause, and OnResume registers a
			// new one only after that, so each register is paired with one unregister.
			this.RegisterReceiver(receiver, new IntentFilter(Android.Net.ConnectivityManager.ConnectivityAction));

			//nav
			dLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
			mDrawerList = FindViewById<Android.Support.Design.Widget.NavigationView>(Resource.Id.left_drawer);
			mDrawerList.InflateHeaderView(Resource.Layout.navdrawer_header);
			// Items are matched by comparing their displayed title with localized strings, so each
			// match depends on the current language's resources.
			mDrawerList.NavigationItemSelected += async (sender, e) =>
			{
				string title = e.MenuItem.TitleFormatted.ToString();
				if (title.Equals(Resources.GetString(Resource.String.hiw)))
				{
					Intent lp = new Intent(this, typeof(TabController));
					// Tab indexes 0 to 3 select the TabController tab for each of the four tab
					// items.
					lp.PutExtra("selectedTab", 0);
					lp.PutExtra("categories", caria);
					this.StartActivity(lp);
					this.Finish();

				}
				else if (title.Equals(Resources.GetString(Resource.String.popeye)))
				{
					Intent lp = new Intent(this, typeof(TabController));
					lp.PutExtra("selectedTab", 1);
					lp.PutExtra("categories", caria);
					this.StartActivity(lp);
					this.Finish();
				}
				else if (title.Equals(Resources.GetString(Resource.String.rewards)))
				{
					Intent lp = new Intent(this, typeof(TabController));
					lp.PutExtra("selectedTab", 2);
					lp.PutExtra("categories", caria);
					this.StartActivity(lp);
					this.Finish();
				}
				else if (title.Equals(Resources.GetString(Resource.String.najir)))
				{
					Intent lp = new Intent(this, typeof(TabController));
					lp.PutExtra("selectedTab", 3);
					lp.PutExtra("categories", caria);
					this.StartActivity(lp);
					this.Finish();
				}
				else if (title.Equals(Resources.GetString(Resource.String.my_profile)))
				{
					Intent lp = new Intent(this, typeof(ProfileScreen));
					lp.PutExtra("categories", caria);
					lp.PutExtra("caller", "SettingsScreen");
					this.StartActivity(lp);
					this.Finish();
				}
				else if (title.Equals(Resources.GetString(Resource.String.settings)))
				{
					// The settings item only closes the drawer, since this screen is already
					// shown.
					InvalidateOptionsMenu();
					dLayout.CloseDrawers();
				}
				else if(title.Equals(Resources.GetString(Resource.String.walkthrough))){
					// Setting "tutorial" to true before opening the walkthrough marks it to be
					// shown again.
					ISharedPreferencesEditor edit = prefs1.Edit();
				      edit.PutBoolean("tutorial", true);
				      edit.Apply();
					Intent walkthrough = new Intent(this, typeof(WalkthroughScreen));
			        walkthrough.PutExtra("categories", caria);
					walkthrough.PutExtra("caller", "SettingsScreen");
					this.StartActivity(walkthrough);
					this.Finish();
				}else
				{
					// Any title not matched above is handled as logout.
					Console.WriteLine(Resources.GetString(Resource.String.my_profile));
					//progress dialog to be shown on the screen.
					ProgressDialog progress = new ProgressDialog(this);
					progress.SetMessage(Resources.GetString(Resource.String.loading));
					progress.SetCancelable(false);
					progress.Show();

					//calling the logout method and pass the user token through parameters.
					string result = await executor.LogoutUser(prefs1.GetString("token", "dfgsdg"));
					// validates if the logout was successful or not
					if (!result.Equals("error"))
					{

						//if the logout is successful, it redirects to the login activity
						Intent main = new Intent(this, typeof(LoginScreen));
						ISharedPreferencesEditor edit = prefs1.Edit();
						edit.Remove("token");
						edit.Remove("email");
						edit.Remove("pass");
						edit.Apply();
						this.StartActivity(main);
						this.Finish();
					}
					else
					{
						//message displayed when the logout method returns an error.
						Toast.MakeText(this, Resource.String.rangeOnlineErr, Android.Widget.ToastLength.Short).Show();
					}

					// Reached on both outcomes, so the dialog closes whether or not logout worked.
					progress.Dismiss();
				}

			};

			// Closing the drawer refreshes the options menu.
			dLayout.DrawerClosed += delegate (object sender, DrawerLayout.DrawerClosedEventArgs args)
			{
				this.InvalidateOptionsMenu();
				DrawerLayout drawerLayout = sender as DrawerLayout;
				drawerLayout.CloseDrawers();
			};

			// The dialog has two buttons: positive stores language 0 with English, negative stores
			// 1 with the "gr" locale.
			languageKeeper.Click += delegate {
				Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
				builder.SetTitle(Resource.String.selectOne);
				builder.SetPositiveButton(Resource.String.english, delegate
				  {
					  ISharedPreferencesEditor edit = prefs1.Edit();
					  edit.PutInt("language", 0);
					  edit.Apply();
					  Java.Util.Locale locale = Java.Util.Locale.English;
					  Android.Content.Res.Resources res = Resources;
					  Android.Util.DisplayMetrics dm = res.DisplayMetrics;
					  Android.Content.Res.Configuration conf = res.Configuration;
					  conf.Locale = locale;
					  // The resources configuration and the default locale are both updated so
					  // that strings loaded after Recreate use the new language.
					  res.UpdateConfiguration(conf, dm);
					  lang.Text = this.Resources.GetText(Resource.String.language);
					  Java.Util.Locale.Default = locale;
		  			  this.Recreate();
				  });

				builder.SetNegativeButton(Resource.String.greek, delegate
				  {
					  ISharedPreferencesEditor edit = prefs1.Edit();
					  edit.PutInt("language", 1);
					  edit.Apply();
					  Java.Util.Locale locale = new Java.Util.Locale("gr");
					  Android.Content.Res.Resources res = Resources;
					  Android.Util.DisplayMetrics dm = res.DisplayMetrics;
					  Android.Content.Res.Configuration conf = res.Configuration;
					  conf.Locale = locale;
					  res.UpdateConfiguration(conf, dm);
					  Java.Util.Locale.Default = locale;
					  lang.Text = this.Resources.GetText(Resource.String.language);
					  this.Recreate();
				  });

				builder.Show();
			};

			// Network work below starts only when Utils.IsOnline reports a connection; offline,
			// the seekbar goes straight to the stored range.
			executor = await AsyncExecutor.NewInstance();
			//check the network connectivity, if it is available get the range from the server
			if (Utils.IsOnline(this))
			{
				//initialiser of our progress dialog
				ProgressDialog progress = new ProgressDialog(this);
				progress.SetMessage(this.Resources.GetString(Resource.String.loading));
				progress.SetCancelable(false);
				progress.Show();
				//we call the range method and pass the token as parameter
				string result = await executor.GetRange(prefs1.GetString("token", "fdgserg"));
				//check the result if its different from the "error" it stores the range otherwise it shows an error message on the ui to the user.
				if (!result.Equals("error"))
				{

					// Expects a JSON object whose "range" field holds text that int.Parse accepts.
					JObject json = JObject.Parse(result);
					var prefs = prefs1.Edit();
					// The server's "range" value is parsed as an int and overwrites the saved
					// range; the seekbar below then reads it back, so it shows the server value
					// when the call succeeds and the last saved value, or 5, otherwise.
					prefs.PutInt("range", int.Parse(json["range"].ToString()));
					prefs.Apply();
				}
				else
				{
					Toast.MakeText(this, Resource.String.rangeOnlineErr, Android.Widget.ToastLength.Short).Show();
				}

				progress.Dismiss();
			}

			// Example: with no saved range the seekbar starts at 5, and with distanceUnit 1 the
			// label reads 5 × 0.621 = 3.105 followed by the miles string.
			seekbar.Progress = prefs1.GetInt("range", 5);
			// distanceUnit 0 shows the raw value, 1 and 2 multiply it by 0.621 and 1094, and any
			// other value multiplies by 3281; OnStopTrackingTouch repeats the same mapping.
			if (prefs1.GetInt("distanceUnit", 0) == 0)
			{
				distance.Text = seekbar.Progress + " " + GetString(Resource.String.distanceUnitkm);
			}
			else if (prefs1.GetInt("distanceUnit", 0) == 1)
			{
				distance.Text = (seekbar.Progress * 0.621) + " " + GetString(Resource.String.distanceUnitmi);
			}
			else if (prefs1.GetInt("distanceUnit", 0) == 2)
			{
				distance.Text = (seekbar.Progress * 1094) + " " + GetString(Resource.String.distanceUnityd);
			}
			else 
			{
				distance.Text = (seekbar.Progress * 3281) + " " + GetString(Resource.String.distanceUnitfeet);
			}

			// The listener is attached only after the executor exists, so OnStopTrackingTouch can
			// always call SetRange.
			seekbar.SetOnSeekBarChangeListener(this);

			//set the notification preferences from the switches
			vibrateSwitch.CheckedChange += delegate
			{
				if (vibrateSwitch.Checked)
				{
					ISharedPreferencesEditor edit = prefs1.Edit();
					edit.PutBoolean("vibrate", true);
					edit.Apply();
				}
				else
				{
					ISharedPreferencesEditor edit = prefs1.Edit();
					edit.PutBoolean("vibrate", false);
					edit.Apply();
				}

			};
			vibrateSwitch.Checked = prefs1.GetBoolean("vibrate", true);

			soundSwitch.CheckedChange += delegate
			{
				if (soundSwitch.Checked)
				{
					ISharedPreferencesEditor edit = prefs1.Edit();
					edit.PutBoolean("sound", true);
					edit.Apply();
				}
				else
				{
					ISharedPreferencesEditor edit = prefs1.Edit();
					edit.PutBoolean("sound", false);
					edit.Apply();
				}

			};
			soundSwitch.Checked = prefs1.GetBoolean("sound", true);

			notificationSwitch.CheckedChange += delegate
			{

				if (notificationSwitch.Checked)
				{
					ISharedPreferencesEditor edit = prefs1.Edit();
					edit.PutBoolean("notification", true);
					edit.Apply();
				}
				else
				{
					ISharedPreferencesEditor edit = prefs1.Edit();
					edit.PutBoolean("notification", false);
					edit.Apply();
				}

			};
			notificationSwitch.Checked = prefs1.GetBoolean("notification", true);



		}


		/// <summary>
		/// Unregistering here pairs with the registration in OnCreate or OnResume.
		/// </summary>
		protected override void OnPause()
		{
			UnregisterReceiver(receiver);
			receiver = null;
			base.OnPause();
		}

		protected override void OnResume()
		{
			base.OnResume();
			// After OnCreate the receiver is still set, so the first OnResume registers nothing
			// extra.
			if (receiver == null)
			{
				receiver = new ConnectionBroadcastReceiver(connection);
				this.RegisterReceiver(receiver, new IntentFilter(Android.Net.ConnectivityManager.ConnectivityAction));
			}
		}

		protected override void OnStop()
		{
			// Any exception thrown while stopping is printed to the console rather than passed on.
			try
			{
				Task.Delay(500);
				base.OnStop();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.StackTrace);
			}
		}

		/// <summary>
		/// A null caller makes Equals throw NullReferenceException, which the catch turns into the
		/// default back behaviour.
		/// </summary>
		public override void OnBackPressed()
		{
			connection.PerformClick();
			try
			{
				if (caller.Equals("TabController"))
				{
					Intent lp = new Intent(this, typeof(TabController));
					lp.PutExtra("selectedTab", 0);
					lp.PutExtra("categories", caria);

					this.StartActivity(lp);
					this.Finish();
				}
				else if (caller.Equals("ProfileScreen"))
				{
					// Both TabController and ProfileScreen are opened with tab 0 and the
					// categories extra only.
					Intent main = new Intent(this, typeof(ProfileScreen));
					main.PutExtra("selectedTab", 0);
					main.PutExtra("categories", caria);
					this.StartActivity(main);
					this.Finish();
				}
				else if (caller.Equals("SettingsScreen"))
				{
					Intent settings = new Intent(this, typeof(SettingsScreen));
					settings.PutExtra("selectedTab", 0);
					settings.PutExtra("categories", caria);
					this.StartActivity(settings);
					this.Finish();
				}else
				{

					// Any other caller value is treated as the business profile, rebuilt from the
					// store details read in OnCreate.
					Intent reward = new Intent(this, typeof(BusinessProfileScreen));
					reward.PutExtra("categories", caria);
					reward.PutExtra("lat", stori.Lat);
					reward.PutExtra("lon", stori.Lon);
					reward.PutExtra("name", stori.Name);
					reward.PutExtra("distance", stori.KmString);
					reward.PutExtra("address", stori.Address);
					reward.PutExtra("ssid", stori.Ssid);
					reward.PutExtra("image", stori.ImageURL);
					reward.PutExtra("code", stori.Code);
					reward.PutExtra("isOpen", stori.IsOpen);
					reward.PutExtra("isFav", stori.IsFav);
					reward.PutExtra("category", stori.Category);
					this.StartActivity(reward);
					this.Finish();
				}
			}
			catch (System.NullReferenceException)
			{
				base.OnBackPressed();
				this.Finish();
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{

			int id = item.ItemId;
			// The toolbar's home button shows the menu icon and opens the drawer from the start
			// edge.
			if (id == Android.Resource.Id.Home)
			{
				dLayout.OpenDrawer(Android.Support.V4.View.GravityCompat.Start);
				return true;
			}


			return base.OnOptionsItemSelected(item);
		}

 
    /// <summary>
    /// Nothing is saved while dragging; the label and the server update wait until the touch ends.
    /// </summary>
    public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
    {
        seekBar.Progress = progress;
    }


    public void OnStartTrackingTouch(SeekBar seekBar)
    {
    }

    /// <summary>
    /// The label changes at once. The range preference is saved only after the server accepts the
    /// new value, so after a failure the stored range keeps its old value while the bar shows the
    /// new one.
    /// </summary>
    public async void OnStopTrackingTouch(SeekBar seekBar)
    {
		if (prefs1.GetInt("distanceUnit", 0) == 0)
		{
			distance.Text = seekBar.Progress + " " + GetString(Resource.String.distanceUnitkm);
		}
		else if (prefs1.GetInt("distanceUnit", 0) == 1)
		{
			distance.Text = (seekBar.Progress * 0.621) + " " + GetString(Resource.String.distanceUnitmi);
		}
		else if (prefs1.GetInt("distanceUnit", 0) == 2)
		{
			distance.Text = (seekBar.Progress * 1094) + " " + GetString(Resource.String.distanceUnityd);
		}
		else
		{
			distance.Text = (seekBar.Progress * 3281) + " " + GetString(Resource.String.distanceUnitfeet);
		}
	
		string result = await executor.SetRange(prefs1.GetString("token", "fdgserg"), seekBar.Progress);

		if (!result.Equals("error"))
		{
			ISharedPreferencesEditor edit = prefs1.Edit();
			edit.PutInt("range", seekBar.Progress);
			edit.Apply();
		}
		else
		{
			Toast.MakeText(this, Resource.String.rangeErr, Android.Widget.ToastLength.Short).Show();
		}
    }

}
}
