using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace BelsaTra.Utils
{
    public static class ImageUtils
    {
        /// <summary>
        /// Loads the picture file completely into memory, so the file stays unlocked, and freezes
        /// it for use on any thread. With ignoreImageCache the file is read again even if the same
        /// path was loaded before (for pictures whose file content changes). Returns null when the
        /// file is missing or is no picture.
        /// </summary>
        public static BitmapImage GetImageFromFile(string path, bool ignoreImageCache = false)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                if (ignoreImageCache)
                {
                    image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                }
                image.UriSource = new Uri(Path.GetFullPath(path));
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception ex) when (ex is IOException || ex is NotSupportedException || ex is ArgumentException || ex is UnauthorizedAccessException)
            {
                Logger.Instance().WriteLog(LogLevels.Warning, "ImageUtils: cannot load " + path + ": " + ex.Message);
                return null;
            }
        }
    }
}
