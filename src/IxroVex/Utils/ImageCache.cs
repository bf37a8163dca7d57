/*
 * Serves image files and bitmaps through one shared DownloadCache and supplies its two download
 * functions: a plain HTTP fetch of an image URI, and an artist lookup against the server API
 * followed by a fetch of the artist's cover URL. The Request methods take callbacks: they get the
 * path task from the cache and, through ExecOrContinue, call back at once when the path is known
 * or later on the caller's synchronization context. The async Get methods return the same results
 * as tasks. LoadAsync, SaveAsync and CleanupAsync forward to the cache.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Web;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using IxroVex.TormeraServerAPI;
using log4net;
using System.Threading;
using jData.media;
using BelsaTra.Utils;
using Task = System.Threading.Tasks.Task;

namespace IxroVex.Utils
{
    /// <summary>
    /// Process-wide wrapper around a DownloadCache in the user's Temp\TormeraImageCache, using the
    /// default 3 MB and 14-day limits.
    /// </summary>
    public class ImageCache
    {
        /// <summary>
        /// Sum in milliseconds of all DownloadAsync durations; overlapping downloads each add their
        /// full time.
        /// </summary>
        private int totalTicksDownloadAsync;

        static ILog logger = LogManager.GetLogger(typeof(ImageCache));

        public static ImageCache Instance = new ImageCache();

        private DownloadCache cache = new DownloadCache(
            Environment.ExpandEnvironmentVariables("%USERPROFILE%\\AppData\\Local\\Temp\\TormeraImageCache"));

        public Task LoadAsync()
        {
            // Task.Run puts the whole load, including its synchronous start, on a thread-pool
            // thread.
            return Task.Run(async () =>
            {
                await cache.LoadAsync().ConfigureAwait(false);
            });
        }

        public void Save()
        {
            TaskUtil.ExecSync("ImageCache.Save", async () =>
            {
                await SaveAsync().ConfigureAwait(false);
            });
        }

        public async Task SaveAsync()
        {
            await cache.SaveAsync().ConfigureAwait(false);
        }

        public async Task CleanupAsync()
        {
            await cache.CleanupAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// A blank uri returns without ever calling onCompleted; otherwise onCompleted gets the
        /// local path, or null when the download produced no file.
        /// </summary>
        public void RequestImagePath(string uri, Action<string> onCompleted)
        {
            if (string.IsNullOrWhiteSpace(uri)) return;

            var task = GetImagePathAsync(uri);
            ExecOrContinue(task, onCompleted);
        }

        public void RequestImage(string uri, Action<BitmapImage> onCompleted)
        {
            if (string.IsNullOrWhiteSpace(uri)) return;

            var task = GetImagePathAsync(uri);
            ExecOrContinue(task, imgPath => LoadImage(imgPath, onCompleted));
        }

        public void RequestArtistImage(string artistName, Action<BitmapImage> onCompleted)
        {
            if (string.IsNullOrWhiteSpace(artistName)) return;

            var task = GetArtistImagePathAsync(artistName);
            ExecOrContinue(task, imgPath => LoadImage(imgPath, onCompleted));
        }

        /// <summary>
        /// A finished task, such as one seeded from the index by LoadAsync, runs the action
        /// synchronously on the caller's thread; otherwise it runs on completion, on the scheduler
        /// from GetTaskScheduler. Reading Result rethrows if the task faulted.
        /// </summary>
        private void ExecOrContinue(Task<string> task, Action<string> continuationAction)
        {
            if (task.IsCompleted)
            {
                continuationAction(task.Result);
            }
            else
            {
                task.ContinueWith(t => continuationAction(t.Result), GetTaskScheduler());
            }
        }

        private void LoadImage(string imgPath, Action<BitmapImage> onCompleted)
        {
            var bitmap = ImageUtils.GetImageFromFile(imgPath);
            onCompleted(bitmap);
        }

        public string GetLocalPathSync(string uri)
        {
            return TaskUtil.ExecSync("ImageCache.GetLocalPathSync", async () =>
            {
                return await GetImagePathAsync(uri).ConfigureAwait(false);
            });
        }

        public async Task<string> GetArtistImagePathAsync(string artistName)
        {
            return await cache.Get(artistName, DownloadArtistImageAsync).ConfigureAwait(false);
        }

        public async Task<BitmapImage> GetArtistImageAsync(string artistName)
        {
            var localPath = await GetArtistImagePathAsync(artistName).ConfigureAwait(false);
            var bitmap = ImageUtils.GetImageFromFile(localPath);
            return bitmap;
        }

        public async Task<string> GetImagePathAsync(string uri)
        {
            return await cache.Get(uri, DownloadAsync).ConfigureAwait(false);
        }

        public async Task<BitmapImage> GetImageAsync(string uri)
        {
            var localPath = await cache.Get(uri, DownloadAsync).ConfigureAwait(false);
            var bitmap = ImageUtils.GetImageFromFile(localPath);
            return bitmap;
        }

        /// <summary>
        /// Writes nothing when the lookup fails, returns other than exactly one artist, or has no
        /// cover URL; the missing file then makes the cache's Get return null for this artist name.
        /// </summary>
        private async Task DownloadArtistImageAsync(string artistName, string localPath)
        {
            var res = await getArtistsByNameDataAsync(artistName, 1, null, false).ConfigureAwait(false);
            if (res != null && res.data.Count == 1)
            {
                var artistImageUri = res.data[0].coverUrl;
                if (artistImageUri != null)
                {
                    await DownloadAsync(artistImageUri, localPath).ConfigureAwait(false);
                    return;
                }
            }

            logger.WarnFormat("Failed to get image from artist: " + artistName);
        }

        /// <summary>
        /// Builds a signed GET request for the artist-by-name endpoint of the current server
        /// session and deserializes the JSON reply; returns null for an empty name or when the
        /// reply does not deserialize to an ArtistResultSet.
        /// </summary>
        private static async Task<ArtistResultSet> getArtistsByNameDataAsync(string artistName,
            int limit, String resource, bool onlyMatchingConcepts)
        {
            if (string.IsNullOrEmpty(artistName))
            {
                return null;
            }

            NameValueCollection parameters = HttpUtility.ParseQueryString(string.Empty);
            parameters.Add("name", HttpUtility.UrlEncode(artistName));
            parameters.Add("onlyMatchingConcepts", onlyMatchingConcepts ? "true" : "false");
            parameters.Add("limit", limit.ToString());
            if (!string.IsNullOrEmpty(resource)) parameters.Add("resource", resource);

            var requestUrl = TormeraServerBaseAPI.GetCurrentSession()
                .PrepareRequest("", "media/kind/music/artistsbyname", null, parameters).Uri;

            // for authentification
            var signatureHeaders = new TormeraViewsSignature(requestUrl.AbsoluteUri,
                null, null).GetAuthentificationHeader();

            var http = new HttpClient();
            var req = new HttpRequestMessage(HttpMethod.Get, requestUrl);
            foreach (var key in signatureHeaders.AllKeys)
            {
                req.Headers.Add(key, signatureHeaders[key]);
            }

            req.Headers.Add("Cache-Control", "no-cache");
            var res = await http.SendAsync(req).ConfigureAwait(false);
            var body = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
            var obj = fastJSON.JSON.Instance.ToObject(body);
            var result = obj as ArtistResultSet;
            return (result);
        }

        private bool IsValid(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                return false;
            if (uri == "/podcast_logo/0/0.jpg")
                return false;
            return true;
        }

        /// <summary>
        /// localPath is the temporary path from DownloadCache. Errors are logged, not rethrown;
        /// EnsureSuccessStatusCode throws before the file is opened, so a non-success status leaves
        /// no file and the cache reports null.
        /// </summary>
        private async Task DownloadAsync(string uri, string localPath)
        {
            var ticksAtStart = Environment.TickCount;

            try
            {
                var requestUrl = CreateRequestUrl(uri);
                using (var http = new HttpClient())
                {
                    var res = await http.GetAsync(requestUrl).ConfigureAwait(false);
                    res.EnsureSuccessStatusCode();
                    using (var outputStream = File.Open(localPath, FileMode.Create))
                    {
                        await res.Content.CopyToAsync(outputStream).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Failed to download image from {0}: {1}", uri, ex.Message);
            }

            var elapsedTicks = Environment.TickCount - ticksAtStart;
            logger.DebugFormat("ImageCache.DownloadAsync {0} took {1} ms", uri, elapsedTicks);
            // Interlocked because several downloads can finish at once on different threads.
            Interlocked.Add(ref totalTicksDownloadAsync, elapsedTicks);
        }

        public int GetTotalTicksDownloadAsync()
        {
            return totalTicksDownloadAsync;
        }

        /// <summary>
        /// A value starting with "http" is used as is; anything else is a server-relative path: a
        /// leading '/' is dropped and the rest is path-encoded onto the server base, e.g.
        /// "/covers/a b.jpg" gives the path "covers/a%20b.jpg".
        /// </summary>
        private static string CreateRequestUrl(string uri)
        {
            if (uri.StartsWith("http"))
            {
                return uri;
            }
            else // uri is an old-style server uri for local image ressource
            {
                if (uri.StartsWith("/"))
                {
                    uri = uri.Substring(1);
                }
                
                var builder = TormeraServerBaseAPI.CreateHttpBuilder();
                builder.Path = HttpUtility.UrlPathEncode(uri);
                var tormeraUrl = builder.Uri.AbsoluteUri;
                return tormeraUrl;
            }
        }

        // whem called from GUI thread, we return a GUI-task-schedular, otherwise use the default one
        private static TaskScheduler GetTaskScheduler()
        {
            // FromCurrentSynchronizationContext throws without a context, hence the check; with a
            // WPF dispatcher context the continuation runs on that UI thread.
            if (SynchronizationContext.Current != null)
            {
                return TaskScheduler.FromCurrentSynchronizationContext();
            }
            else
            {
                return TaskScheduler.Current;
            }
        }
    }
}
