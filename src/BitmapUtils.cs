using System.Diagnostics;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Util;

namespace ValraLor.Droid
{
    public class BitmapUtils
	{
		/// <summary>
		/// Returns the largest power of two that keeps the halved image above both requested sizes;
		/// it is 1 when the image already fits.
		/// </summary>
		public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
		{
			// Raw height and width of image
			float height = options.OutHeight;
			float width = options.OutWidth;
			double inSampleSize = 1D;

            // Example: 4000x3000 with a request of 500x500 gives 2000x1500 halves, and the loop
            // stops at 4.
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = (int)(height / 2);
                int halfWidth = (int)(width / 2);

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) > reqHeight
                    && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return (int)inSampleSize;
		}

		/// <summary>
		/// The options must come from a bounds-only decode, because OutWidth and OutHeight feed the
		/// sample size.
		/// </summary>
		public static async Task<Bitmap> LoadScaledDownBitmapForDisplayAsync(string path, BitmapFactory.Options options, int reqWidth, int reqHeight)
		{
			// Calculate inSampleSize
			options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

			// Decode bitmap with inSampleSize set
			options.InJustDecodeBounds = false;
			return await BitmapFactory.DecodeFileAsync(path, options);
		}

		public static async Task<BitmapFactory.Options> GetBitmapOptionsOfImageAsync(string path)
		{
			// The result will be null because InJustDecodeBounds == true.
			var options = new BitmapFactory.Options
			{
				InJustDecodeBounds = true
			};

			// Only OutWidth and OutHeight are filled; no pixel memory is allocated.
			await BitmapFactory.DecodeFileAsync(path, options);

			int imageHeight = options.OutHeight;
			int imageWidth = options.OutWidth;

            Log.Debug("Img Compr", string.Format("Original Size= {0}x{1}", imageWidth, imageHeight));

            return options;
		}
	}
}
