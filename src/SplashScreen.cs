using Android.App;
using Android.Content;
using Android.OS;

namespace ValraLor.Droid
{
    /// <summary>
    /// The app's start, also opened by a push notification; it hands over to LoginScreen.
    /// </summary>
    [Activity(Label = "ValraLor", MainLauncher = true)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(new Intent(this, typeof(LoginScreen)));
            Finish();
        }
    }
}
