using System.Collections.Generic;
using ManagedInterfaces;
using SolneTor;

namespace PostProcessing
{
    /// <summary>
    /// The kernel's post-processing queue (ITormeraInterfaces.getPostProcessing): downloads of
    /// broadcast items and items added with a managed job.
    /// </summary>
    public interface IPostProcessing
    {
        void AddTormeraItem(TormeraItemData itemData, PPQJob job);
        void startDownload(BroadcastItemState item, SourceType sourceType, EnumTormeraFeatures feature);
        void startDownloads(IEnumerable<BroadcastItemState> items, SourceType sourceType, bool asAudio, EnumTormeraFeatures features);
        void stopDownloads(IEnumerable<BroadcastItemState> items);

        /// <summary>
        /// Raised when a download has finished (not when it is stopped); its item is no longer processing.
        /// </summary>
        event System.Action<BroadcastItemState> DownloadFinished;
    }
}
