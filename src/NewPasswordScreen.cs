/*
 * Lets a user set a new password using a code and the address passed in the "email" extra. The
 * button handler checks connectivity and shows a non-cancelable progress dialog. It then awaits
 * ChangePasswordCode with the code and both password fields exactly as typed. A reply of "error",
 * or an "rs" other than "1", keeps the user here with a message, while success returns to a new
 * LoginScreen through OnBackPressed. A connectivity receiver lives between OnResume and OnPause to
 * drive the connection banner.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;

namespace ValraLor.Droid
{
    /// <summary>
    /// Sets a new password with the code e-mailed by ForgotScreen's request, for the "email" extra.
    /// </summary>
    [Activity(Label = "NewPasswordScreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class NewPasswordScreen : AppCompatActivity
    {
        private ConnectionBroadcastReceiver receiver;
        private TextView connection;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.NewPasswordScreen);
            connection = FindViewById<TextView>(Resource.Id.connection);
            EditText code = FindViewById<EditText>(Resource.Id.secretCode);
            EditText pass = FindViewById<EditText>(Resource.Id.newPassword);
            EditText confPass = FindViewById<EditText>(Resource.Id.confirmPassword);

            connection.Click += (b, e) => connection.Visibility = ViewStates.Gone;
            // Nothing is checked locally: empty fields and mismatched passwords are sent as typed
            // and judged only by the server's "rs".
            FindViewById<Button>(Resource.Id.changePassword).Click += async (b, e) =>
            {
                if (!Utils.IsOnline(this))
                {
                    Toast.MakeText(this, Resource.String.noconn, ToastLength.Short).Show();
                    return;
                }
                var progress = new ProgressDialog(this);
                progress.SetMessage(Resources.GetString(Resource.String.checking));
                progress.SetCancelable(false);
                progress.Show();
                AsyncExecutor executor = await AsyncExecutor.NewInstance();
                // The e-mail is read from the intent on each tap, so a missing "email" extra
                // passes null to the request.
                string result = await executor.ChangePasswordCode(Intent.GetStringExtra("email"), code.Text, pass.Text, confPass.Text);
                progress.Dismiss();
                if (result.Equals("error"))
                {
                    Toast.MakeText(this, Resource.String.error, ToastLength.Short).Show();
                }
                else if (JObject.Parse(result)["rs"].ToString().Equals("1"))
                {
                    Toast.MakeText(this, Resource.String.password_changed, ToastLength.Short).Show();
                    // Success reuses the back path, so both success and back finish into a fresh
                    // LoginScreen.
                    OnBackPressed();
                }
                else
                {
                    Toast.MakeText(this, Resource.String.password_not_changed, ToastLength.Short).Show();
                }
            };
        }

        protected override void OnResume()
        {
            base.OnResume();
            // A new receiver on each resume, paired with the unregister in OnPause.
            receiver = new ConnectionBroadcastReceiver(connection);
            RegisterReceiver(receiver, new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
        }

        protected override void OnPause()
        {
            UnregisterReceiver(receiver);
            base.OnPause();
        }

        /// <summary>
        /// Back, and a changed password, open a new LoginScreen, as ForgotScreen's back does.
        /// </summary>
        public override void OnBackPressed()
        {
            StartActivity(new Intent(this, typeof(LoginScreen)));
            Finish();
        }
    }
}
