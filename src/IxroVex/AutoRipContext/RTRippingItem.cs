/*
 * Tracks the runtime state of one stream being listened to or ripped and mirrors it onto every
 * list item that shows that stream. Flags and server status live here and are pushed to the list
 * items by UpdateGUIFlags and UpdateServerStatus; ages are kept as epoch-second timestamps so that
 * when list items are removed and later re-added, their play time continues from where it stood.
 * One display-data object is taken from the first list item and shared with all of them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using IxroVex.Utils;
using AutoRip;
using jData.media;
using SolneTor;





namespace IxroVex.AutoRipContext
{
    public class RTRippingItem : IRTRippingItem
    {
        /// <summary>
        /// The Unix epoch, base for the second timestamps.
        /// </summary>
        protected static DateTime BEGIN_TIMESTAMP = new DateTime(1970, 1, 1);

        public RTRippingItem(RTStreamItem stream)
        {
            StreamItem = stream;
            IsListening = false;
            IsAutomatic = false;
            IsManual = false;
            IsWishHunting = false;
            IsRecordingTimer = false;
            IsContinous = false;
            IsDownloading = false;
            DownloadedBytes = 0;
            ServerStatus = eServerStatus.Status_WAITING_FOR_DATA;
            itemDisplayData = null;

            GUIServerItems = new List<RTListServerItem>();
        }

        /// <summary>
        /// Each timestamp is the epoch second at which that age was zero; 0 means not set, and the
        /// list item's age is then shown as 0.
        /// </summary>
        public int ContinuousAge_TimeStamp
        {
            get;
            set;
        }
        public int Age_TimeStamp
        {
            get;
            set;
        }
        public eServerStatus ServerStatus
        {
            get;
            set;
        }

        public IRTStreamItem StreamItem
        {
            get;
            set;
        }
        public string StreamUID
        {
            get { return StreamItem.StreamUID; }
        }
        public bool IsListening
        {
            get;
            set;
        }
        public bool IsAutomatic
        {
            get;
            set;
        }
        public bool IsManual
        {
            get;
            set;
        }
        public bool IsWishHunting
        {
            get;
            set;
        }
        public bool IsRecordingTimer
        {
            get;
            set;
        }
        public bool IsContinous
        {
            get;
            set;
        }
        public bool IsDownloading
        {
            get;
            set;
        }

        public bool IsActive
        {
            get
            {
                return IsListening | IsDownloading;
            }
        }

        public bool IsJustStarted
        {
            get;
            set;
        }
        public bool HasValidTrack
        {
            get;
            set;
        }
        public bool IsFavorite
        {
            get { return StreamItem.IsFavorite; }
        }
        public long DownloadedBytes
        {
            get;
            set;
        }
        /// <summary>
        /// Read-and-reset: returns the bytes counted since the last read and zeroes the counter, so
        /// a second read right after gives 0.
        /// </summary>
        public long DownloadedLastRefresh
        {
            get
            {
                long bytesDownloaded = DownloadedBytes;
                DownloadedBytes = 0;
                return bytesDownloaded;
            }
        }

        protected List<RTListServerItem> GUIServerItems
        {
            get;
            set;
        }
        protected RTListServerItem FirstGUIServerItem
        {
            get
            {
                if (GUIServerItems != null && GUIServerItems.Count > 0)
                    return GUIServerItems[0];
                else
                    return null;
            }
        }


        /// <summary>
        /// Whole seconds since the epoch, cast to int.
        /// </summary>
        protected static int TimeStampInSeconds()
        {
            return (int)(DateTime.UtcNow - BEGIN_TIMESTAMP).TotalSeconds;
        }

        /// <summary>
        /// Gives every list item the shared display data, and while receiving recomputes ages from
        /// the timestamps; imprecise ages are also reported to the player logic. Example:
        /// Age_TimeStamp 970 at second 1045 sets Age to 75.
        /// </summary>
        protected void UpdateAgesGUIItems()
        {
            int timeStamp = TimeStampInSeconds();
            GUIServerItems.ForEach((RTListServerItem itm) => {
                itm.setLivingItemDisplayData(itemDisplayData);

                if (ServerStatus == eServerStatus.Status_RECEIVING)
                {
                    if (!itm.PreciseAge)
                    {
                        if (Age_TimeStamp == 0)
                        {
                            itm.Age = 0;
                        }
                        else
                        {
                            itm.Age = timeStamp - Age_TimeStamp;
                        }
                        ItemDisplayAndPlayerBusinessLogic.Instance.onUpdate_PlayTimeInSeconds(StreamItem.StreamUID, itm.Age);
                    }

                    if (ContinuousAge_TimeStamp == 0)
                    {
                        itm.ContinuousAge = 0;
                    }
                    else
                    {
                        itm.ContinuousAge = timeStamp - ContinuousAge_TimeStamp;
                    }
                }
            } );
        }

        protected Radio_LivingItemDisplayData itemDisplayData;

        /// <summary>
        /// Before removing the resource's items, stores the first item's ages as timestamps and
        /// keeps its display data. Example: at second 1000 an item with Age 30 gives Age_TimeStamp
        /// 970, so an item added later picks up the age from there.
        /// </summary>
        public void RemoveAllGUIItemsByResourceName(string resource)
        {
            int timeStamp = TimeStampInSeconds();
            if(FirstGUIServerItem != null)
            {
                Age_TimeStamp = timeStamp - FirstGUIServerItem.Age;
                ContinuousAge_TimeStamp = timeStamp - FirstGUIServerItem.ContinuousAge;
                itemDisplayData = (FirstGUIServerItem.getDisplayItem() as Radio_LivingItemDisplayData);
            }

            GUIServerItems.RemoveAll(i => i.ResourceName.Equals(resource));
        }

        /// <summary>
        /// Matches by item ID and resource name; the new item takes the old one's view path and
        /// list position, then gets the current flags and ages. Does nothing when no item matches.
        /// </summary>
        public void ReplaceGUIItem(RTListServerItem newItm)
        {
            int index = GUIServerItems.FindIndex(i => i.ItemID == newItm.ItemID && i.ResourceName.Equals(newItm.ResourceName));
            if (index != -1)
            {
                RTListServerItem old = GUIServerItems[index];
                newItm.ViewPath = old.ViewPath;
                GUIServerItems.RemoveAt(index);
                GUIServerItems.Insert(index, newItm);

                UpdateGUIFlags();
                UpdateAgesGUIItems();
            }
        }

        /// <summary>
        /// Null is ignored; a new item is brought up to date with flags and ages at once.
        /// </summary>
        public void AddGUIItem(RTListServerItem newItm)
        {
            if (newItm != null)
            {
                GUIServerItems.Add(newItm);

                UpdateGUIFlags();
                UpdateAgesGUIItems();
            }
        }

        /// <summary>
        /// Clears every flag and the byte counter, then pushes the stopped state to the list items;
        /// ages, timestamps and server status stay.
        /// </summary>
        public void SetStopped()
        {
            IsDownloading = false;
            IsListening = false;
            IsWishHunting = false;
            IsContinous = false;
            HasValidTrack = false;
            IsAutomatic = false;
            IsManual = false;
            IsJustStarted = false;
            IsRecordingTimer = false;
            DownloadedBytes = 0;
            UpdateGUIFlags();
        }

        /// <summary>
        /// Order matters: the flags are pushed first so the first item's display data reflects
        /// them, then that object is shared by all items. The player logic is then told recording
        /// when downloading with a valid track, and the second flag when downloading without one.
        /// </summary>
        public void UpdateGUIFlags()
        {
            GUIServerItems.ForEach((RTListServerItem itm) => {
                itm.IsDownloading = IsDownloading;
                itm.IsListening = IsListening;
                itm.IsWishHunting = IsWishHunting;
                itm.IsContinous = IsContinous;
                itm.IsRecordingTimer = IsRecordingTimer;
                itm.RecordingState = HasValidTrack ? RecordingStateType.Recording : RecordingStateType.NotRecording;
                itm.ServerStatus = ServerStatus;
            } );

            if(FirstGUIServerItem != null)
            {
                itemDisplayData = (FirstGUIServerItem.getDisplayItem() as Radio_LivingItemDisplayData);
            }
            GUIServerItems.ForEach((RTListServerItem itm) => {
                itm.setLivingItemDisplayData(itemDisplayData);
            } );

            ItemDisplayAndPlayerBusinessLogic.Instance.onRecordingStateChanged(StreamItem.StreamUID, IsDownloading && HasValidTrack, IsDownloading && !HasValidTrack);
        }

        /// <summary>
        /// Maps the player's status code; PLAYING and TWOTIMEOUT both mean receiving, and any
        /// unlisted code falls back to WAITING_FOR_DATA. Only a real change resets imprecise play
        /// times (when entering receiving) and reports play-time visibility, but the status is
        /// pushed to every item on each call.
        /// </summary>
        public void UpdateServerStatus(int status)
        {
            eServerStatus serverSts = eServerStatus.Status_WAITING_FOR_DATA;
            switch (status)
            {
                case (int)eServerStatusType.PLAYING:
                case (int)eServerStatusType.TWOTIMEOUT:
                    serverSts = eServerStatus.Status_RECEIVING;
                    break;
                case (int)eServerStatusType.MULTIPLEXINFO:
                    serverSts = eServerStatus.Status_ANALYZING_STREAM;
                    break;
                case (int)eServerStatusType.FILEOPEN:
                    serverSts = eServerStatus.Status_OPENING_CONNECTION;
                    break;
                case (int)eServerStatusType.HEADERMISSING:
                    serverSts = eServerStatus.Status_WAITING_FOR_META;
                    break;
                case (int)eServerStatusType.CLOSED:
                    serverSts = eServerStatus.Status_WAITING_FOR_DATA;
                    break;
            }

            if (ServerStatus != serverSts)
            {
                ServerStatus = serverSts;

                if (ServerStatus == eServerStatus.Status_RECEIVING)
                {
                    GUIServerItems.ForEach((RTListServerItem itm) => {
                        itm.ResetPlayTimeValue();
                    } );
                }

                ItemDisplayAndPlayerBusinessLogic.Instance.onUpdateShowPlayTime(StreamItem.StreamUID, IsActive);
            }

            GUIServerItems.ForEach((RTListServerItem itm) => {
                itm.ServerStatus = serverSts;
            } );
        }
    }
}
