/*
 * Mirrors created streams into CapturedItems, which holds at most five items with the newest
 * first, and applies every change through the UI dispatcher. Removal of a finished item can be
 * deferred: a successful item that is the only entry stays visible until the next stream is added.
 * PerformanceInfo follows the newest added item and falls back to the front item when its source
 * is removed. HasItems is refreshed after each change.
 */
using System;
using System.Collections.ObjectModel;
using CaptureCore;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace Capture
{
    public abstract class ISaveAllVideoSession : VideoSession
    {
        public ObservableCollection<CapturedItem> CapturedItems { get; private set; }

        private const int keepLastItemCount = 5;

        public ISaveAllVideoSession(ICaptureDataModel dataModel) : base(dataModel, CaptureSessionMethod.SaveAll, CaptureFeature.Primary)
        {
            CapturedItems = new ObservableCollection<CapturedItem>();
        }

        public void resetSession()
        {
            _lastSuccessfull = null;
            CapturedItems.Clear();
            UpdateProps();
        }

        /// <summary>
        /// Enables auto-download and clears the previous list before the base session starts.
        /// </summary>
        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            _dataModel.VideoDataModel.setAutoDownloadVideo(true);
            resetSession();

            return base.startCaptureSession(sessionInfo, runConfigurationWizard);
        }

        public virtual bool startCaptureSessionFromTvTab(CaptureSessionInfo sessionInfo, bool playingInternally, ManagedInterfaces.TagsViewModel tags, bool runConfigurationWizard = false)
        {
            return false;
        }

        public bool IsQueuedMode => null != DataModel.VideoDataModel.QueuedMode
            && DataModel.VideoDataModel.QueuedMode.IsStarted;

        protected void DelayedRemoveItem(CapturedItem item)
        {
            UIDispatcher.BeginInvoke(() => onDelayedRemoveItem(item));
        }

        /// <summary>
        /// A non-error item is held only while the list has exactly one entry; in every other case
        /// it is removed now.
        /// </summary>
        private void onDelayedRemoveItem(CapturedItem item)
        {
            if (item.TormeraItem.ActivityState != SolneTor.ActivityStateType.COMPLETED_WITH_ERRORS
                && 1 == CapturedItems.Count)
            {
                _lastSuccessfull = item;
            }
            else
            {
                removeCapturedItem(item);
            }
        }

        CapturedItem _lastSuccessfull = null;

        public override void OnStreamCreated(CapturedItem item)
        {
            base.OnStreamCreated(item);
            UIDispatcher.BeginInvoke(() => addCapturedItem(item));
        }

        public override void OnStreamRemoved(CapturedItem item)
        {
            base.OnStreamRemoved(item);
            UIDispatcher.BeginInvoke(() => removeCapturedItem(item));
        }

        /// <summary>
        /// The held successful item is dropped first. With five items present, the oldest one at
        /// the end is removed before the insert at the front, so the count stays at five. An item
        /// already listed is not added again but still becomes the PerformanceInfo source.
        /// </summary>
        private void addCapturedItem(CapturedItem item)
        {
            if (null != _lastSuccessfull)
            {
                CapturedItems.Remove(_lastSuccessfull);
                _lastSuccessfull = null;
            }

            if (!CapturedItems.Contains(item))
            {
                if (keepLastItemCount <= CapturedItems.Count)
                {
                    //Remove last item.
                    CapturedItems.RemoveAt(CapturedItems.Count - 1);
                }

                //Add new item at the front of the list.
                CapturedItems.Insert(0, item);
            }

            PerformanceInfo = item.CoreItem;

            UpdateProps();
        }

        private void removeCapturedItem(CapturedItem item)
        {
            CapturedItems.Remove(item);

            // PerformanceInfo is repointed only when it came from the removed item; it falls back
            // to the newest remaining item, or null.
            if (PerformanceInfo == item.CoreItem)
            {
                var performanceInfo = CapturedItems.Count > 0 ? CapturedItems[0].CoreItem : null;
                PerformanceInfo = performanceInfo;
            }
            UpdateProps();
        }

        private void UpdateProps()
        {
            HasItems = CapturedItems.Count > 0;
        }
    }
}
