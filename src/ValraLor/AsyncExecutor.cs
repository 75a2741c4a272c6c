/*
 * Wraps a set of HTTP endpoints of one web service behind a single shared executor and a single
 * shared HttpClient. NewInstance creates the executor once, then starts or rejoins one load of a
 * JSON document that supplies a base service address and four image addresses, and it returns only
 * after that load has finished. Each service method appends its endpoint name and query values to
 * the loaded base address, sends a GET or POST, and returns the response body as text. Failures
 * are logged to the console and come back as an empty or "error" result instead of an exception,
 * so callers must check the returned string.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Net.Http.Headers;
using ModernHttpClient;

namespace ValraLor
{
    /// <summary>
    /// All state lives in static fields, so the one instance handed out by NewInstance and every
    /// getter share the same addresses and client. The constructor is private, so instances are
    /// only obtained through NewInstance.
    /// </summary>
    public class AsyncExecutor
    {
        //Service Urls
        private static string initializeUrl;
        /// <summary>
        /// Filled by InitializeDaUrls from the loaded JSON. After a failed load each one holds
        /// "break", and NewInstance reads that value to decide whether to load again. Service
        /// methods concatenate endpoint names straight onto servicesUrl, so its value is used as a
        /// plain prefix.
        /// </summary>
        private static string servicesUrl;
        private static string imagesUsersUrl;
        private static string imagesStoresUrl;
        private static string imagesCatsUrl;
        private static string imagesOffersUrl;

        //HttpClient 'Singleton'
        private static HttpClient client;
        /// <summary>
        /// Created once, under urlsGate, and returned by every NewInstance call.
        /// </summary>
        private static AsyncExecutor singletonExecutor;
        //The load of the service urls that every caller waits for
        private static Task urlsLoad;
        /// <summary>
        /// Guards two things: the creation of singletonExecutor, and the choice between reusing
        /// urlsLoad or starting a new load. Because of it, two callers that arrive together share
        /// one request.
        /// </summary>
        private static readonly object urlsGate = new object();
        /// <summary>
        /// Sets the address of the URL document. When the VALRALOR_URLS environment variable is
        /// set, its value replaces the built-in address. It writes a static field, but it runs only
        /// once, because NewInstance creates the single instance under the lock.
        /// </summary>
        private AsyncExecutor()
        {
            initializeUrl = "https://www.quaneno.example/gnw/services/mb.geturls.php";
            initializeUrl = Environment.GetEnvironmentVariable("VALRALOR_URLS") ?? initializeUrl;
        }

        /// <summary>
        /// Returns the shared executor once the URL load has finished. The task is copied to a
        /// local inside the lock and awaited outside it, because await is not allowed in a lock
        /// block. Holding the lock for the whole request would also stall other callers.
        /// InitializeDaUrls catches its own failures, so awaiting here does not throw for a failed
        /// request: the executor comes back with "break" addresses, and the next call starts a
        /// fresh load.
        /// </summary>
        public static async Task<AsyncExecutor> NewInstance()
        {
            Task load;
            lock (urlsGate)
            {
                if(singletonExecutor == null)
                {
                    singletonExecutor = new AsyncExecutor();
                }
                // A caller that comes while the urls load waits for that load; a load that failed
                // left "break" in the urls, so it is made again.
                if (urlsLoad == null || (urlsLoad.IsCompleted && servicesUrl == "break"))
                {
                    // InitializeDaUrls runs synchronously up to its first await, so the null check
                    // and the creation of the HttpClient happen while the lock is still held. As a
                    // result only one client is ever built.
                    urlsLoad = InitializeDaUrls();
                }
                load = urlsLoad;
            }
            await load;
            return singletonExecutor;
        }

        /// <summary>
        /// Creates the shared client on first use, then fetches the URL document and copies five of
        /// its fields into the static address fields. Any failure lands in the catch: a failed
        /// request, a non-success status, invalid JSON, or a missing key. For a missing key, the
        /// indexer returns null and the following ToString throws. The catch then sets all five
        /// fields to "break", which overwrites any fields already assigned from a partly valid
        /// document.
        /// </summary>
        private static async Task InitializeDaUrls()
        {
            if (client == null)
            {
                client = new HttpClient(new NativeMessageHandler());
                    // The 20-second timeout covers every call made through this shared client. A
                    // request that runs longer fails and ends in the calling method's catch block.
                    client.Timeout = TimeSpan.FromSeconds(20);
            }
                
            try
            {
                HttpResponseMessage urls = await client.GetAsync(initializeUrl);
                // A non-2xx status, such as 404, throws here and takes the catch path, so an error
                // page is never parsed as the URL document.
                urls.EnsureSuccessStatusCode();

                string urlAsString = await urls.Content.ReadAsStringAsync();
                JObject jobjUrls = JObject.Parse(urlAsString);

                // ToString on a JSON string value gives the raw text without quotes, which is what
                // the plain concatenation in the service methods needs.
                servicesUrl = jobjUrls["services"].ToString();
                imagesUsersUrl = jobjUrls["userimages"].ToString();
                imagesStoresUrl = jobjUrls["storeimages"].ToString();
                imagesCatsUrl = jobjUrls["categories_icons"].ToString();
                imagesOffersUrl = jobjUrls["offers"].ToString();
            }
            catch(Exception ex)
            {
                 Console.WriteLine(string.Format("Exception at InitializeUrls: {0}", ex.Message));
                 // "break" is the failure flag that NewInstance tests; only servicesUrl is checked
                 // there, but all five fields are set for consistency.
                 servicesUrl = "break";
                 imagesUsersUrl = "break";
                 imagesStoresUrl = "break";
                 imagesCatsUrl = "break";
                 imagesOffersUrl = "break";
            }
        }

        /// <summary>
        /// Posts the credentials and the position as a form and returns the response body. Unlike
        /// the other service methods, it returns an empty string on any failure rather than
        /// "error", so callers must test for empty text.
        /// </summary>
        public async Task<string> UserLogin(string email, string password, double lat, double lon)
        {
            string result = string.Empty;
            try
            {
                // After a failed URL load, uri becomes "breakmb.login.php/". That is a relative
                // address the client has no base for, so the call fails and returns the failure
                // result.
                var uri = servicesUrl + "mb.login.php/";

                // lat and lon are formatted with en-GB so the decimal separator is a dot whatever
                // the device culture. For example, 37.98 is sent as "37.98", even where the
                // current culture would write "37,98".
                FormUrlEncodedContent post = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("email", email),
                    new KeyValuePair<string, string>("password", password),
                    new KeyValuePair<string, string>("lat", lat.ToString(CultureInfo.GetCultureInfo("en-GB"))),
                    new KeyValuePair<string, string>("lon", lon.ToString(CultureInfo.GetCultureInfo("en-GB"))),
                });

                HttpResponseMessage response = await client.PostAsync(uri, post);
                // A non-2xx status throws here, and the method then returns an empty string.
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                result = string.Empty;
                Console.WriteLine(string.Format("Exception at Login Service: {0}", ex.Message));
            }
            return result;
        }

        /// <summary>
        /// Posts email and password as a form and returns the body, or "error" after any exception.
        /// The three catch blocks differ only in the prefix they log; each one yields the same
        /// "error" result.
        /// </summary>
        public async Task<string> UserRegister(string email, string password)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.register.php/";

                FormUrlEncodedContent post = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("email", email),
                    new KeyValuePair<string, string>("password", password)
                });
               
                HttpResponseMessage response = await client.PostAsync(uri, post);
                response.EnsureSuccessStatusCode();

                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at UserRegister Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at UserRegister Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at UserRegister Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Sends the token as a query value and returns the body or "error". The token is appended
        /// without escaping, so it enters the URI exactly as given.
        /// </summary>
        public async Task<string> GetFavStores(string token)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.getfavstoreslist.php/?token=" + token;

                HttpResponseMessage response = await client.GetAsync(uri);
                // Any non-2xx status throws here, so the caller sees "error" rather than the
                // server's error body. The same holds for every method that calls
                // EnsureSuccessStatusCode.
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at GetFavStores Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at GetFavStores Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at GetFavStores Service: {0}", ex.Message));
                result = "error";
            }

            return result;
        }

        /// <summary>
        /// Follows the GetFavStores pattern against the favourite-categories endpoint: token in the
        /// query, body or "error" back.
        /// </summary>
        public async Task<string> GetFavCats(string token)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.getfavcatslist.php/?token=" + token;

                HttpResponseMessage response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at GetFavCats Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at GetFavCats Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at GetFavCats Service: {0}", ex.Message));
                result = "error";
            }

            return result;
        }

        /// <summary>
        /// The int code is sent as store_id through string concatenation. For example, token "t1"
        /// and code 42 end the address with ?token=t1&amp;store_id=42.
        /// </summary>
        public async Task<string> GetStoreOffers(string token, int code)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.getstoreoffers.php/?token=" + token + "&store_id=" + code;

                HttpResponseMessage response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at GetStoreOffers Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at GetStoreOffers Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at GetStoreOffers Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Issues a GET to the bid endpoint with the token and offer id in the query, and returns
        /// the body or "error". offerId is a string and is appended unescaped.
        /// </summary>
        public async Task<string> GetWinningOffer(string token, string offerId)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.bidnow.php/?token=" + token + "&offer_id=" + offerId;

                HttpResponseMessage response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at GetWinningOffer Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at GetWinningOffer Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at GetWinningOffer Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Joins the category ids with commas and sends them, together with the token and the
        /// position, as query values.
        /// </summary>
        public async Task<string> GetFilteredStores(List<int> categories, string token, double lat, double lon)
        {
            string result = string.Empty;
            string cattemp = string.Empty;

            try
            {
                // Builds the list by adding a comma after every id except the last. [3, 7, 12]
                // gives "3,7,12", a single id gives just that id, and an empty list leaves cat
                // empty. A null list throws on Count and the method returns "error".
                for(int i=0; i<categories.Count;i++)
                {
                    if(i<categories.Count-1)
                    {
                        cattemp += categories[i] + ",";
                    }
                    else
                    {
                        cattemp += categories[i];
                    }
                }

                // Both coordinates are formatted with en-GB so they use a dot decimal separator.
                // In this query lon comes before lat.
                string uri = servicesUrl + "mb.browsestoresfromcategory.php/?token=" 
                                + token +  "&cat=" + cattemp 
                                + "&lon=" + lon.ToString(CultureInfo.GetCultureInfo("en-GB")) + "&lat=" + lat.ToString(CultureInfo.GetCultureInfo("en-GB"));

                HttpResponseMessage response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at GetFilteredStores Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at GetFilteredStores Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at GetFilteredStores Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Sends the store id and mode as query values. mode is passed through as whatever int the
        /// caller supplies, and the server's reply is returned unchanged.
        /// </summary>
        public async Task<string> SetStoreAsFavorite(int storeCode, string token, int mode)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.setfavstoremode.php/?token=" + token + "&store_id=" + storeCode + "&mode=" + mode;

                HttpResponseMessage response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at SetStoreAsFavorite Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at SetStoreAsFavorite Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at SetStoreAsFavorite Service: {0}", ex.Message));
                result = "error";
            }

            return result;
        }

        /// <summary>
        /// Calls the logout endpoint with the token and returns the reply. It clears no local
        /// state, because this class holds no token.
        /// </summary>
        public async Task<string> LogoutUser(string token)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.logout.php/?token=" + token;

                HttpResponseMessage response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at LogoutUser Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at LogoutUser Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at LogoutUser Service: {0}", ex.Message));
                result = "error";
            }

            return result;
        }

        /// <summary>
        /// Sends four values in one GET. The campaing argument goes out as offer_id, so callers
        /// pass the offer id through that parameter.
        /// </summary>
        public async Task<string> CancelAndReplay(string token, string actionId, string campaing, string giftCode)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.cancelgiftandplayagain.php/?token=" + token
                    + "&action_id=" + actionId + "&offer_id=" + campaing + "&gift_code=" + giftCode;

                HttpResponseMessage response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at CancelAndReplay Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at CancelAndReplay Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at CancelAndReplay Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Works like SetStoreAsFavorite for categories: it sends the id as category_id along with
        /// the token and mode.
        /// </summary>
        public async Task<string> SetCategoryAsFavorite(int catCode, string token, int mode)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.setfavcategorymode.php/?token=" + token + "&category_id=" + catCode + "&mode=" + mode;

                HttpResponseMessage response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at SetCategoryAsFavorite Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at SetCategoryAsFavorite Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at SetCategoryAsFavorite Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Puts the caller's flag string into the query unchanged, next to the token.
        /// </summary>
        public async Task<string> GetGiftStats(string token, string flag)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.getgifts.php/?token=" + token + "&flag=" + flag;

                HttpResponseMessage response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at GetGiftStats Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at GetGiftStats Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at GetGiftStats Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Returns the profile for the token as raw response text; any parsing is up to the caller.
        /// </summary>
        public async Task<string> GetProfileInfo(string token)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.getuserinfo.php/?token=" + token;

                HttpResponseMessage response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at GetProfileInfo Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at GetProfileInfo Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at GetProfileInfo Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Reads the range endpoint for the token and returns its raw body, or "error" on failure.
        /// </summary>
        public async Task<string> GetRange(string token)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.getuserrange.php/?token=" + token;

                HttpResponseMessage response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at GetProfileInfo Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at GetProfileInfo Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at GetProfileInfo Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Mixes two transports: the token travels in the query string, while range goes in a
        /// form-encoded POST body.
        /// </summary>
        public async Task<string> SetRange(string token, int range)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.setuserrange.php/?token=" + token;

                FormUrlEncodedContent post = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("range", range.ToString()),
                });
                HttpResponseMessage response = await client.PostAsync(uri, post);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at SetRange Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at SetRange Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at SetRange Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Posts six profile fields as a form, with the token in the query. Every value is sent as
        /// a string exactly as passed, including birthday, so its format is whatever the caller
        /// supplies.
        /// </summary>
        public async Task<string> UpdateProfileInfo(string token, string name, string surname, string tel, string address, string number, string birthday)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.updateuserinfo.php/?token=" + token;
                // The URI string is passed to string.Format as its own format, which leaves it
                // unchanged unless it contains braces. A lone { or } in the token makes Format
                // throw, and the last catch turns that into "error". Building a Uri here also
                // means a malformed address fails with UriFormatException before any request is
                // sent.
                var uuri = new Uri(string.Format(uri, string.Empty));

                FormUrlEncodedContent post = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("uname", name),
                    new KeyValuePair<string, string>("usurname", surname),
                    new KeyValuePair<string, string>("utelephone", tel),
                    new KeyValuePair<string, string>("uaddress", address),
                    new KeyValuePair<string, string>("unumber", number),
                    new KeyValuePair<string, string>("birthday", birthday),
                });
                HttpResponseMessage response = await client.PostAsync(uuri, post);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }

            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at UpdateProfileInfo Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at UpdateProfileInfo Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at UpdateProfileInfo Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Here lat and lon arrive as strings, and text is the only value escaped. Escaping means a
        /// search for "a&amp;b c" goes out as a%26b%20c and cannot add extra query parameters.
        /// </summary>
        public async Task<string> Search(string token, string lat, string lon, string text)
        {
            string result = string.Empty;
            try
            {
                // ToString with a culture, called on a string, returns that same string, so lat
                // and lon are sent exactly as the caller formatted them.
                string uri = servicesUrl + "mb.search.php/?token=" + token +
                    "&lat=" + lat.ToString(CultureInfo.GetCultureInfo("en-GB")) 
                    + "&lon=" + lon.ToString(CultureInfo.GetCultureInfo("en-GB"))
                        + "&text=" + Uri.EscapeDataString(text);
                var uuri = new Uri(string.Format(uri, string.Empty));

                HttpResponseMessage response = await client.GetAsync(uuri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at Search Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at Search Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at Search Service: {0}", ex.Message));
                result = "error";
            }

            return result;
        }

        /// <summary>
        /// Fetches all notifications for the token. The Uri goes through the same Format step as in
        /// UpdateProfileInfo, so braces in the token end in "error".
        /// </summary>
        public async Task<string> GetAllNotifications(string token)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.getallnotifications.php/?token=" + token;
                var uuri = new Uri(string.Format(uri, string.Empty));

                HttpResponseMessage response = await client.GetAsync(uuri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at GetAllNotifications Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at GetAllNotifications Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at GetAllNotifications Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Sends id as store_id and init as a number. For example, id "5" and init 20 add
        /// &amp;store_id=5&amp;init=20 to the query.
        /// </summary>
        public async Task<string> GetNotificationHistory(string token, string id, int init)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.getnotificationshistory.php/?token=" + token
                    + "&store_id=" + id + "&init=" + init;
                var uuri = new Uri(string.Format(uri, string.Empty));

                HttpResponseMessage response = await client.GetAsync(uuri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at GetNotificationHistory Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at GetNotificationHistory Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at GetNotificationHistory Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        private string GetUpdateUserImageUrl()
        {
            return servicesUrl + "mb.updateprofileimage.php/?token=";
        }

        /// <summary>
        /// Uploads the image bytes as a multipart form part named file1 and returns the response
        /// body. Each attempt runs on the thread pool through Task.Run. The loop stops at the first
        /// attempt that completes without an exception and makes at most 11 attempts. If every
        /// attempt throws, the result is "error".
        /// </summary>
        public async Task<string> UpdateUserImage(string token, byte[] image) 
        {
            string result = "dgfd";
            for(int i=0; i<11;i++)       //hack for xamarin background threads networking bug
            {
                
                try
                {
                    await Task.Run(async () =>
                    {
                        string uri = servicesUrl + "mb.updateprofileimage.php/?token=" + token;
                        var uuri = new Uri(string.Format(uri, string.Empty));

                        // The part carries an explicit binary/octet-stream content type and a
                        // form-data disposition with a file name, so it is sent as a file field
                        // rather than a plain value.
                        ByteArrayContent fileContent = new ByteArrayContent(image);
                        fileContent.Headers.Add("Content-Type", "binary/octet-stream");
                        fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            Name = "file1",
                            FileName = "avavas.txt"
                        };

                        // MultipartFormDataContent uses this fixed value to separate parts instead
                        // of generating its own boundary.
                        string boundary = "0xKhTmLbOuNdArY";
                        MultipartFormDataContent multiDataContent = new MultipartFormDataContent(boundary);
                        multiDataContent.Add(fileContent);

                        // No EnsureSuccessStatusCode call follows, so any response ends the loop,
                        // including an error status, and the server's body becomes the result.
                        HttpResponseMessage response = await client.PostAsync(uuri, multiDataContent);
                        // result is a captured local, so the value assigned inside the lambda is
                        // the one the method returns after the loop.
                        result = await response.Content.ReadAsStringAsync();
                    });

                    // Reached only when the awaited attempt finished without throwing. A thrown
                    // exception skips this break, and the loop tries again until its count runs
                    // out.
                    break;
                }
                catch (WebException ex)
                {
                    Console.WriteLine(string.Format("WebException at GetNotificationHistory Service: {0}", ex.Message));
                    result = "error";
                }
                catch (UriFormatException ex)
                {
                    Console.WriteLine(string.Format("UriFormatException at GetNotificationHistory Service: {0}", ex.Message));
                    result = "error";
                }
                catch (Exception ex)
                {
                    Console.WriteLine(string.Format("Exception at GetNotificationHistory Service: {0}", ex.Message));
                    result = "error";
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the stored searches for the token as raw body text, or "error".
        /// </summary>
        public async Task<string> GetSearchHistory(string token)
        {
            string result = string.Empty;
            
            try
            {
                string uri = servicesUrl + "mb.getsearchhistory.php/?token=" + token;
                var uuri = new Uri(string.Format(uri, string.Empty));

                HttpResponseMessage response = await client.GetAsync(uuri);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at GetSearchHistory Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at GetSearchHistory Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at GetSearchHistory Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Posts only the email to the forgot-password endpoint and needs no token.
        /// </summary>
        public async Task<string> SendSecretCode(string email)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.requestforgotpassword.php/";
                var uuri = new Uri(string.Format(uri, string.Empty));
                
                FormUrlEncodedContent post = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("email", email),
                });

                HttpResponseMessage response = await client.PostAsync(uuri, post);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();

            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at SendSecretCode Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at SendSecretCode Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at SendSecretCode Service: {0}", ex.Message));
                result = "error";
            }
            return result;
        }

        /// <summary>
        /// Posts the email, the code as key, and both passwords as password and npassword. The two
        /// passwords are not compared here; both go to the server as given.
        /// </summary>
        public async Task<string> ChangePasswordCode(string email,string code, string pass, string confPass)
        {
            string result = string.Empty;
            try
            {
                string uri = servicesUrl + "mb.changepasswordfromforgotpassword.php/";
                var uuri = new Uri(string.Format(uri, string.Empty));
                
                FormUrlEncodedContent post = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("email", email),
                    new KeyValuePair<string, string>("key", code),
                    new KeyValuePair<string, string>("password", pass),
                    new KeyValuePair<string, string>("npassword", confPass),
                });

                HttpResponseMessage response = await client.PostAsync(uuri, post);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("WebException at ChangePasswordCode Service: {0}", ex.Message));
                result = "error";
            }
            catch (UriFormatException ex)
            {
                Console.WriteLine(string.Format("UriFormatException at ChangePasswordCode Service: {0}", ex.Message));
                result = "error";
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception at ChangePasswordCode Service: {0}", ex.Message));
                result = "error";
            }

            return result;
        }

        /// <summary>
        /// The only method that takes a CancellationToken; it passes the token to GetAsync so the
        /// caller can stop the request. A cancellation is caught by the single catch, just like a
        /// timeout or a bad status, and returns "error". The result therefore cannot tell a
        /// cancelled call apart from a failed one.
        /// </summary>
        public async Task<string> GetStores(string token, double lat, double lon, CancellationToken cancellationToken)
        {
            string result = string.Empty;
            try
            {
                // The position is formatted with en-GB so that, for example, 23.7 is sent as
                // "23.7" regardless of the device culture.
                string uri = servicesUrl + "mb.refreshstores.php/?token=" + token 
                    + "&lat=" + lat.ToString(CultureInfo.GetCultureInfo("en-GB")) + 
                    "&lon=" + lon.ToString(CultureInfo.GetCultureInfo("en-GB"));


                HttpResponseMessage response = await client.GetAsync(uri, cancellationToken);
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                result = "error";
                Console.WriteLine(string.Format("Exception at GetStores Service: {0}", ex.Message));
            }
            return result;
        }

        /// <summary>
        /// The image getters return the static addresses as loaded, so after a failed load callers
        /// get "break" rather than null or an empty string.
        /// </summary>
        public string GetStoreImagesUrl()
        {
            return imagesStoresUrl;
        }

        public string GetCampaignImagesUrl()
        {
            return imagesOffersUrl;
        }

        // The prizes are the offers' rewards, so their images lie under the offers address.
        public string GetGiftsUrl()
        {
            return GetCampaignImagesUrl();
        }

        /// <summary>
        /// Returns the category icons address taken from the categories_icons key.
        /// </summary>
        public string GetCategoryImagesUrl()
        {
            return imagesCatsUrl;
        }

        /// <summary>
        /// Returns the user images address taken from the userimages key.
        /// </summary>
        public string GetUserImagesUrl()
        {
            return imagesUsersUrl;
        }

        /// <summary>
        /// Exposes the base address that every service method uses as a prefix. Comparing it with
        /// "break" tells a caller whether the URL load failed.
        /// </summary>
        public string GetServicesUrl()
        {
            return servicesUrl;
        }
    }
}
