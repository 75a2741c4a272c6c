/*
 * Fetches promo, store, store icon, category and user images as byte arrays over HTTP, retrying
 * each download until it succeeds or eleven attempts have failed. Each of the five methods follows
 * the same pattern: every attempt obtains a fresh AsyncExecutor for the base URL, builds the
 * resource path, and reads the whole response body with a new HttpClient. The executor is kept in
 * a single static field that every attempt of every method overwrites. Any exception ends only the
 * current attempt, and null is returned once all attempts have failed.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;



namespace ValraLor
{
     
        
	public static class ImageDownloader
    {
       
         

        /// <summary>
        /// Assigned at the start of every attempt in all five methods and read on the next line of
        /// the same attempt.
        /// </summary>
        private static AsyncExecutor executor;

        /// <summary>
        /// Builds the URL as the promo base URL, then the campaign number, then a slash and the
        /// slot, with no separator before the campaign; for example, campaign 7 and slot "a" give
        /// the base followed by "7/a".
        /// </summary>
        public static async Task<byte[]> DownloadPromoImage(int campaign, string slot)
        {
            int i = 0;
            byte[] result=null;
            // The counter grows only in the catch blocks, so the loop stops on the first success
            // or after attempts 0 through 10, which is eleven failures, with no delay between
            // attempts.
            while (i < 11)
            {
                try
                {
                    // Task.Run unwraps the async lambda, so this await also waits for the download
                    // and rethrows its exception here, where the handlers below catch it.
                    await Task.Run(async () => {
                        #region body
                        // The executor is created anew on each attempt, so a failure inside
                        // NewInstance is also retried.
                        executor = await AsyncExecutor.NewInstance();


                        using HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                        // A request still running after 10 seconds is cancelled, and its exception
                        // counts as one failed attempt.
                        httpClient.Timeout = TimeSpan.FromSeconds(10);
                        string URL = executor.GetCampaignImagesUrl()+campaign+"/"+slot;

                        // Any "{0}" in the built string is replaced with nothing. A stray brace
                        // makes string.Format throw, which fails the attempt in the same way on
                        // every retry.
                        Uri url = new Uri(string.Format(URL, string.Empty));

                        // Writes the captured local, so the method sees the bytes once the awaited
                        // task completes. A non-success HTTP status makes GetByteArrayAsync throw
                        // instead of returning a body.
                        result = await httpClient.GetByteArrayAsync(url);
                        #endregion
                    });
                    // Reached only when the whole lambda completed without throwing.
                    break;
                }
                catch (WebException e)
                {
                    // All three handlers act alike: they log the stack trace, clear the result and
                    // count one failed attempt.
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
                catch (UriFormatException e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
            }

            // Holds the bytes from the successful attempt, or null after eleven failures.
            return result;
        }
        
        /// <summary>
        /// Requests "/{code}/1.jpg" under the store image base; for code 12 the path is the base
        /// followed by "/12/1.jpg".
        /// </summary>
        public static async Task<byte[]> DownloadStoreImage(int code)
        {
            int i = 0;
            byte[] result=null;
            while (i < 11)
            {
                try
                {
                    await Task.Run(async () => {
                        #region body
                        executor = await AsyncExecutor.NewInstance();

                        using HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                        httpClient.Timeout = TimeSpan.FromSeconds(10);
                        String url = executor.GetStoreImagesUrl() + "/"+code+"/1.jpg";

                        Uri uri= new Uri(string.Format(url, string.Empty));

                        result = await httpClient.GetByteArrayAsync(uri);
                        #endregion
                    });
                    break;
                }
                catch (WebException e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
                catch (UriFormatException e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
            }

            return result;
        }
        
        public static async Task<byte[]> DownloadStoreIcon(int code)
        {
            int i = 0;
            byte[] result=null;
            while (i < 11)
            {
                try
                {
                    await Task.Run(async () => {
                        #region body
                        executor = await AsyncExecutor.NewInstance();

                        using HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                        httpClient.Timeout = TimeSpan.FromSeconds(10);
                        // Uses the same base and code folder as DownloadStoreImage but fetches
                        // "icon.png" instead of "1.jpg".
                        String url = executor.GetStoreImagesUrl() + "/" + code+"/icon.png" ;

                        Uri uri = new Uri(string.Format(url, string.Empty));
                        result = await httpClient.GetByteArrayAsync(uri);
                        #endregion
                    });
                    break;
                }
                catch (WebException e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
                catch (UriFormatException e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
            }

            return result;
        }
        
        /// <summary>
        /// The category code is used as the file name rather than a folder; code 5 gives the base
        /// followed by "/5.png".
        /// </summary>
        public static async Task<byte[]> DownloadCategoryImage(int code)
        {
            int i = 0;
            byte[] result=null;
            while (i < 11)
            {
                try
                {
                    await Task.Run(async () => {
                        #region body
                        executor = await AsyncExecutor.NewInstance();

                        using HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                        httpClient.Timeout = TimeSpan.FromSeconds(10);
                        String url = executor.GetCategoryImagesUrl() + "/" + code + ".png";

                        Uri uri = new Uri(string.Format(url, string.Empty));

                         result = await httpClient.GetByteArrayAsync(uri);
                        #endregion
                    });
                    break;
                }
                catch (WebException e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
                catch (UriFormatException e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
            }

            return result;
        }
        public static async Task<byte[]> DownloadUserImage(int code)
        {
            int i = 0;
            byte[] result = null;
            while (i < 11)
            {
                try
                {
                    await Task.Run(async () => {
                        #region body
                        executor = await AsyncExecutor.NewInstance();

                        using HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                        httpClient.Timeout = TimeSpan.FromSeconds(10);
                        // No slash is added before the code, so the base string itself must end
                        // with a separator for the code to form its own path segment.
                        String url = executor.GetUserImagesUrl() + code + "/1.jpg";

                        Uri uri = new Uri(string.Format(url, string.Empty));
                        result = await httpClient.GetByteArrayAsync(uri);

                        #endregion
                    });
                    break;
                }
                catch (WebException e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
                catch (UriFormatException e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                    result = null;
                    i++;
                    continue;
                }
            }

            // A null return means every attempt threw; callers cannot tell which kind of error
            // occurred.
            return result;
        }


    }
}
