using System;
using System.Collections.Generic;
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
        const double Lat = 37.9755, Lon = 23.7348;
        readonly ServerFixture server;
        public LibraryTests(ServerFixture server) { this.server = server; }

        static Task<AsyncExecutor> Executor() => AsyncExecutor.NewInstance();

        async Task<(string email, string token)> NewUser()
        {
            string email = await server.NewUser();
            return (email, await server.Login(email, "pw1"));
        }

        [Fact]
        public async Task NewInstance_FindsTheAddressesOnTheServer()
        {
            var executor = await Executor();
            foreach (string url in new[] { executor.GetServicesUrl(), executor.GetUserImagesUrl(), executor.GetStoreImagesUrl(),
                                           executor.GetCategoryImagesUrl(), executor.GetCampaignImagesUrl() })
            {
                Assert.StartsWith(server.Url, url);
                Assert.EndsWith("/", url);
            }
        }

        [Fact]
        public async Task Login_TakesTheRightPasswordOnly()
        {
            var executor = await Executor();
            JObject ok = JObject.Parse(await executor.UserLogin(ServerFixture.Anna, ServerFixture.AnnaPass, Lat, Lon));
            Assert.Equal(1, (int)ok["rs"]);
            Assert.False(string.IsNullOrEmpty((string)ok["token"]));
            Assert.Equal(Enumerable.Range(1, ok["categories"].Count()), ok["categories"].Select(c => (int)c["cat_id"]));
            Assert.Equal(-1, (int)JObject.Parse(await executor.UserLogin(ServerFixture.Anna, "wrong", Lat, Lon))["rs"]);
            Assert.Equal(-1, (int)JObject.Parse(await executor.UserLogin("nobody@mail.example", ServerFixture.AnnaPass, Lat, Lon))["rs"]);
        }

        [Fact]
        public async Task Register_RefusesATakenOrEmptyEmail()
        {
            var executor = await Executor();
            var (email, token) = await NewUser();
            Assert.False(string.IsNullOrEmpty(token));
            Assert.Equal(-12, (int)JObject.Parse(await executor.UserRegister(email, "other"))["rs"]);
            Assert.Equal(-12, (int)JObject.Parse(await executor.UserRegister("", "other"))["rs"]);
        }

        [Fact]
        public async Task ForgotPassword_TheMailedCodeChangesIt()
        {
            var executor = await Executor();
            var (email, _) = await NewUser();
            Assert.Equal(-12, (int)JObject.Parse(await executor.SendSecretCode("nobody@mail.example"))["rs"]);
            Assert.Equal(1, (int)JObject.Parse(await executor.SendSecretCode(email))["rs"]);
            string code = server.MailedCode(email);
            Assert.Equal(-1, (int)JObject.Parse(await executor.ChangePasswordCode(email, code + "9", "new1", "new1"))["rs"]);
            Assert.Equal(-1, (int)JObject.Parse(await executor.ChangePasswordCode(email, code, "new1", "new2"))["rs"]);
            Assert.Equal(1, (int)JObject.Parse(await executor.ChangePasswordCode(email, code, "new1", "new1"))["rs"]);
            Assert.Equal(-1, (int)JObject.Parse(await executor.UserLogin(email, "pw1", Lat, Lon))["rs"]);
            Assert.Equal(1, (int)JObject.Parse(await executor.UserLogin(email, "new1", Lat, Lon))["rs"]);
        }

        [Fact]
        public async Task Logout_EndsTheToken()
        {
            var executor = await Executor();
            var (_, token) = await NewUser();
            Assert.NotEqual("error", await executor.GetFavStores(token));
            Assert.Equal(1, (int)JObject.Parse(await executor.LogoutUser(token))["rs"]);
            Assert.Equal("error", await executor.GetFavStores(token));
        }

        [Fact]
        public async Task Stores_NearAPointAreWithinRangeNearestFirst()
        {
            var executor = await Executor();
            string token = await server.Login();
            JArray stores = (JArray)JObject.Parse(await executor.GetStores(token, Lat, Lon, CancellationToken.None))["stores"];
            Assert.NotEmpty(stores);
            double last = 0;
            foreach (JToken s in stores)
            {
                double km = (double)s["store_distance"];
                Assert.InRange(km, last, 5);
                Assert.Equal(Km(Lat, Lon, (double)s["store_lat"], (double)s["store_lon"]), km, 1);
                last = km;
            }
            // Far from every store, none is within range.
            Assert.Empty(JObject.Parse(await executor.GetStores(token, 40.6, 22.9, CancellationToken.None))["stores"]);
        }

        static double Km(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Sqrt(a));
        }

        [Fact]
        public async Task FilteredStores_AreOfThePickedCategories()
        {
            var executor = await Executor();
            JArray stores = (JArray)JObject.Parse(await executor.GetFilteredStores(new List<int> { 1, 2 }, await server.Login(), Lat, Lon))["stores_list"];
            Assert.NotEmpty(stores);
            Assert.All(stores, s => Assert.Contains((int)s["store_cat_id"], new[] { 1, 2 }));
        }

        [Fact]
        public async Task Search_FindsByNameOrCategoryAndJoinsTheHistory()
        {
            var executor = await Executor();
            var (email, token) = await NewUser();
            JArray categories = (JArray)JObject.Parse(await executor.UserLogin(email, "pw1", Lat, Lon))["categories"];
            JToken category = categories.First;
            JArray results = (JArray)JObject.Parse(await executor.Search(token, "37.9755", "23.7348", ((string)category["cat_name"]).ToUpper()))["results"];
            Assert.NotEmpty(results);
            Assert.All(results, s => Assert.Equal((int)category["cat_id"], (int)s["store_cat_id"]));
            await executor.Search(token, "37.9755", "23.7348", "zzz");
            Assert.Equal("[" + ((string)category["cat_name"]).ToUpper() + ",zzz]", (string)JObject.Parse(await executor.GetSearchHistory(token))["history"]);
        }

        [Fact]
        public async Task Favourites_OfStoresAndCategoriesAreSetAndCleared()
        {
            var executor = await Executor();
            var (_, token) = await NewUser();
            JToken store = JObject.Parse(await executor.GetStores(token, Lat, Lon, CancellationToken.None))["stores"].First;
            int code = (int)store["store_id"];
            Assert.Equal(1, (int)JObject.Parse(await executor.SetStoreAsFavorite(code, token, 1))["rs"]);
            Assert.Equal(new[] { code }, JObject.Parse(await executor.GetFavStores(token))["stores"].Select(s => (int)s["code"]));
            Assert.Equal(1, (int)JObject.Parse(await executor.GetStores(token, Lat, Lon, CancellationToken.None))["stores"].First(s => (int)s["store_id"] == code)["store_isfav"]);
            await executor.SetStoreAsFavorite(code, token, 0);
            Assert.Empty(JObject.Parse(await executor.GetFavStores(token))["stores"]);

            Assert.Equal(1, (int)JObject.Parse(await executor.SetCategoryAsFavorite(2, token, 1))["rs"]);
            Assert.Equal(new[] { 2 }, JObject.Parse(await executor.GetFavCats(token))["categories"].Select(c => (int)c["cat_id"]));
            await executor.SetCategoryAsFavorite(2, token, 0);
            Assert.Empty(JObject.Parse(await executor.GetFavCats(token))["categories"]);
        }

        [Fact]
        public async Task Gifts_AreListedByFlag()
        {
            var executor = await Executor();
            string token = await server.Login();
            var names = new List<string>();
            foreach (string flag in new[] { "1", "2", "3" })
            {
                JArray gifts = JArray.Parse(await executor.GetGiftStats(token, flag));
                Assert.NotEmpty(gifts);
                Assert.All(gifts, g => DateTime.Parse((string)g["g_expiration"]));
                names.AddRange(gifts.Select(g => (string)g["rew_name"]));
            }
            Assert.Equal(names.Count, names.Distinct().Count());
        }

        [Fact]
        public async Task Notifications_AllAndOneStoresHistory()
        {
            var executor = await Executor();
            string token = await server.Login();
            JArray all = (JArray)JObject.Parse(await executor.GetAllNotifications(token))["rdata"];
            Assert.NotEmpty(all);
            string store = (string)all.First["store_id"];
            int count = all.Count(n => (string)n["store_id"] == store);
            JArray history = (JArray)JObject.Parse(await executor.GetNotificationHistory(token, store, 0))["rdata"];
            Assert.Equal(count, history.Count);
            Assert.All(history, n => Assert.Equal(store, (string)n["store_id"]));
            Assert.Equal(count - 1, JObject.Parse(await executor.GetNotificationHistory(token, store, 1))["rdata"].Count());
        }

        [Fact]
        public async Task Profile_InfoIsUpdatedAndTheRangeKept()
        {
            var executor = await Executor();
            var (email, token) = await NewUser();
            Assert.Equal(1, (int)JObject.Parse(await executor.UpdateProfileInfo(token, "Eleni", "Papa", "2101234567", "Ermou", "12", "1990-05-17"))["rs"]);
            var user = new UserInfo();
            user.parse_user(JObject.Parse(await executor.GetProfileInfo(token)));
            Assert.Equal(("Eleni", "Papa", "2101234567", "Ermou", 12, "1990-05-17", email),
                         (user.Uname, user.Usurname, user.Utelephone, user.Uaddress, user.Unumber, user.Birthday, user.Email));
            Assert.Equal(5, (int)JObject.Parse(await executor.GetRange(token))["range"]);
            Assert.Equal(1, (int)JObject.Parse(await executor.SetRange(token, 8))["rs"]);
            Assert.Equal(8, (int)JObject.Parse(await executor.GetRange(token))["range"]);
        }

        [Fact]
        public async Task Parsers_ReadTheRepliesAndThrowOnAMissingKey()
        {
            var executor = await Executor();
            JObject reply = JObject.Parse(await executor.GetProfileInfo(await server.Login()));
            var user = new UserInfo();
            user.parse_user(reply);
            Assert.Equal((1, ServerFixture.Anna), (user.Id, user.Email));
            reply.Remove("user_range");
            user.parse_user(reply);
            Assert.Equal(5, user.User_range);
            reply.Remove("uname");
            Assert.ThrowsAny<Exception>(() => new UserInfo().parse_user(reply));

            string gift = "{\"gifts_list\":[{\"offer_id\":4,\"gift_name\":\"Coffee\",\"gift_image\":\"a\",\"slot_link\":\"b\",\"action_time\":\"2026-01-02 10:00:00\",\"exchanged_date\":\"x\",\"gift_code\":\"C1\"}]}";
            var stats = new StatsInfo();
            stats.parse(new[] { gift, gift, gift, gift });
            Assert.Equal((1, 1, 2), (stats.WonOffers.Count, stats.DeniedOffers.Count, stats.PendingOffers.Count));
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
            byte[] image = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            Assert.Equal(1, (int)JObject.Parse(await executor.UpdateUserImage(token, image))["rs"]);
            Assert.Equal(image, await ImageDownloader.DownloadUserImage(user.Id));
        }

        [Fact]
        public async Task ImageDownloads_GetTheServersImages()
        {
            byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G' };
            foreach (Task<byte[]> download in new[] { ImageDownloader.DownloadPromoImage(1, "a"), ImageDownloader.DownloadStoreImage(1),
                ImageDownloader.DownloadStoreIcon(1), ImageDownloader.DownloadCategoryImage(1), ImageDownloader.DownloadUserImage(2) })
                Assert.Equal(png, (await download).Take(4));
        }

        [Fact]
        public async Task Offers_PlayWinsUntilThePrizesRunOutAndCancelReplays()
        {
            var executor = await Executor();
            var (_, token) = await NewUser();
            JArray offers = (JArray)JObject.Parse(await executor.GetStoreOffers(token, OfferStore))["offers"];
            string offer = (string)offers.First(o => (string)o["offer_id"] == OfferWithPrizes)["offer_id"];
            JObject won = JObject.Parse(await executor.GetWinningOffer(token, offer));
            Assert.Equal(1, (int)won["won"]);
            Assert.Contains((string)won["rew_name"], JArray.Parse(await executor.GetGiftStats(token, "3")).Select(g => (string)g["rew_name"]));

            JObject again = JObject.Parse(await executor.CancelAndReplay(token, "1", offer, (string)won["gift_code"]));
            Assert.Equal(1, (int)again["rs"]);
            Assert.Single(JArray.Parse(await executor.GetGiftStats(token, "2")));
            Assert.Equal(0, (int)JObject.Parse(await executor.GetWinningOffer(token, OfferWithoutPrizes))["won"]);
        }

        const int OfferStore = 1;
        const string OfferWithPrizes = "1", OfferWithoutPrizes = "2";

        [Fact]
        public async Task UnreachableServer_GivesError()
        {
            // A second copy of the library, in its own load context, so its addresses are its own.
            string saved = Environment.GetEnvironmentVariable("VALRALOR_URLS");
            Environment.SetEnvironmentVariable("VALRALOR_URLS", "http://127.0.0.1:1/mb.geturls.php");
            try
            {
                var copy = new AssemblyLoadContext("unreachable", true).LoadFromAssemblyPath(typeof(AsyncExecutor).Assembly.Location);
                Type type = copy.GetType("ValraLor.AsyncExecutor");
                var made = (Task)type.GetMethod("NewInstance").Invoke(null, null);
                await made;
                object executor = made.GetType().GetProperty("Result").GetValue(made);
                Assert.Equal("error", await (Task<string>)type.GetMethod("GetStores").Invoke(executor, new object[] { "t", Lat, Lon, CancellationToken.None }));
                Assert.Equal("error", await (Task<string>)type.GetMethod("GetFavStores").Invoke(executor, new object[] { "t" }));
            }
            finally { Environment.SetEnvironmentVariable("VALRALOR_URLS", saved); }
        }
    }
}
