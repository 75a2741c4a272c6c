/*
 * Loads images from URLs into bitmaps. ImageDownloader runs the blocking DownloadImage on an
 * AsyncTask worker thread. Back on the UI thread, it puts the bitmap, or a placeholder, into an
 * ImageView it holds only weakly. DownloadImageAsync is a separate awaitable path with no retries.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Java.Lang;
using Java.Net;

namespace ValraLor.Droid
{


    public class ImageDownloader : AsyncTask<string, Java.Lang.Void, Bitmap>
    {
        /// <summary>
        /// Held weakly so a pending download does not keep a closed or scrolled-away view alive.
        /// </summary>
        WeakReference<ImageView> daImage;
        /// <summary>
        /// Static, so the context of the most recently constructed downloader is used by every
        /// instance.
        /// </summary>
        private static Context contextaki;
        public ImageDownloader(ImageView daImage, Context context)
        {
            this.daImage = new WeakReference<ImageView>(daImage);
            contextaki = context;
        }

        protected override Bitmap RunInBackground(params string[] @params)
        {
            // Only the first URL passed to Execute is downloaded.
            return DownloadImage(@params[0]);
        }

        protected override void OnPostExecute(Bitmap result)
        {

            base.OnPostExecute(result);

            if (daImage != null)
            {
                ImageView imageView;

                if (daImage.TryGetTarget(out imageView) && result != null)
                {
                    imageView.SetImageBitmap(result);
                }
                else
                {
                    // The placeholder goes onto the view while it is alive; once it is gone, onto
                    // a new ImageView that is never attached to the screen.
                    imageView = imageView ?? new ImageView(contextaki);
                    imageView.SetImageResource(Resource.Mipmap.placeholder);
                }


            }



        }

        public static async Task<Bitmap> DownloadImageAsync(string imageUrl)
        {

            using var httpClient = new HttpClient();

            Bitmap imageBitmap = null;

            // Get the Stream returned from the response.
            var uri = new System.Uri(imageUrl);

            // Continuations run off the captured context, so the caller must return to the UI
            // thread before giving the bitmap to a view. GetByteArrayAsync throws on a non-success
            // status.
            var bytes = await httpClient.GetByteArrayAsync(uri).ConfigureAwait(continueOnCapturedContext: false);
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            imageBitmap = await BitmapFactory.DecodeByteArrayAsync(bytes, 0, bytes.Length).ConfigureAwait(continueOnCapturedContext: false);

            // If the request or the decode throws, the using declaration disposes of it.
            httpClient.Dispose();

            return imageBitmap;
        }


        public static Bitmap DownloadImage(string url)
        {
            int retryCount = 0;
            Bitmap bitmapImage = null;
            // Allows up to 11 attempts: retryCount climbs from 0 to 10 on failures, and success
            // sets it to 12 to leave the loop. After 11 exceptions the method returns null.
            while (retryCount < 11)
            {
                try
                {
                    var uri = new System.Uri(string.Format(url, string.Empty));

                    var request = WebRequest.Create(uri);
                    using var response = request.GetResponse();

                    using var stream = response.GetResponseStream();
                    // A stream that does not decode gives null without throwing, and that still
                    // counts as success, so it is not retried.
                    bitmapImage = BitmapFactory.DecodeStream(stream);
                    retryCount = 12;

                }
                catch (System.Exception e)
                {
                    retryCount++;
                    System.Console.WriteLine(e.StackTrace);
                }



            }
            return bitmapImage;

        }

    }
}
