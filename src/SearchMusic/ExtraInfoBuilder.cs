/*
 * Collects the extra track information received for one search result and writes it back in a
 * single step. The constructor marks the result as loading and resets every value to an empty
 * default. Callers then set Success, the text and number properties and optionally a picture
 * source. Finally they call StoreExtraInfoIntoSearchResult, which copies only non-empty values,
 * builds the picture and clears the loading flag. A local picture path takes priority over
 * downloaded bytes when the image is built.
 */
using BelsaTra.Utils;
using System.Windows.Media.Imaging;
using System.IO;
using System;
using System.Net;

namespace SearchMusic
{
    /// <summary>
    /// Util class to built extra info after receiving them from the server
    /// </summary>
    public class ExtraInfoBuilder
    {
        public SearchResultData SearchResult { get; private set; }
        public SearchAlbumData SelectedAlbum { get; private set; }

        public bool Success { get; set; }
        public string Lyrics { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public int Year { get; set; }
        public int Bitrate { get; set; }

        string picturePath = null;
        byte[] pictureBytes = null;

        public ExtraInfoBuilder(SearchResultData searchResult, SearchAlbumData selectedAlbum)
        {
            SearchResult = searchResult;
            SelectedAlbum = selectedAlbum;

            // The result counts as loading from construction on, and within this class only
            // StoreExtraInfoIntoSearchResult clears that flag again.
            searchResult.IsExtraInfoLoading = true;
            searchResult.HasExtraInfoLoaded = false;

            // fill variables with default empty values
            Lyrics = string.Empty;
            Album = string.Empty;
            Genre = string.Empty;
            Year = 0;
            Bitrate = 0;
            Success = false;
        }

        public void SetPictureFromLocalPath(string picturePath)
        {
            this.picturePath = picturePath;
        }

        /// <summary>
        /// Downloads synchronously and blocks the caller. An empty URL or a logged WebException
        /// leaves pictureBytes null, so BuildAndSetImage has no downloaded picture to use. Only
        /// WebException is caught here.
        /// </summary>
        public void SetPictureFromURL(string pictureURL)
        {
            if (string.IsNullOrEmpty(pictureURL))
            {
                pictureBytes = null;
                return;
            }

            try
            {
                WebClient webClient = new System.Net.WebClient();
                pictureBytes = webClient.DownloadData(pictureURL);
            }
            catch (WebException ex)
            {
                Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_ERROR, "[ExtraInfoBuilder] Failed to download thumbnail: " + ex.Message);
                pictureBytes = null;
            }
        }

        public void StoreExtraInfoIntoSearchResult()
        {
            Logger.Instance().WriteLog(LogLevels.LOG_INFO, "[ExtraInfoBuilder] Setting extra info: success=" + Success.ToString());

            // On failure no value is copied and no image is built. The flags below are still
            // updated, so the result leaves the loading state with HasExtraInfoLoaded false.
            if (Success)
            {
                // send attributes if they are valid
                if (!string.IsNullOrEmpty(Lyrics))
                    SearchResult.Lyrics = Lyrics;
                if (!string.IsNullOrEmpty(Album))
                    SearchResult.Album = Album;
                if (!string.IsNullOrEmpty(Genre))
                    SearchResult.Genre = Genre;
                // Zero means unknown for Year and Bitrate, so the values already on the result are
                // kept unless a positive number arrived.
                if (Year > 0)
                    SearchResult.Year = Year;
                if (Bitrate > 0)
                    SearchResult.Bitrate = Bitrate;

                BuildAndSetImage();
            }

            SearchResult.HasExtraInfoLoaded = Success;
            SearchResult.IsExtraInfoLoading = false;
        }

        /// <summary>
        /// Uses the local file when a path was set and falls back to the downloaded bytes
        /// otherwise. PrimaryPicture is replaced only when an image was actually built, so a failed
        /// decode keeps the previous picture.
        /// </summary>
        private void BuildAndSetImage()
        {
            BitmapImage bitmapImage = null;
            if (!string.IsNullOrEmpty(picturePath))
            {
                bitmapImage = ImageUtils.GetImageFromFile(picturePath, true);
            }
            else if (pictureBytes != null && pictureBytes.Length > 0)
            {
                try
                {
                    bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = new MemoryStream(pictureBytes);
                    bitmapImage.EndInit();
                    // Freezing makes the bitmap immutable, which lets WPF use it on a thread other
                    // than the worker that created it.
                    if (bitmapImage.CanFreeze) bitmapImage.Freeze();
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_ERROR, "[ExtraInfoBuilder] Failed to build downloaded thumbnail: " + ex.Message);
                    bitmapImage = null;
                }
            }
            if (bitmapImage != null) SearchResult.PrimaryPicture = bitmapImage;
        }
    }
}
