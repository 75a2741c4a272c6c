/*
 * Lets a user who forgot the password request a reset code by email and then move on to
 * NewPasswordScreen. The send button checks connectivity, shows a blocking progress dialog, calls
 * AsyncExecutor.SendSecretCode and reads the rs field of the JSON reply; on success an alert leads
 * on with the typed email. The "already" link goes to NewPasswordScreen directly, without any
 * request. A ConnectionBroadcastReceiver tied to the connection banner is registered in OnResume
 * and unregistered in OnPause, and Back returns to LoginScreen.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Views.InputMethods;
using Newtonsoft.Json.Linq;
using Android.Views.Animations;
using Android.Graphics;

namespace ValraLor.Droid
{
    [Activity(Label = "ForgotScreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ForgotScreen : AppCompatActivity
    {
        private Button next;
        private EditText emailToSend;
        private AsyncExecutor executor;
        
        ConnectionBroadcastReceiver receiver;
        TextView connection;
        TextView already;

        public ForgotScreen()
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The no-title feature is requested before any content is set, which Android requires
            // for window features.
            this.Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);

            Android.Views.Window window = this.Window;

            // The strict comparison skips Lollipop itself, so the status bar is coloured only from
            // the next API level up.
            if (Android.OS.Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
            {
                window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                window.SetStatusBarColor(Color.ParseColor("#303F9F"));
            }

            this.SetContentView(Resource.Layout.ForgotScreenLayout);
            connection = FindViewById<TextView>(Resource.Id.connection);
            next = FindViewById<Button>(Resource.Id.next);
            emailToSend = FindViewById<EditText>(Resource.Id.emailToSend);
            already = FindViewById<TextView>(Resource.Id.already);

            // Tapping the banner fades it out over 1.5 seconds, then sets alpha 0 and Gone so it
            // stays hidden after the animation ends.
            connection.Click += (b, e) =>
            {

                AlphaAnimation outAnimation = new AlphaAnimation(1f, 0f);
                outAnimation.FillAfter = true;
                outAnimation.Duration = 1500;
                outAnimation.Interpolator = new AccelerateDecelerateInterpolator();
                outAnimation.AnimationEnd += (v, @as) =>
                {
                    connection.Alpha = 0;
                    connection.Visibility = ViewStates.Gone;
                };
                connection.StartAnimation(outAnimation);
            };

            emailToSend.FocusChange += (sender, args) =>
            {
                if (!args.HasFocus)
                {
                    HideKeyboard(emailToSend);
                }
            };

            // Any non-empty text is accepted and passed as the "email" extra; empty text shows the
            // email toast instead.
            already.Click += (b, e) => {
                if (emailToSend.Text.Length > 0)
                {
                    Intent intent = new Intent(this, typeof(NewPasswordScreen));
                    intent.PutExtra("email", emailToSend.Text);
                    this.StartActivity(intent);
                } else
                {
                    Toast.MakeText(this, Resource.String.email, ToastLength.Short).Show();
                }
                
            };


            // Both widths are 70% of the screen width in pixels, with the multiplication done
            // before the division: a 1080 px screen gives 7 * 1080 / 10 = 756.
            next.LayoutParameters.Width = 7 * this.Resources.DisplayMetrics.WidthPixels / 10;
            emailToSend.LayoutParameters.Width = 7 * this.Resources.DisplayMetrics.WidthPixels / 10;

            next.Click += async (b, e) => {

                if (Utils.IsOnline(this))
                {
                    var progress = new Android.App.ProgressDialog(this);
                    progress.SetMessage(this.Resources.GetString(Resource.String.checking));
                    progress.SetCancelable(false);
                    progress.Show();

                    // The executor is stored in a field and created again on every tap.
                    executor = await AsyncExecutor.NewInstance ();

                    String result = await executor.SendSecretCode(emailToSend.Text);
                    // The executor reports failure with the literal string "error"; any other
                    // reply is read as a JSON object with an rs field.
                    if (!result.Equals("error"))
                    {
                        JObject resultObject = JObject.Parse(result);
                        progress.Hide();


                        // An rs of "1" shows the alert whose OK button opens NewPasswordScreen,
                        // "-12" shows the email message, and any other value shows the generic
                        // registration error.
                        if (resultObject["rs"].ToString().Equals("1"))
                        {

                            var alert = new Android.Support.V7.App.AlertDialog.Builder(this);
                            alert.SetTitle(Resource.String.hello);
                            alert.SetMessage(Resource.String.play);
                            alert.SetPositiveButton("OK", OnAlertOk);
                            alert.Show();                            
                        }
                        else if (resultObject["rs"].ToString().Equals("-12"))
                        {
                            Toast.MakeText(this, Resource.String.email, ToastLength.Short).Show();
                        }
                        else
                        {
                            Toast.MakeText(this, Resource.String.registererror, ToastLength.Short).Show();
                        }
                    }
                    else
                    {
                        // The dialog cannot be cancelled by the user, so it is hidden on both
                        // reply paths.
                        progress.Hide();
                        Toast.MakeText(this, Resource.String.error, ToastLength.Short).Show();
                    }
                }
                else
                {
                    Toast.MakeText(this, Resource.String.noconn, ToastLength.Short).Show();
                }

            };

        }

        /// <summary>
        /// A new receiver is created on each resume and unregistered on each pause, so every
        /// registration is paired with one removal while the screen is visible.
        /// </summary>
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
        /// Back starts LoginScreen and finishes this screen instead of using the default back
        /// behaviour.
        /// </summary>
        public override void OnBackPressed()
        {
            Intent intent = new Intent(this, typeof(LoginScreen));
            StartActivity(intent);
            Finish();
        }

        private void HideKeyboard(View view)
        {
            var inputMethodManager = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, 0);
        }

        /// <summary>
        /// Unlike Back, this leaves ForgotScreen on the stack, so returning from NewPasswordScreen
        /// comes back here.
        /// </summary>
        private void OnAlertOk(object sender, DialogClickEventArgs args)
        {
            Intent intent = new Intent(this, typeof(NewPasswordScreen));
            intent.PutExtra("email", emailToSend.Text);
            this.StartActivity(intent);
        }
    }
}
