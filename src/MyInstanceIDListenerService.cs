/*
 * Starts RegistrationIntentService whenever the instance ID token is refreshed, so the new token
 * is fetched, subscribed to topics and sent again.
 */
using Android.App;
using Android.Content;
using Android.Gms.Gcm.Iid;

namespace ValraLor.Droid
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" })]
    class MyInstanceIDListenerService : InstanceIDListenerService
    {
        public override void OnTokenRefresh()
        {
            Intent intent = new Intent(this, typeof(RegistrationIntentService));
            StartService(intent);
        }
    }
}
