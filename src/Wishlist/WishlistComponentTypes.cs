using System;
using System.Threading;
using System.Threading.Tasks;

namespace Wishlist
{
    /// <summary>
    /// Host side of the wishes tab: the community web page, the upload of an exported wishlist and
    /// the name stored in a wishlist file of a previous version.
    /// </summary>
    public interface IWishlistComponent
    {
        void openCommunityUrl(string url);
        void uploadWishesFileToCommunity(string filePath);
        string getWishlistNameFromA1wishFile(string filePath);
    }

    public enum MedialoadCapabilitiesStateChange
    {
        Disable,
        Enable,
        Update
    }

    /// <summary>
    /// Runs one task at a time: a new run cancels the running one and starts after it has ended.
    /// </summary>
    public class SingleTaskScheduler
    {
        private CancellationTokenSource cancellation = null;
        private Task current = Task.CompletedTask;
        private readonly object sync = new object();

        public Task Run(string name, Func<CancellationToken, Task> action)
        {
            lock (sync)
            {
                cancellation?.Cancel();
                cancellation = new CancellationTokenSource();
                current = runAfter(current, action, cancellation.Token);
                return current;
            }
        }

        private static async Task runAfter(Task previous, Func<CancellationToken, Task> action, CancellationToken ct)
        {
            try
            {
                await previous;
            }
            catch (Exception)
            {
            }
            if (!ct.IsCancellationRequested)
            {
                await action(ct);
            }
        }
    }
}
