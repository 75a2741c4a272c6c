/*
 * Runs in the background to register this device for push messages. OnHandleIntent gets a token
 * from InstanceID, subscribes it to each topic in Constants.Topics, then posts it to the app
 * server. Steps run in that order. IntentService runs it off the main thread, so the blocking
 * token call and Wait are allowed here. Any failure on the way is logged and swallowed, and
 * nothing retries it here.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using Android.OS;
using Android.Util;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Text;
using System.Net;
using ValraLor.Droid;

namespace ValraLor.Droid
{
    [Service(Exported = false)]
    class RegistrationIntentService : IntentService
    {
        public RegistrationIntentService() : base("RegistrationIntentService") { }

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                Log.Info("RegistrationIntentService", "Calling InstanceID.GetToken");
                // The token fetch, the subscriptions and the post happen as one step per service
                // instance.
                lock (this)
                {
                    var instanceID = InstanceID.GetInstance(this);
                    var token = instanceID.GetToken("YOUR_GCM_SENDER_ID",
                        GoogleCloudMessaging.InstanceIdScope, null);

                    Log.Info("RegistrationIntentService", "GCM Registration Token received");

                    // Subscribe
                    SubscribeToTopics(token, Constants.Topics);

                    // The app server needs the token to push to this device.
                    SendRegistrationToAppServer(token).Wait();
                }
            }
            catch (Exception e)
            {
                // Errors from the post arrive wrapped by Wait, so the message logged may be the
                // wrapper's.
                Log.Debug("RegistrationIntentService", "Failed to get a registration token: " + e.Message);
            }
        }

        /// <summary>
        /// Posts the token as JSON to the push-token endpoint; the server reply is only written to
        /// the console, and a failed post or an error reply throws.
        /// </summary>
        async Task SendRegistrationToAppServer(string token)
        {
            using(HttpClient client = new HttpClient(new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip })) {
                // Posting to an empty relative path sends the request to this base address itself.
                client.BaseAddress = new Uri(Constants.APISERVICE_process_push_token);

                UserDeviceInfo device = new UserDeviceInfo();
                device.deviceAuthenticationToken = token;
                device.deviceTokenCreationDate = "";
                device.deviceType = UserDeviceInfo.DeviceType.and;
                device.isActive = true;
                device.os_version = Build.VERSION.Release;

                await client.PostAsync(string.Empty,

                    new StringContent(JsonConvert.SerializeObject(device), Encoding.Default, "application/json")
                    
                ).ContinueWith((response) =>
                {
                    // Reading Result rethrows a failed post. EnsureSuccessStatusCode throws on a
                    // non-2xx status, and that exception flows back through the awaited
                    // continuation.
                    Console.WriteLine(response.Result.EnsureSuccessStatusCode());
                    Console.WriteLine("Token was sent to the server!");
                });
            }
            
        }

        void SubscribeToTopics(string token, string[] topics)
        {
            
			// An empty topic array subscribes to nothing and still lets the server post go ahead.
			foreach (string topic in topics)
			{

				GcmPubSub pubSub = GcmPubSub.GetInstance(this);
				// Each topic name is prefixed with "/topics/", so "news" becomes "/topics/news".
				pubSub.Subscribe(token, "/topics/" + topic, null);
			}
        }
    }
}
