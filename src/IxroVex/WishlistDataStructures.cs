/*
 * Holds three bindable types behind the wishlist view. WishlistFulfillmentJobParameters carries
 * the job settings with defaults. FulfillmentFilesInfo is a read-only snapshot of file counts
 * taken from a server FulfillmentState. WishlistItem is one list entry: updateWishlistItem copies
 * the server wishlist, picks this client's entry from fulfillingClients and passes it down through
 * updateWishlistState. That method maps the server state, copies the job settings, derives the
 * limit type and progress, and builds the files info. A start or stop request turns off
 * AreServerRequestsAllowed until the next state change or until a 60-second timer runs out.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using ManagedInterfaces;
using jData.wishlist;

namespace IxroVex
{
    //persistent (thus stored in server) state of FulfillmentJob
    public class WishlistFulfillmentJobParameters : BindableObject
    {
        //Media Types
        //----------
        public MediaTypes FulfillmentMediaType { 
            get { return fulfillmentMediaType; } 
            set { SetAndNotify(ref fulfillmentMediaType, value, "FulfillmentMediaType"); } 
        }

        //sources to fulfill
        //------------------
        public bool UseRadioSource 
        {
            get { return useRadioSource; } 
            set { SetAndNotify(ref useRadioSource, value, "UseRadioSource"); }
        }

        public bool UseSearchMusicSource 
        {
            get { return useSearchMusicSource; } 
            set { SetAndNotify(ref useSearchMusicSource, value, "UseSearchMusicSource"); }
        }

        //strategy per WishedTrack/SongWish (aka WishedConcept)
        public string MaxVersionsPerTrack
        {
            // Kept as text: it holds a whole number, or an empty string when
            // updateCurrentFulfillmentJobData cannot parse the server value.
            get { return maxVersionsPerTrack; } 
            set { SetAndNotify(ref maxVersionsPerTrack, value, "MaxVersionsPerTrack"); } 
        }

        //limitTargetType
        //if true: only get music into music collection         -> "collectionCounts",
        //else               only get music into download folder-> "downloadFolderCounts"
        public bool CountingMusicCollection
        {
            get { return countingMusicCollection; } 
            set { SetAndNotify(ref countingMusicCollection, value, "CountingMusicCollection"); } 
        }

        //strategy per Artist/ArtistWish/ArtistAlbumWish//CompilationWish
        //when CWT contains Artists (that have no wishes(tracks or albums), then this is the max nr of tracks to be fulfilled 
        public ArtistWishesSelectionType ArtistWishesSelection
        {
            get { return artistWishesSelection; }
            set { SetAndNotify(ref artistWishesSelection, value, "ArtistWishesSelection"); }
        }

        public string MaxTracksPerArtist
        {
            get { return maxTracksPerArtist; } 
            set { SetAndNotify(ref maxTracksPerArtist, value, "MaxTracksPerArtist"); }
        }

        //others
        public bool AutoStopIfFulfilled
        {
            get { return autoStopIfFulfilled; }
            set { SetAndNotify(ref autoStopIfFulfilled, value, "AutoStopIfFulfilled"); }
        }

        //durable state
        private bool useRadioSource = true;
        /// <summary>
        /// These defaults remain until updateCurrentFulfillmentJobData overwrites them. The two
        /// count limits are kept as text, "50" and "3".
        /// </summary>
        private bool useSearchMusicSource = true;
        private string maxTracksPerArtist = "50";
        private string maxVersionsPerTrack = "3";
        private ArtistWishesSelectionType artistWishesSelection = ArtistWishesSelectionType.TopHitsOnly;
        private bool countingMusicCollection = true;
        private bool autoStopIfFulfilled = true;
        private MediaTypes fulfillmentMediaType = MediaTypes.Audio;
    }

    //momentary(ongoing) state of FulfillmentJob
    public class FulfillmentFilesInfo : BindableObject
    {
        /// <summary>
        /// Leaves every count at zero. updateWishlistState uses this when there is no fulfillment
        /// state for this client.
        /// </summary>
        public FulfillmentFilesInfo() {
        }

        public FulfillmentFilesInfo(FulfillmentState fst) {
            // For example, 4 files fulfilled in the job and 2 locally available give 6.
            FulfilledAndLocalFilesCount = fst.numFulfilledInJob + fst.numFulfilledBecauseLocallyAvailable;
            LocallyAvailableCount = fst.numFulfilledBecauseLocallyAvailable;
            FulfilledInJobCount = fst.numFulfilledInJob;
            CurrentlyRecordingInJobCount = fst.numCurrentlyRecordingInJob;
            WontLoadBecauseExhaustedCount = fst.numNotFulfilledBecauseExhausted;
            int toBeFulfilledCount = -1;
            // numToBefulfilledInJob is text and may be "unlimited". When it is not a number, the
            // total is -1. For example, "10" with 2 local files gives 12.
            if (int.TryParse(fst.numToBefulfilledInJob, out toBeFulfilledCount))
            {
                FilesToBeFulfilledInJobPlusLocallyAvailableCount = toBeFulfilledCount + fst.numFulfilledBecauseLocallyAvailable;
            }
            else 
            {
                FilesToBeFulfilledInJobPlusLocallyAvailableCount = -1;
            }
        }

        public int FulfilledAndLocalFilesCount
        {
            get;
            private set;
        }

        public int LocallyAvailableCount
        {
            get;
            private set;
        }

        public int FulfilledInJobCount
        {
            get;
            private set;
        }

        public int CurrentlyRecordingInJobCount
        {
            get;
            private set;
        }

        public int WontLoadBecauseExhaustedCount
        {
            get;
            private set;
        }

        public int FilesToBeFulfilledInJobPlusLocallyAvailableCount
        {
            get;
            private set;
        }
    }

    //variable state for virtualized list control
    public class WishlistItem : BindableObject
    {
        /// <summary>
        /// A single shared instance stands for the create-new button. isButton recognises it by
        /// reference, and it holds placeholder values: "NO_UID" and item ID -1.
        /// </summary>
        public static WishlistItem ButtonItem_CreateNew = 
            new WishlistItem("CREATE_NEW_BUTTON", 0, "NO_UID", -1);

        //model data
        //----------
        public string WishlistName 
        { 
            get { return wishlistName; } 
            set { SetAndNotify(ref wishlistName, value, "WishlistName"); }
        }

        /// <summary>
        /// Set only by the constructors and updateWishlistItem.
        /// </summary>
        public int ListItemId
        {
            get;
            private set;
        }


        public string WishlistUID
        {
            get;
            private set;
        }

        public int WishesCount 
        { 
            get { return wishesCount; } 
            set { SetAndNotify(ref wishesCount, value, "WishesCount"); } 
        }

        public int CurrentlyRecordedCount 
        {
            get { return currentlyRecordedCount; }
            set { SetAndNotify(ref currentlyRecordedCount, value, "CurrentlyRecordedCount"); } 
        }

        public int WishlistRecordingCount 
        {
            get { return wishlistRecordingCount; }
            set { SetAndNotify(ref wishlistRecordingCount, value, "WishlistRecordingCount"); } 
        }

        public bool IsWishlistItemSelected
        {
            get { return isSelected; }
            set {
                SetAndNotify(ref isSelected, value, "IsWishlistItemSelected");
            }
        }

        /// <summary>
        /// The item is filled from the server record, then this client's fulfillment entry is
        /// looked up. If the list is null or has no entry with a matching clientUID, the state is
        /// reset to idle.
        /// </summary>
        public void updateWishlistItem(jData.wishlist.Wishlist newData, string clientUID) 
        {
            WishlistName = newData.name;
            WishesCount = newData.numWishes;
            WishlistUID = newData.wishlistUID;
            ListItemId = newData.itemID;

            ClientForDisplay clientFulfillingState = null;
            if (null != newData.fulfillingClients)
            {
                // Only the first entry whose clientUID matches is used.
                clientFulfillingState = newData.fulfillingClients.FirstOrDefault((ClientForDisplay info) => info.clientUID == clientUID);
            }
            updateWishlistState(clientFulfillingState);
        }


        //additional (dynamic state)
        //--------------------------
        public WishlistState FulfillingState {
            get { return fulfillingState; }
            protected set {
                // IsIdle and IsFulfilling are derived from this field, so they are notified
                // together with it. When SetAndNotify returns true, onStateUpdateEvent stops the
                // wait timer and allows server requests again, so any state change ends a pending
                // start or stop wait.
                if (SetAndNotify(ref fulfillingState, value, "FulfillingState", "IsIdle", 
                                                   "IsFulfilling")) {
                    IsWaitingForWishes = (value == WishlistState.AwaitingNewWishes);
                    onStateUpdateEvent();
                }
            }
        }

        public bool IsIdle
        {
            get { return fulfillingState == WishlistState.Idle; }
        }

        public bool IsFulfilling
        {
            get
            {
                // Besides Fulfilling, this also counts AwaitingNewWishes and Stopping as active,
                // which is what stopWishlistFulfilling and the fulfilled, exhausted and stopped
                // notifications check.
                return fulfillingState == WishlistState.Fulfilling
                    || fulfillingState == WishlistState.AwaitingNewWishes
                    || fulfillingState == WishlistState.Stopping;
            }
        }

        public bool IsWaitingForWishes
        {
            get { return isWaitingForWishes; }
            set { SetAndNotify(ref isWaitingForWishes, value, "IsWaitingForWishes"); }
        }

        public FulfillingJobType JobLimitType {
            get { return jobLimitType; }
            set {
                // The four flags below read jobLimitType, so each of them is notified whenever
                // SetAndNotify returns true.
                if (SetAndNotify(ref jobLimitType, value, "JobLimitType")) {
                    Notify("UnlimitedFulfilling");
                    Notify("IsLimitedFulfillingWithMaxFilesLimit");
                    Notify("IsUnlimitedOrLimitedWithFilesCount");
                    Notify("IsLimitedFulfillingWithDataAmountOrTimeLimit");
                }
            }
        }

        public bool UnlimitedFulfilling 
        {
            get { return jobLimitType == FulfillingJobType.Unlimited; }
        }

        public bool IsLimitedFulfillingWithMaxFilesLimit 
        {
            get { return FulfillingJobType.FilesCount == jobLimitType; }
        }

        public bool IsUnlimitedOrLimitedWithFilesCount
        {
            get { return jobLimitType == FulfillingJobType.Unlimited
                    || FulfillingJobType.FilesCount == jobLimitType; 
            }
        }

        public bool IsLimitedFulfillingWithDataAmountOrTimeLimit
        {
            get { return FulfillingJobType.DataAmount == jobLimitType 
                    || FulfillingJobType.EndTime == jobLimitType; 
            }
        }

        /// <summary>
        /// Created once and never replaced. updateCurrentFulfillmentJobData changes its properties
        /// in place.
        /// </summary>
        public WishlistFulfillmentJobParameters CurrentFulfillmentJob  { get; } = new WishlistFulfillmentJobParameters();

        public FulfillmentFilesInfo CurrentFulfillmentFilesInfo 
        {
            get { return currentFulfillmentFilesInfo; }
            set { SetAndNotify(ref currentFulfillmentFilesInfo, value, "CurrentFulfillmentFilesInfo"); }
        }

        public int MaxMegabytesOrMinutes 
        {
            get { return maxMegabytesOrMinutes; }
            set { SetAndNotify(ref maxMegabytesOrMinutes, value, "MaxMegabytesOrMinutes"); }
        }

        public int CurrentMegabytesOrMinutes 
        {
            get { return currentMegabytesOrMinutes; }
            set { SetAndNotify(ref currentMegabytesOrMinutes, value, "CurrentMegabytesOrMinutes"); }
        }

        /// <summary>
        /// Acts only in EndTime mode, using the beginTime and endTime stored by updateJobProgress.
        /// Elapsed minutes are measured against DateTime.Now on each call. For example, an end 120
        /// minutes after the begin, checked 30 minutes in, gives Max 120, Current 30 and 25
        /// percent.
        /// </summary>
        public void updateTimeBasedValues()
        {
            if (JobLimitType == FulfillingJobType.EndTime)
            {
                // The casts drop fractional minutes.
                MaxMegabytesOrMinutes = (int)(endTime - beginTime).TotalMinutes;
                CurrentMegabytesOrMinutes = (int)(DateTime.Now - beginTime).TotalMinutes;

                updateDataOrTimeProgressPercent();
            }
        }

        public void updateDataOrTimeProgressPercent()
        {
            // Integer division truncates: 45 of 200 gives 22. A maximum of zero or less gives 0. A
            // current value above the maximum gives more than 100.
            DataOrTimeProgressPercent = 
                MaxMegabytesOrMinutes > 0 ? CurrentMegabytesOrMinutes * 100 / MaxMegabytesOrMinutes : 0;
        }

        public int DataOrTimeProgressPercent  
        {
            get { return dataOrTimeProgressPercent; }
            protected set { SetAndNotify(ref dataOrTimeProgressPercent, value, "DataOrTimeProgressPercent"); }
        }


        public bool IsJobParametersStatusVisible 
        {
            get { return isJobParametersStatusVisible; }
            set { SetAndNotify(ref isJobParametersStatusVisible, value, "IsJobParametersStatusVisible"); }
        }


        //state stuff
        //-----------
        public bool AreServerRequestsAllowed 
        {
            // This is false from a start or stop request until the next state change or the
            // 60-second timeout.
            get { return areServerRequestsAllowed; }
            private set { SetAndNotify(ref areServerRequestsAllowed, value, "AreServerRequestsAllowed"); } 
        }

        public void stopWishlistFulfilling(string clientUID, bool finishRecordingsFirst) 
        {
            // Nothing is done unless the item is in an active state. Requests are turned off and
            // the timer started before the server call, and the call then runs on a
            // BackgroundWorker thread so the caller does not wait on it.
            if (IsFulfilling)
            {
                onStartStopFulfillingRequest(finishRecordingsFirst);
                System.ComponentModel.BackgroundWorker rpcWorker = new System.ComponentModel.BackgroundWorker();
                rpcWorker.DoWork += (sender, e) =>
                {
                    TormeraServerAPI.WishlistAPI.stopFulfilling(StoppedWithCompleteOnGoingFiles, WishlistUID, clientUID);
                };
                rpcWorker.RunWorkerAsync();
            }
        }

        public void onStartStopFulfillingRequest(bool finishRecordingsFirst) 
        {
            // updateCurrentFulfillingState reads this flag when the stopped state arrives.
            StoppedWithCompleteOnGoingFiles = finishRecordingsFirst;
            AreServerRequestsAllowed = false;
            // The timer is created on the first request and reused afterwards.
            if (null == timerWaitingForServerEvent)
            {
                timerWaitingForServerEvent = new DispatcherTimer();
                timerWaitingForServerEvent.Interval = new TimeSpan(0, 0, 60);
                timerWaitingForServerEvent.Tick += onWaitingForServerEventTimedOut;
            }
            timerWaitingForServerEvent.Start();
        }

        /// <summary>
        /// If the server sends no state change within 60 seconds, requests are allowed again
        /// anyway.
        /// </summary>
        private void onWaitingForServerEventTimedOut(object sender, EventArgs e) 
        {
            onStateUpdateEvent();
        }

        private void onStateUpdateEvent() 
        {
            // Stopping the timer here keeps a pending timeout from firing after the state has
            // already arrived.
            if(null != timerWaitingForServerEvent)
                timerWaitingForServerEvent.Stop();
            
            AreServerRequestsAllowed = true;
        }

        public bool HasAtLeastOneArtistWish
        {
            get { return hasAtLeastOneArtistWish; }
            set { SetAndNotify(ref hasAtLeastOneArtistWish, value, "HasAtLeastOneArtistWish"); }
        }

        public bool isButton() {
            // Reference equality, so only the shared ButtonItem_CreateNew instance counts as the
            // button.
            return this == ButtonItem_CreateNew;
        }

        /// <summary>
        /// Static, so one handler is shared by every item. It stays null, and nothing is reported,
        /// until a caller assigns it.
        /// </summary>
        public static Action<string, WishlistFulfillmentReason> actionOnFulfilledWishlist = null;
        private void onFulfilled(WishlistFulfillmentReason reason) 
        {
            if (null != actionOnFulfilledWishlist){
                // The handler is posted to the UI dispatcher at Loaded priority and runs later,
                // reading WishlistName at that time.
                BelsaTra.Utils.UIDispatcher.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Loaded, 
                    new Action(() => {
                            actionOnFulfilledWishlist(WishlistName, reason);
                    }));
            }
        }

        private void updateWishlistState(ClientForDisplay info) 
        {
            // A missing entry or a missing fulfillment state resets the counts, the state, the
            // limit type and the files info to idle values.
            if (null == info || null == info.fulfillmentState) 
            {
                CurrentlyRecordedCount = 0;
                WishlistRecordingCount = 0;
                FulfillingState = WishlistState.Idle;
                JobLimitType = FulfillingJobType.Unlimited;
                CurrentFulfillmentFilesInfo = new FulfillmentFilesInfo();
            }
            else
            {
                CurrentlyRecordedCount = info.fulfillmentState.numFulfilledInJob;
                WishlistRecordingCount = info.fulfillmentState.numCurrentlyRecordingInJob;
                // The state is mapped first, so the fulfilled, exhausted and stopped checks still
                // see the previous IsFulfilling value. Job data, progress and the files snapshot
                // follow.
                updateCurrentFulfillingState(info.fulfillmentState);
                if(null != info.fulfillmentJob)
                {
                    updateCurrentFulfillmentJobData(info.fulfillmentJob);
                }
                // This is null unless both the job and its session limits are present, and then
                // updateJobProgress falls back to numToBefulfilledInJob.
                var sessionLimits = null != info.fulfillmentJob && null != info.fulfillmentJob.perFulfillmentSessionLimits ? info.fulfillmentJob.perFulfillmentSessionLimits : null;  
                updateJobProgress(sessionLimits, info.fulfillmentState);
                CurrentFulfillmentFilesInfo = new FulfillmentFilesInfo(info.fulfillmentState);
            }
        }

        public bool StoppedWithCompleteOnGoingFiles { get; set; } 

        private void updateCurrentFulfillingState(FulfillmentState fst) 
        {
            switch(fst.state) 
            {
                // Both idle and waitingForClient count as an active job. The keep-running
                // refinement gives AwaitingNewWishes, and anything else gives Fulfilling. A server
                // state that no case lists leaves FulfillingState unchanged.
                case FulfillmentState.State.idle:
                case FulfillmentState.State.waitingForClient:
                    if (fst.runningRefinement == "keepRunningEvenIfAllWishesAreFulfilled") 
                    {
                        FulfillingState = WishlistState.AwaitingNewWishes;
                    }
                    else
                    {
                        FulfillingState = WishlistState.Fulfilling;
                    }
                    break;
                case FulfillmentState.State.shallStop:
                    FulfillingState = WishlistState.Stopping;
                    break;
                case FulfillmentState.State.fulfilled:
                    // The notification fires only on the change out of an active state. Once the
                    // state is Fulfilled, IsFulfilling is false, so repeated fulfilled updates
                    // stay silent.
                    if (IsFulfilling) 
                    {
                        if (fst.fulfilledReason == FulfillmentState.FulfilledReason.allWishesFulfilled)
                            onFulfilled(WishlistFulfillmentReason.Fulfilled);
                        else
                            onFulfilled(WishlistFulfillmentReason.ReachedLimit);
                    }
                    FulfillingState = WishlistState.Fulfilled;
                    break;
                case FulfillmentState.State.exhausted:
                    if (IsFulfilling) 
                    {
                        onFulfilled(WishlistFulfillmentReason.Exhausted);
                    }
                    FulfillingState = WishlistState.Exhausted;
                    break;
                case FulfillmentState.State.stopped:
                    if (IsFulfilling) 
                    {
                        // A stop is reported only when it was requested with
                        // finishRecordingsFirst. The flag is cleared so that a later stop does not
                        // reuse it.
                        if (StoppedWithCompleteOnGoingFiles) 
                        {
                            onFulfilled(WishlistFulfillmentReason.Stopped);
                            StoppedWithCompleteOnGoingFiles = false;
                        }
                    }
                    FulfillingState = WishlistState.Stopped;
                    break;
            }
        }

        /// <summary>
        /// The session limits are checked in order: a file-size limit, then an end time, then the
        /// text of numToBefulfilledInJob. When a limit value is invalid, an error is logged and
        /// JobLimitType keeps its previous value.
        /// </summary>
        private void updateJobProgress(FulfillmentJob.PerFulfillmentSessionLimits sessionLimits, FulfillmentState fst) 
        {
            //investigate perFulfillmentSessionLimits first
            if (null != sessionLimits && sessionLimits.limitType == "sizeOfFilesAdded")
            {
                // A missing or non-positive size counts as invalid.
                if (sessionLimits.sizeOfFilesAdded.HasValue && sessionLimits.sizeOfFilesAdded > 0)
                {
                    JobLimitType = FulfillingJobType.DataAmount;
                    MaxMegabytesOrMinutes = sessionLimits.sizeOfFilesAdded.Value;
                    CurrentMegabytesOrMinutes = fst.sizeFulfilledInJob;
                    updateDataOrTimeProgressPercent();
                }
                else
                {
                    log4net.LogManager.GetLogger("Wishlists").Error("ERROR in perFulfillmentSessionLimits: invalid perFulfillmentSessionLimits.sizeOfFilesAdded");
                }
            }
            else if (null != sessionLimits && sessionLimits.limitType == "endTime") 
            {
                DateTime parsedEndTime;
                DateTime parsedBeginTime;
                // Both the end time and the last start must parse, using DateTime.TryParse with
                // the current culture; otherwise neither time is stored.
                if (DateTime.TryParse(sessionLimits.time, out parsedEndTime)
                    && DateTime.TryParse(fst.lastFulfillmentStart, out parsedBeginTime))
                {
                    JobLimitType = FulfillingJobType.EndTime;
                    endTime = parsedEndTime;
                    beginTime = parsedBeginTime;
                    updateTimeBasedValues();
                }
                else
                {
                    log4net.LogManager.GetLogger("Wishlists").Error("ERROR in perFulfillmentSessionLimits: invalid perFulfillmentSessionLimits.time or fulfillmentState.lastFulfillmentStart");
                }
            }            
            else
            {
                //now fallback to knowledge in fulfillmentState

                //check for 'unlimited'
                //we will also get "unlimited" from fst.numToBefulfilledInJob - this, because canceled state is set only after all recordings were completed
                //this state can happen in alarm mode, e.g.
                if ("unlimited" == fst.numToBefulfilledInJob)
                {
                    JobLimitType = FulfillingJobType.Unlimited;
                }
                else
                {
                    //OK, there is a number in fst.numToBefulfilledInJob
                    //so it is limited to certain files count
                    JobLimitType = FulfillingJobType.FilesCount;
                }
            }
        }

        private void updateCurrentFulfillmentJobData(FulfillmentJob fj) 
        {
            CurrentFulfillmentJob.FulfillmentMediaType = TormeraServerAPI.WishlistAPI.getMediaTypeFromText(fj.av);

            // If the target limits are null, the count, target and strategy settings keep their
            // previous values.
            if (null != fj.perWishedConceptTargetLimits)
            {
                int parsedNumber = -1;
                // Parsing and formatting normalises the text, so "05" becomes "5", and text that
                // is not a number becomes an empty string.
                if(int.TryParse(fj.perWishedConceptTargetLimits.maxVersionsPerTrack, out parsedNumber))
                    CurrentFulfillmentJob.MaxVersionsPerTrack = parsedNumber.ToString();
                else
                    CurrentFulfillmentJob.MaxVersionsPerTrack = string.Empty;

                if(int.TryParse(fj.perWishedConceptTargetLimits.maxTracksPerArtist, out parsedNumber))
                    CurrentFulfillmentJob.MaxTracksPerArtist = parsedNumber.ToString();
                else
                    CurrentFulfillmentJob.MaxTracksPerArtist = string.Empty;

                // Only an exact, case-sensitive "collectionCounts" gives true; any other value,
                // including null, gives false.
                CurrentFulfillmentJob.CountingMusicCollection = 
                    0 == string.Compare(fj.perWishedConceptTargetLimits.limitTargetType, "collectionCounts");

                CurrentFulfillmentJob.ArtistWishesSelection = 
                    TormeraServerAPI.WishlistAPI.parseArtistWishesStrategy(fj.perWishedConceptTargetLimits.strategyArtistWishes);
            }

            // Each source is turned on just by the presence of its object in the job.
            CurrentFulfillmentJob.UseRadioSource = (null != fj.recordRadio);
            CurrentFulfillmentJob.UseSearchMusicSource = (null != fj.downloadPortal);
            CurrentFulfillmentJob.AutoStopIfFulfilled = !fj.keepRunningEvenIfAllWishesAreFulfilled;
        }

        private FulfillingJobType jobLimitType = FulfillingJobType.Unlimited;
        private FulfillmentFilesInfo currentFulfillmentFilesInfo = new FulfillmentFilesInfo();

        private int maxMegabytesOrMinutes  = 0;
        private int currentMegabytesOrMinutes  = 0;
        private int dataOrTimeProgressPercent  = 0;
        private bool isJobParametersStatusVisible = false;
        private DateTime beginTime;
        private DateTime endTime;

        //state
        private bool areServerRequestsAllowed = true;
        private DispatcherTimer timerWaitingForServerEvent = null;

        private bool hasAtLeastOneArtistWish = false;
        

        //display cached data
        private string wishlistName;
        private int wishesCount = 0;
        private int currentlyRecordedCount = 0;
        private int wishlistRecordingCount = 0;
        private bool isSelected = false;
        private WishlistState fulfillingState = WishlistState.Idle;
        private bool isWaitingForWishes = false;

        /// <summary>
        /// Used for the button sentinel. The state stays at its Idle default because no server data
        /// is applied.
        /// </summary>
        public WishlistItem(string name, int wishesCount, string wishlistUid, int listItemId)
        {
            WishlistName = name;
            WishlistUID = wishlistUid;
            WishesCount = wishesCount;
            ListItemId = listItemId;
        }

        /// <summary>
        /// All fields come from updateWishlistItem, so a missing client entry yields an idle item.
        /// </summary>
        public WishlistItem(jData.wishlist.Wishlist serverData, string clientUID) 
        {
            updateWishlistItem(serverData, clientUID);
        }
    }
}
