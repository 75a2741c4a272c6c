/*
 * Logs a user in, or registers them, with the e-mail and password fields, and keeps the session in
 * the private "draretordroid" preferences. OnCreate wires the buttons, then replays a saved e-mail
 * and password through OnLogin so a returning user skips the form. OnLogin and OnRegister both
 * pass through CanSend and a non-cancelable progress dialog before awaiting an AsyncExecutor call.
 * Only a successful log-in writes preferences and leaves the screen. A connectivity receiver is
 * registered in OnResume and removed in OnPause, so it exists only while the screen is in the
 * foreground.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;

namespace ValraLor.Droid
{
    /// <summary>
    /// Log-in and registration by e-mail and password. A log-in stores the session in
    /// "draretordroid" and opens the walkthrough the first time, the main screen after it.
    /// </summary>
    [Activity(Label = "LoginScreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LoginScreen : AppCompatActivity
    {
        private EditText email;
        private EditText password;
        /// <summary>
        /// Opened in OnCreate; OnLogin writes "token", "email" and "pass" here, and the next
        /// OnCreate reads the last two back.
        /// </summary>
        private ISharedPreferences prefs1;
        /// <summary>
        /// Replaced on every OnResume, and that same instance is unregistered in OnPause, so each
        /// registration is paired with its removal.
        /// </summary>
        private ConnectionBroadcastReceiver receiver;
        private TextView connection;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.LoginScreen);
            prefs1 = GetSharedPreferences("draretordroid", FileCreationMode.Private);
            connection = FindViewById<TextView>(Resource.Id.connection);
            email = FindViewById<EditText>(Resource.Id.loginEmail);
            password = FindViewById<EditText>(Resource.Id.loginPassword);

            // The connection banner hides itself on tap; the receiver may show it again on the
            // next connectivity change.
            connection.Click += (b, e) => connection.Visibility = ViewStates.Gone;
            FindViewById<Button>(Resource.Id.loginButton).Click += OnLogin;
            FindViewById<Button>(Resource.Id.registerButton).Click += OnRegister;
            FindViewById<TextView>(Resource.Id.forgot).Click += (b, e) =>
            {
                StartActivity(new Intent(this, typeof(ForgotScreen)));
                Finish();
            };

            // A kept session logs in at once, through the log-in path, with the kept e-mail and password.
            email.Text = prefs1.GetString("email", "");
            password.Text = prefs1.GetString("pass", "");
            // Both saved values must be non-empty; otherwise the user simply sees the form,
            // prefilled with whatever was stored.
            if (email.Text.Length > 0 && password.Text.Length > 0)
            {
                OnLogin(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// False, with its message shown, when a field is empty or the device is offline.
        /// </summary>
        private bool CanSend()
        {
            if (email.Text.Length == 0 || password.Text.Length == 0)
            {
                Toast.MakeText(this, Resource.String.fill_fields, ToastLength.Short).Show();
                return false;
            }
            if (!Utils.IsOnline(this))
            {
                Toast.MakeText(this, Resource.String.noconn, ToastLength.Short).Show();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Non-cancelable, so the back key cannot dismiss it; each caller dismisses it itself once
        /// its awaited request returns.
        /// </summary>
        private ProgressDialog ShowProgress()
        {
            var progress = new ProgressDialog(this);
            progress.SetMessage(Resources.GetString(Resource.String.checking));
            progress.SetCancelable(false);
            progress.Show();
            return progress;
        }

        private async void OnLogin(object sender, EventArgs e)
        {
            if (!CanSend())
            {
                return;
            }
            // Without a provider the position would never come.
            if (!Utils.IsGpsEnabled(this))
            {
                Toast.MakeText(this, Resource.String.GpsDisabled, ToastLength.Short).Show();
                return;
            }
            var progress = ShowProgress();
            // The position is sent with the log-in and kept in the preferences for the main screen.
            Location location = await Utils.GetLocation(this, prefs1, LocationListener.NewInstance(prefs1));
            AsyncExecutor executor = await AsyncExecutor.NewInstance();
            // UserLogin gives the empty string, not "error", when the request fails.
            string result = await executor.UserLogin(email.Text, password.Text, location.Latitude, location.Longitude);
            progress.Dismiss();
            if (result.Length == 0)
            {
                Toast.MakeText(this, Resource.String.error, ToastLength.Short).Show();
                return;
            }
            JObject j = JObject.Parse(result);
            // A reply whose "rs" is not "1" counts as a wrong log-in, and the stored session is
            // left as it was, so an automatic log-in with stale values ends on the form with this
            // message.
            if (!j["rs"].ToString().Equals("1"))
            {
                Toast.MakeText(this, Resource.String.wrong_login, ToastLength.Short).Show();
                return;
            }
            // The token is what other screens send with their requests; the e-mail and password
            // are kept for the next automatic log-in in OnCreate.
            var edit = prefs1.Edit();
            edit.PutString("token", j["token"].ToString());
            edit.PutString("email", email.Text);
            edit.PutString("pass", password.Text);
            edit.Apply();

            Intent intent;
            // "tutorial" defaults to true, so until false is stored under it, a log-in opens
            // WalkthroughScreen, which is told through "caller" where to continue.
            if (prefs1.GetBoolean("tutorial", true))
            {
                intent = new Intent(this, typeof(WalkthroughScreen));
                intent.PutExtra("caller", "TabController");
            }
            else
            {
                intent = new Intent(this, typeof(TabController));
            }
            // The server's "categories" value goes as a string extra to whichever screen opens,
            // and is passed onward from there.
            intent.PutExtra("categories", j["categories"].ToString());
            StartActivity(intent);
            Finish();
        }

        private async void OnRegister(object sender, EventArgs e)
        {
            if (!CanSend())
            {
                return;
            }
            var progress = ShowProgress();
            AsyncExecutor executor = await AsyncExecutor.NewInstance();
            string result = await executor.UserRegister(email.Text, password.Text);
            progress.Dismiss();
            // Registration checks the literal "error" marker, unlike the log-in path above;
            // whatever the outcome, the user stays on this screen to log in.
            if (result.Equals("error"))
            {
                Toast.MakeText(this, Resource.String.error, ToastLength.Short).Show();
                return;
            }
            string rs = JObject.Parse(result)["rs"].ToString();
            if (rs.Equals("1"))
            {
                Toast.MakeText(this, Resource.String.registered, ToastLength.Short).Show();
            }
            else if (rs.Equals("-12"))
            {
                Toast.MakeText(this, Resource.String.email_taken, ToastLength.Short).Show();
            }
            else
            {
                Toast.MakeText(this, Resource.String.registererror, ToastLength.Short).Show();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            receiver = new ConnectionBroadcastReceiver(connection);
            RegisterReceiver(receiver, new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
        }

        protected override void OnPause()
        {
            UnregisterReceiver(receiver);
            base.OnPause();
        }

        /// <summary>
        /// The first screen of a logged-out user: back leaves the app, as the main screen's back does.
        /// </summary>
        public override void OnBackPressed()
        {
            // Exit(0) ends the process right after finishing the activity, so no earlier activity
            // is brought back.
            Finish();
            Java.Lang.JavaSystem.Exit(0);
        }
    }
}
