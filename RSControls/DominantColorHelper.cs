/*
 * The path overload loads the picture as a BitmapImage and passes it to the ImageSource overload.
 * That overload converts any BitmapSource to 32-bit BGRA, copies all pixels into one array and
 * scans it once, checking the cancellation token at each pixel.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RSControls
{
    /// <summary>
    /// The most frequent colour of a picture: pixels are counted in 4-bit-per-channel buckets and
    /// the mean colour of the fullest bucket is returned (black for no picture).
    /// </summary>
    public static class DominantColorHelper
    {
        public static Color GetDominantColor(CancellationToken ct, string picturePath)
        {
            // A null or empty path returns black without creating a Uri or loading anything.
            if (string.IsNullOrEmpty(picturePath))
            {
                return Colors.Black;
            }
            return GetDominantColor(ct, new BitmapImage(new Uri(picturePath, UriKind.RelativeOrAbsolute)));
        }

        public static Color GetDominantColor(CancellationToken ct, ImageSource picture)
        {
            BitmapSource bitmap = picture as BitmapSource;
            // Image sources that are not bitmaps, such as drawings, also give black.
            if (bitmap == null)
            {
                return Colors.Black;
            }
            // After the conversion every pixel is four bytes in the order blue, green, red, alpha,
            // whatever the source format was.
            var bgra = new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
            int stride = bgra.PixelWidth * 4;
            var pixels = new byte[stride * bgra.PixelHeight];
            bgra.CopyPixels(pixels, stride, 0);

            var buckets = new Dictionary<int, long[]>();
            long[] best = null;
            for (int i = 0; i + 3 < pixels.Length; i += 4)
            {
                ct.ThrowIfCancellationRequested();
                // Pixels whose alpha is below 128 are skipped, so a fully transparent picture
                // leaves best null and returns black.
                if (pixels[i + 3] < 128)
                {
                    continue;
                }
                // The key keeps the top four bits of each channel: red in bits 8 to 11, green in
                // bits 4 to 7 and blue in bits 0 to 3. For example, red 200 (12), green 100 (6)
                // and blue 30 (1) give 12<<8 | 6<<4 | 1 = 3169.
                int key = (pixels[i + 2] >> 4) << 8 | (pixels[i + 1] >> 4) << 4 | pixels[i] >> 4;
                long[] sums;
                if (!buckets.TryGetValue(key, out sums))
                {
                    // The slots hold the red, green and blue sums and then the pixel count.
                    buckets[key] = sums = new long[4];
                }
                sums[0] += pixels[i + 2];
                sums[1] += pixels[i + 1];
                sums[2] += pixels[i];
                sums[3]++;
                // Only the bucket that just grew can overtake, so best always holds a fullest
                // bucket. Because the comparison is strict, the earlier bucket wins a tie.
                if (best == null || sums[3] > best[3])
                {
                    best = sums;
                }
            }
            if (best == null)
            {
                return Colors.Black;
            }
            // Every summand is a byte, so each integer mean fits 0..255. For example, reds 200 and
            // 207 give 407 / 2 = 203.
            return Color.FromRgb((byte)(best[0] / best[3]), (byte)(best[1] / best[3]), (byte)(best[2] / best[3]));
        }
    }
}
