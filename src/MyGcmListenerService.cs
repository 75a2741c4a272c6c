/*
 * Turns each incoming push message into a system notification. The message's "title" and "message"
 * extras are logged and passed to SendNotification. That method builds a notification which opens
 * SplashScreen when tapped. Messages with missing extras still produce a notification, with null
 * text.
 */
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.OS;
using Android.Util;

namespace ValraLor.Droid
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class MyGcmListenerService : GcmListenerService
    {
        public override void OnMessageReceived(string from, Bundle data)
        {
            string message = data.GetString("message");
            string title = data.GetString("title");
            Log.Debug("MyGcmListenerService", "From:    " + from);
            Log.Debug("MyGcmListenerService", "Message: " + message);
            Log.Debug("MyGcmListenerService", "Title: " + title);

            SendNotification(title, message);
        }

        void SendNotification(string title, string message)
        {
            var intent = new Intent(this, typeof(SplashScreen));
            // NewTask is needed to start an activity from a service context. ClearTop brings an
            // existing SplashScreen to the top instead of stacking a new one above it.
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);

            // OneShot lets the pending intent be sent only once.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

            // AutoCancel removes the notification when it is tapped. Default sound, vibration and
            // lights all apply.
            var notificationBuilder = new Notification.Builder(this)
                                           .SetSmallIcon(Resource.Drawable.navbarappicon)
                                           .SetContentTitle(title)
                                           .SetContentText(message)
                                           .SetDefaults(NotificationDefaults.All)
                                           .SetAutoCancel(true)
                                           .SetContentIntent(pendingIntent);

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);

            // The fixed id 0 makes each new message replace the one already shown, instead of
            // adding another.
            notificationManager.Notify(0, notificationBuilder.Build());
        }
    }
}
