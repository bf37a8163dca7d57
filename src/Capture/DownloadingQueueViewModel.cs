/*
 * Declares, as abstract members only, what a download-queue view model offers: adding, inserting
 * and removing items by item or index, clearing the queue, starting and stopping downloading, and
 * reading or setting its QueueState. Subclasses supply every behaviour.
 */
using ManagedInterfaces;

namespace Capture
{
    public abstract class DownloadingQueueViewModel : ManagedInterfaces.BindableObject
    {
        public abstract void CheckForQueueExisting();
        public abstract void SetQueueDownloadingState(QueueState state);
        public abstract void AddToQueue(LinkDescription linkDescription);
        public abstract bool RemoveFromQueue(QueueDownloadItem queueItem);
        public abstract bool RemoveFromQueue(int index);
        public abstract void RemoveAllItemsFromQueue();
        public abstract bool InsertToQueue(QueueDownloadItem queueItem, int index);
        public abstract bool StartTheQueueDownloading();
        public abstract void StopTheQueueDownloading();
        public abstract bool IsDownloadingQueueEmpty();
        public abstract bool StopTheQueueDownloadingFromDialog();
        public abstract QueueState GetQueueState();
    }
}
