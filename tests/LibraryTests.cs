/*
 * Calls the client library's AsyncExecutor and its parsers directly against the server fixture.
 * Most tests make a fresh executor, get a token from the fixture and parse the JSON string replies
 * with Newtonsoft JObject or JArray to check fields. The last test loads a second copy of the
 * library and calls it only through reflection, because the copy's types are not this context's
 * types and cannot be cast to them. The "server" collection runs these tests one after another
 * with the other suites, so changing the process-wide VALRALOR_URLS variable briefly does not race
 * with the device runs.
 */
using System;
using System.Linq;
using System.Runtime.Loader;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ValraLor.Tests
{
    /// <summary>The client library's jobs, run against the web-services stand-in.</summary>
    [Collection("server")]
    public class LibraryTests
    {
        /// <summary>
        /// The same point the main-screen tests see as the map circle's centre; here it is passed
        /// only to GetStores on the unreachable copy.
        /// </summary>
        const double Lat = 37.9755, Lon = 23.7348;
        readonly ServerFixture server;
        public LibraryTests(ServerFixture server) { this.server = server; }

        static Task<AsyncExecutor> Executor() => AsyncExecutor.NewInstance();

        /// <summary>
        /// Registers a fresh account, so that favourites, images and prizes changed by a test don't
        /// touch the fixture's shared user; fresh users log in with "pw1".
        /// </summary>
        async Task<(string email, string token)> NewUser()
        {
            string email = await server.NewUser();
            return (email, await server.Login(email, "pw1"));
        }

        [Fact]
        public async Task Notifications_AllAndOneStoresHistory()
        {
            var executor = await Executor();
            string token = await server.Login();
            JArray all = (JArray)JObject.Parse(await executor.GetAllNotifications(token))["rdata"];
            Assert.NotEmpty(all);
            string store = (string)all.First["store_id"];
            // Counts how many of all notifications belong to the first one's store, the size that
            // store's history must have.
            int count = all.Count(n => (string)n["store_id"] == store);
            JArray history = (JArray)JObject.Parse(await executor.GetNotificationHistory(token, store, 0))["rdata"];
            Assert.Equal(count, history.Count);
            Assert.All(history, n => Assert.Equal(store, (string)n["store_id"]));
            // With 1 as the last argument the same store's history comes back one entry shorter,
            // for example 3 entries with 0 and 2 with 1.
            Assert.Equal(count - 1, JObject.Parse(await executor.GetNotificationHistory(token, store, 1))["rdata"].Count());
        }

        [Fact]
        public async Task Parsers_ReadTheRepliesAndThrowOnAMissingKey()
        {
            var executor = await Executor();
            JObject reply = JObject.Parse(await executor.GetProfileInfo(await server.Login()));
            var user = new UserInfo();
            user.parse_user(reply);
            Assert.Equal((1, ServerFixture.Anna), (user.Id, user.Email));
            // A missing user_range falls back to 5.0 and an unparsable unumber to 0 without
            // throwing; only the later removal of uname makes parse_user throw.
            reply.Remove("user_range");
            reply["unumber"] = "twelve";
            user.parse_user(reply);
            Assert.Equal((0, 5.0), (user.Unumber, user.User_range));
            reply.Remove("uname");
            Assert.ThrowsAny<Exception>(() => new UserInfo().parse_user(reply));

            string gift = "{\"gifts_list\":[{\"offer_id\":4,\"gift_name\":\"Coffee\",\"gift_image\":\"a\",\"slot_link\":\"b\",\"action_time\":\"2026-01-02 10:00:00\",\"exchanged_date\":\"x\",\"gift_code\":\"C1\"}]}";
            var stats = new StatsInfo();
            // Four identical replies end up as one won, one denied and two pending offers, so the
            // reply's place in the array picks the list it fills.
            stats.parse(new[] { gift, gift, gift, gift });
            Assert.Equal((1, 1, 2), (stats.WonOffers.Count, stats.DeniedOffers.Count, stats.PendingOffers.Count));
            // action_time is read in its "yyyy-MM-dd HH:mm:ss" form, while an unparsable
            // exchanged_date gives DateTime.MinValue rather than an exception.
            Assert.Equal((new DateTime(2026, 1, 2, 10, 0, 0), DateTime.MinValue), (stats.WonOffers[0].Action_time, stats.WonOffers[0].Exchanged_date));
            Assert.ThrowsAny<Exception>(() => new StatsInfo().parse(new[] { "{\"stores\":[]}" }));
        }

        [Fact]
        public async Task ProfileImage_UploadedIsDownloadedBack()
        {
            var executor = await Executor();
            var (_, token) = await NewUser();
            var user = new UserInfo();
            user.parse_user(JObject.Parse(await executor.GetProfileInfo(token)));
            // 3000 bytes counting 0 to 255 and wrapping through the byte cast, so a truncated or
            // reordered download would not compare equal.
            byte[] image = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            Assert.Equal(1, (int)JObject.Parse(await executor.UpdateUserImage(token, image))["rs"]);
            Assert.Equal(image, await ImageDownloader.DownloadUserImage(user.Id));
        }

        [Fact]
        public async Task CancelAndReplay_DeniesThePendingPrizeAndPlaysAgain()
        {
            var executor = await Executor();
            var (_, token) = await NewUser();
            JObject won = JObject.Parse(await executor.GetWinningOffer(token, OfferWithPrizes));
            // The gift code of the prize just won is passed back. rs 1 means the request was
            // accepted, and gift stats of kind "2" then hold exactly that prize's name.
            JObject again = JObject.Parse(await executor.CancelAndReplay(token, "1", OfferWithPrizes, (string)won["gift_code"]));
            Assert.Equal(1, (int)again["rs"]);
            Assert.Equal(new[] { (string)won["rew_name"] }, JArray.Parse(await executor.GetGiftStats(token, "2")).Select(g => (string)g["rew_name"]));
        }

        const string OfferWithPrizes = "1";

        [Fact]
        public async Task UnreachableServer_GivesErrorUntilItIsReached()
        {
            // A second copy of the library, in its own load context, so its addresses are its own.
            string saved = Environment.GetEnvironmentVariable("VALRALOR_URLS");
            // Port 0 lets the OS pick a free port. Stopping the listener leaves nothing listening
            // there, so every request to it fails.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Environment.SetEnvironmentVariable("VALRALOR_URLS", "http://127.0.0.1:" + port + "/mb.geturls.php");
            try
            {
                var copy = new AssemblyLoadContext("unreachable", true).LoadFromAssemblyPath(typeof(AsyncExecutor).Assembly.Location);
                Type type = copy.GetType("ValraLor.AsyncExecutor");
                var made = (Task)type.GetMethod("NewInstance").Invoke(null, null);
                await made;
                object executor = made.GetType().GetProperty("Result").GetValue(made);
                // Reflection needs the full argument list, including the CancellationToken that a
                // direct call could leave to its default.
                Assert.Equal("error", await (Task<string>)type.GetMethod("GetStores").Invoke(executor, new object[] { "t", Lat, Lon, CancellationToken.None }));
                Assert.Equal("error", await (Task<string>)type.GetMethod("GetFavStores").Invoke(executor, new object[] { "t" }));
                // Once the server answers there, the next instance loads the addresses.
                var app = ValraLor.Server.ServerApp.Build(new[] { "--urls", "http://127.0.0.1:" + port });
                await app.StartAsync();
                await (Task)type.GetMethod("NewInstance").Invoke(null, null);
                // The first instance now reports the new address, so the addresses loaded by the
                // later NewInstance are shared by every instance of that copy.
                Assert.Equal("http://127.0.0.1:" + port + "/", type.GetMethod("GetServicesUrl").Invoke(executor, null));
                await app.StopAsync();
            }
            finally { Environment.SetEnvironmentVariable("VALRALOR_URLS", saved); }
        }
    }
}
