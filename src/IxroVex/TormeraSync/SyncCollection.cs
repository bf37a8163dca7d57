/*
 * Keeps an in-memory collection of payload items, grouped by a key taken from PayloadMetadata, in
 * step with a remote collection and with a per-account text file. Local edits (Add, Insert,
 * Remove, Modified, list operations) change the grouped sorted collections under threadLock, mark
 * the touched items as pending with Modified == -1 and hand them to UploadItems on a thread-pool
 * delegate. PerformSynchronize pulls remote items newer than _lastSyncTimeStamp, merges them
 * through AddOrUpdateItems, re-uploads anything still pending and saves the file. Failed uploads
 * raise a counter that ShouldDelayExecution turns into a growing one-shot timer delay, and the
 * timer later calls Synchronize again. The constructor loads the file before starting the first
 * sync, and OnLoginStateChange flushes and then swaps the account, communicator and file path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Threading;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Windows.Controls;

using IxroVex;
using BelsaTra.BaseServices.DebugUtils;

using fastJSON;

using System.Timers;
using BelsaTra.Utils;
using BelsaTra;
using IxroVex.TormeraSync.Engine;
using ManagedInterfaces;
using System.Globalization;
using IxroVex.TormeraSync.GenericSync;

namespace IxroVex.TormeraSync
{
    /// <summary>
    /// Called by OnLoginStateChange once remote items have been merged into the kept local data.
    /// </summary>
    public delegate void MergeCollectionFinishedDelegate();
    /// <summary>
    /// Returning true keeps the local item: ClearCollectionData keeps it when the account changes,
    /// and AddOrUpdateItems skips the incoming remote copy for it.
    /// </summary>
    public delegate bool MergeCollectionKeepLocalDelegate<TPayload>(WboSyncItem<TPayload> localElement);

    /// <summary>
    /// TPayload needs a parameterless constructor because RenameList and CreateDummyItem build
    /// fresh payloads with new TPayload().
    /// </summary>
    public class SyncCollection<TPayload> : ISyncCollection<TPayload>, ISyncCollection
        where TPayload : new()
    {
        #region privdate data, inner types, delegates
        
        /// <summary>
        /// Listeners get ItemListModified(this) from NotifyItemListModified after a sync or a file
        /// load, depending on the NotifySyncListener mode passed in.
        /// </summary>
        private List<ISyncCollectionListener> _syncCollectionListeners = new List<ISyncCollectionListener>();

        /// <summary>
        /// Maps a group key, the value of _payloadMetadata.GroupByProperty for a payload, to the
        /// sorted collection holding that group's items, including deleted entries (SortIndex -1)
        /// and dummy entries (SortIndex -2) that are kept until their upload is confirmed.
        /// </summary>
        private Dictionary<string, SyncItemsSortedCollection<TPayload>> _GroupedPayloadToWboSyncItem =
            new Dictionary<string, SyncItemsSortedCollection<TPayload>>();

        /// <summary>
        /// Wraps PerformSynchronize so TrySynchronize can run it on a thread-pool thread with
        /// BeginInvoke.
        /// </summary>
        delegate void SynchronizeDelegate(NotifySyncListener notifyChanges);
        SynchronizeDelegate synchorinizationDelegate;

        /// <summary>
        /// Lock object shared by nearly every method, including code running on the upload, sync
        /// and timer threads.
        /// </summary>
        private object threadLock = new object();
        /// <summary>
        /// Set to true and back to false by PerformSynchronize through SetSyncInProgress; while
        /// true, TrySynchronize arms the timer instead of starting another run.
        /// </summary>
        private bool _synchronizationInProgress = false;
        /// <summary>
        /// Set when a sync finds nothing left to upload or an upload succeeds; reported by
        /// SynchWasDone.
        /// </summary>
        protected bool _syncWasDone = false;


        protected eCollection _collection;
        private TormeraCloudComunicator _collectionCloud;

        protected PayloadMetadata<TPayload> _payloadMetadata;

        /// <summary>
        /// Lower and upper bounds, in milliseconds, for the retry interval that
        /// ShouldDelayExecution computes.
        /// </summary>
        private const double _delayTimerMin = 1000;
        private const double _delayTimerMax = 30000;
        /// <summary>
        /// One-shot timer (AutoReset is turned off in the constructor) whose Elapsed handler calls
        /// Synchronize again.
        /// </summary>
        private System.Timers.Timer _delayedSyncTimer = new System.Timers.Timer(_delayTimerMin); // 1sec
        /// <summary>
        /// Count of upload failures since the last success; SaveExecutionInfo resets it to 0, and
        /// ShouldDelayExecution multiplies _delayTimerMin by it.
        /// </summary>
        private int _uploadFailed = 0;
        /// <summary>
        /// Time of the last upload attempt in milliseconds, taken as DateTime.Now.Ticks /
        /// TicksPerMillisecond.
        /// </summary>
        private double _lastRetryTimeStamp = 0;

        /// <summary>
        /// Highest Modified value seen among merged items; passed to GetWBOList to fetch only newer
        /// items, written as the first line of the storage file, and reset to 0 on account change
        /// or on an incompletely decoded file.
        /// </summary>
        private double _lastSyncTimeStamp = 0;

        private string _uuid = String.Empty;


        private string _basePath;
        /// <summary>
        /// Built by InitFilePath from _basePath, the account's username and the collection type.
        /// </summary>
        private string _localStorageFilePath;

        public MergeCollectionFinishedDelegate MergeCollectionFinishedCallback = null;
        public MergeCollectionKeepLocalDelegate<TPayload> MergeCollectionKeepLocalCallback = null;

        private TormeraSync.AuthenticationFailedDelegate _authenticationFailedDelegate = null;
        private CertificationValidationFailedDelegate _certFailedCallback = null;

        private ITormeraLoginAccount _currentLogin = null;

        /// <summary>
        /// Replaced in the constructor by the JSON.Instance default and, in the longer overload, by
        /// the caller's value.
        /// </summary>
        private bool _serializeNullValues = true;

        private PayloadComparer<TPayload> _payloadComparer = null;

        #endregion privdate data, inner types, delegates
       
        #region public API
        /// <summary>
        /// The chained constructor runs first, and it already creates the communicator, loads the
        /// file and starts the first sync with the JSON.Instance default; this body then sets the
        /// flag used by later saves and uploads.
        /// </summary>
        public SyncCollection(eCollection collection, PayloadMetadata<TPayload> payloadMetadata, ITormeraLogin tormeraLogin,
            string path, string uuid,
            TormeraSync.AuthenticationFailedDelegate authenticationFailedDelegate,
            CertificationValidationFailedDelegate certFailedCallback, bool serializeNullValues, PayloadComparer<TPayload> payloadComparer = null)
            : this(collection, payloadMetadata, tormeraLogin, path, uuid, authenticationFailedDelegate, certFailedCallback, payloadComparer)
        {
            _serializeNullValues = serializeNullValues;
        }

        public SyncCollection(eCollection collection, PayloadMetadata<TPayload> payloadMetadata, ITormeraLogin tormeraLogin,
            string path, string uuid,
            TormeraSync.AuthenticationFailedDelegate authenticationFailedDelegate,
            CertificationValidationFailedDelegate certFailedCallback,
            PayloadComparer<TPayload> payloadComparer = null)
        {
            // Taken before the communicator is created below, which receives this value.
            _serializeNullValues = JSON.Instance.SerializeNullValues;

            _collection = collection;
            _payloadMetadata = payloadMetadata;

            _uuid = uuid;

            // The current account decides the storage file name and which account the communicator
            // talks to.
            _currentLogin = tormeraLogin.getCurrentAccount();

            _certFailedCallback = certFailedCallback;
            _basePath = path;

            _collectionCloud = new TormeraCloudComunicator(_currentLogin, collection, uuid, authenticationFailedDelegate, _certFailedCallback, _serializeNullValues);
            _authenticationFailedDelegate = authenticationFailedDelegate;
            _payloadComparer = payloadComparer;

            // Stored once so TrySynchronize can call BeginInvoke on it.
            synchorinizationDelegate = new SynchronizeDelegate(PerformSynchronize);

            // With AutoReset off, each Start fires the handler once; later retries re-arm it.
            _delayedSyncTimer.AutoReset = false;
            _delayedSyncTimer.Elapsed += new ElapsedEventHandler(OnDelayedSyncTimerCallback);

            // The file path has to be set before LoadLocalData opens the file.
            InitFilePath();

            // local data loading
            LoadLocalData(false, NotifySyncListener.EnableNotification);

            // BeginInvoke runs the first sync on a thread-pool thread, so the constructor returns
            // before any network call finishes.
            TrySynchronize(NotifySyncListener.EnableNotification);
        }

        public void Init()
        {
        }

        #region inherited interface
        /// <summary>
        /// Under threadLock: stops the retry timer, runs one sync on the calling thread to flush
        /// the old account's pending changes, clears server data if the old account was anonymous,
        /// then switches account, communicator and file path. With keepSyncData, every local item
        /// is marked pending and the new account's remote items are merged in; otherwise the local
        /// items are cleared (or filtered by the keep-local callback) and the new account's file is
        /// loaded.
        /// </summary>
        public void OnLoginStateChange(ITormeraLoginAccount loginInfo, bool keepSyncData) 
        {
            using (new ScopedTraceNET(string.Format("--MEASURE_LOGIN-- SyncCollection::OnLoginStateChange [{0}]", _collection.ToString())))
            {
                // Merging is enabled just when a keep-local callback is set; the flag is passed to
                // AddOrUpdateItems, ClearCollectionData and LoadLocalData.
                bool merge = MergeCollectionKeepLocalCallback != null;

                lock (threadLock)
                {
                    // Stops a pending retry so the timer does not start a sync against the old
                    // account midway through the switch.
                    _delayedSyncTimer.Enabled = false;

                    // Called directly rather than through TrySynchronize, so it still uses the old
                    // account's communicator.
                    PerformSynchronize(NotifySyncListener.DisableNotification);

                    // _currentLogin still refers to the previous account here because it is
                    // replaced a few lines below.
                    if (_currentLogin.IsAnonymous)
                    {
                        DeleteAllServerData();
                    }

                    // Reset so the fetch for the new account starts from 0 and returns its whole
                    // collection.
                    _lastSyncTimeStamp = 0;
                    _currentLogin = loginInfo;
                    _collectionCloud = new TormeraCloudComunicator(loginInfo, _collection, _uuid, _authenticationFailedDelegate, _certFailedCallback, _serializeNullValues);

                    InitFilePath();

                    if (keepSyncData)
                    {
						// Every stored item, including deleted and dummy entries, is flagged
						// pending so the next PerformSynchronize uploads it to the new account.
						foreach (var key in _GroupedPayloadToWboSyncItem.Keys)
						{
							foreach (var item in _GroupedPayloadToWboSyncItem[key].Items())
							{
								SetModified(item);
							}
						}

                        // With _lastSyncTimeStamp just reset to 0, this fetches the new account's
                        // full remote list.
                        var wboList = GetRemoteWboList(_lastSyncTimeStamp);

                        var remoteItems = ParseWboList(wboList);

                        // With the base IsModified, local items were all just flagged pending, so
                        // existing entries are not overwritten by remote copies; remote items
                        // missing locally are added, and items the callback keeps are skipped.
                        AddOrUpdateItems(remoteItems, merge);

                        if (MergeCollectionFinishedCallback != null)
                            MergeCollectionFinishedCallback();
                    }
                    else
                    {
                        // Empties or filters the groups before loading, so the new account's file
                        // is merged into what is left.
                        ClearCollectionData(merge);
                        LoadLocalData(merge, NotifySyncListener.DisableNotification);
                    }
                }
            }
        }

        /// <summary>
        /// ForceNotification makes the sync notify listeners even when nothing changed.
        /// </summary>
        public void OnLoginDone()
        {
            TrySynchronize(NotifySyncListener.ForceNotification);
        }

		/// <summary>
		/// With the callback, items it rejects are removed and the rest are flagged pending so they
		/// upload to the new account; group entries stay in the map even if emptied. Without it,
		/// every group is dropped.
		/// </summary>
		private void ClearCollectionData(bool callMergeDelegate)
        {
			if (callMergeDelegate && MergeCollectionKeepLocalCallback != null)
			{
				foreach (var key in _GroupedPayloadToWboSyncItem.Keys)
				{
					_GroupedPayloadToWboSyncItem[key].Items().RemoveAll(item => !MergeCollectionKeepLocalCallback(item)); // remove "deny keeping" items only
					_GroupedPayloadToWboSyncItem[key].Items().ForEach(item => SetModified(item)); // the rest will be synced at once
				}
			}
			else
				_GroupedPayloadToWboSyncItem.Clear();
        }

        /// <summary>
        /// Added listeners are called from whichever thread runs the sync or load.
        /// </summary>
        public void AddListener(ISyncCollectionListener listener)
        {
            _syncCollectionListeners.Add(listener);
        }

        public void RemoveListener(ISyncCollectionListener listener)
        {
            _syncCollectionListeners.Remove(listener);
        }

        /// <summary>
        /// Public entry point for a sync, with notification when items changed.
        /// </summary>
        public void Synchronize()
        {
            TrySynchronize(NotifySyncListener.EnableNotification);
        }

        public eCollection getCollectionType()
        {
            return _collection;
        }

        /// <summary>
        /// Returns one entry per group holding its visible items, deleted and dummy entries
        /// excluded. A group with no visible items is still returned, as an empty list, when its
        /// first stored entry is a dummy, which is how a list created by CreateList or RenameList
        /// shows up while empty; other empty groups are left out.
        /// </summary>
        public Dictionary<string, IEnumerable<TPayload>> Items()
        {
            lock (threadLock)
            {
                Dictionary<string, IEnumerable<TPayload>> itemsList = new Dictionary<string, IEnumerable<TPayload>>();

                foreach (var key in _GroupedPayloadToWboSyncItem.Keys)
                {
                    // ItemsFromList takes threadLock again on the same thread, which Monitor-based
                    // locks allow.
                    IEnumerable<TPayload> items = ItemsFromList(key);
                    if (items.Count() > 0)
                    {
                        itemsList.Add(key, items);
                    }
                    else
                    {
                        var fullList = _GroupedPayloadToWboSyncItem[key].Items();
                        if (fullList.Count() > 0
                            && IsDummyItem(fullList.First()))
                        {
                            itemsList.Add(key, new List<TPayload>());
                        }
                    }
                }

                return itemsList;
            }
        }

        /// <summary>
        /// Returns a copy of the visible payloads of one group; an unknown group name yields an
        /// empty list.
        /// </summary>
        public IEnumerable<TPayload> ItemsFromList(string name)
        {
            List<TPayload> result = new List<TPayload>();

            lock (threadLock)
            {
                if (_GroupedPayloadToWboSyncItem.ContainsKey(name))
                {
                    foreach (var item in _GroupedPayloadToWboSyncItem[name].Items())
                    {
                        if (!IsDeleted(item))
                        {
                            result.Add(item.Payload);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Being an iterator, the log line and the network call run on first enumeration, not at
        /// the call. The fetched items are returned without being merged into the local collection,
        /// and deleted ones are left out.
        /// </summary>
        public IEnumerable<TPayload> LastModifiedItems(int itemsCount)
        {
            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LogLevel_Notification, String.Format("SyncCollection::LastModifiedItems for {0}", _collection.ToString()));

            List<WboSyncItem<TPayload>> newItems = new List<WboSyncItem<TPayload>>();
            List<WeaveBasicObject> remoteItems = _collectionCloud.GetLastModifiedItems(itemsCount);
            if (remoteItems.Count != 0)
            {
                newItems = ParseWboList(remoteItems);

                foreach (WboSyncItem<TPayload> item in newItems)
                {
                    if (!IsDeleted(item))
                    {
                        yield return item.Payload;
                    }
                }
            }
        }

        /// <summary>
        /// For each payload, an equal non-deleted stored item has its payload replaced and keeps
        /// its SyncInfo; otherwise a new item with a generated id is stored in its group. Every
        /// processed item is then uploaded in one batch after the lock is released.
        /// </summary>
        public void Add(IEnumerable<TPayload> items)
        {
            var changedItems = new List<WboSyncItem<TPayload>>();

            lock (threadLock)
            {
                foreach (var item in items)
                {
                    bool newItem = true;
                    SyncInfo syncInfo = null;
                    WboSyncItem<TPayload> foundItem = null;
                    // Matching uses Payload.Equals within the payload's group, so a payload equal
                    // to a deleted entry gets a new item rather than reviving the old one.
                    if (ContainsItem(item, ref foundItem)
                        && !IsDeleted(foundItem))
                    {
                        // The wrapper built below shares this SyncInfo object, so Modified values
                        // written during the upload also reach the stored item.
                        syncInfo = foundItem.SyncInfo;
                        foundItem.Payload = item;
                        // updateItemData lets the group's sorted collection account for the new
                        // payload.
                        _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(foundItem.Payload)].updateItemData(foundItem);
                        newItem = false;
                    }
                    else
                    {
                        // Modified -1 is the pending marker that IsModified checks, so the new
                        // item also uploads again on the next sync if this upload fails; SortIndex
                        // starts at 0.
                        syncInfo = new SyncInfo(_payloadMetadata.GenerateId(item), -1, 0);
                    }

                    // For an existing item this wrapper is not stored; it just carries the payload
                    // and shared SyncInfo to the upload.
                    WboSyncItem<TPayload> addedItem = new WboSyncItem<TPayload>();
                    addedItem.SyncInfo = syncInfo;
                    addedItem.Payload = item;

                    if (newItem)
                    {
                        // A payload whose group has no collection yet gets a new one before it is
                        // stored.
                        string key = _payloadMetadata.GroupByProperty(item);
                        if (!_GroupedPayloadToWboSyncItem.ContainsKey(key))
                            _GroupedPayloadToWboSyncItem[key] = SyncInternalCollectionCreator.CreateCollection(_payloadComparer);

                        // The generated id is written into the payload before it is stored.
                        _payloadMetadata.SetSyncId(addedItem.Payload, addedItem.SyncInfo.Id);
                        _GroupedPayloadToWboSyncItem[key].Add(addedItem);
                    }

                    changedItems.Add(addedItem);
                }
            }

            // Called outside the lock; the upload runs on a thread-pool thread.
            UploadItemsOnThread(changedItems);
        }

        /// <summary>
        /// Single-payload form of Add with the same matching and id rules.
        /// </summary>
        public void Add(TPayload item)
        {
            var addedItem = new WboSyncItem<TPayload>();
            List<WboSyncItem<TPayload>> changedItems;

            lock (threadLock)
            {
                bool newItem = true;
                SyncInfo syncInfo = null;
                WboSyncItem<TPayload> foundItem = null;
                if (ContainsItem(item, ref foundItem)
                    && !IsDeleted(foundItem))
                {
                    syncInfo = foundItem.SyncInfo;
                    foundItem.Payload = item;
                    _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(foundItem.Payload)].updateItemData(foundItem);
                    newItem = false;
                }
                else
                {
                    syncInfo = new SyncInfo(_payloadMetadata.GenerateId(item), -1, 0);
                }

                addedItem.SyncInfo = syncInfo;
                addedItem.Payload = item;

                if (newItem)
                {
                    string key = _payloadMetadata.GroupByProperty(item);
                    if (!_GroupedPayloadToWboSyncItem.ContainsKey(key))
                        _GroupedPayloadToWboSyncItem[key] = SyncInternalCollectionCreator.CreateCollection(_payloadComparer);

                    _payloadMetadata.SetSyncId(addedItem.Payload, addedItem.SyncInfo.Id);
                    _GroupedPayloadToWboSyncItem[key].Add(addedItem);
                }
            }

            changedItems = new List<WboSyncItem<TPayload>>();
            changedItems.Add(addedItem);
            UploadItemsOnThread(changedItems);
        }

        /// <summary>
        /// Turns a position counted over visible items into a position in the stored list by adding
        /// the leading run of entries with a negative SortIndex. Example: stored SortIndex values
        /// [-2, -1, 300, 400] and index 1 give 3, the item at 400. Calling First on an empty
        /// collection throws, so callers check the count first.
        /// </summary>
        private int FindRealIndex(SyncItemsSortedCollection<TPayload> coll, int index)
        {
            var items = coll.Items();
            if (items.First().SyncInfo.SortIndex < 0) // few deleted may be present before
            {
                int skipped = 0;
                foreach (var item in coll.Items())
                {
                    if (item.SyncInfo.SortIndex < 0)
                        skipped++;
                    else
                        break;
                }

                index += skipped;
            }

            return index;
        }

        /// <summary>
        /// Chooses the SortIndex a new item at a visible position should take. Index 0 on an empty
        /// group gives 1000; index 0 otherwise takes the first visible item's SortIndex, lowered by
        /// 100 when above 100 (350 gives 250, 80 stays 80); an index inside the list takes the
        /// SortIndex of the item now there; an index at or past Count gives 0.
        /// </summary>
        private int FindSortIndexToInsert(SyncItemsSortedCollection<TPayload> coll, int index)
        {
            int sortIndex = 1;
            if (index == 0)
            {   // insert to the head
                // An empty group starts at 1000, before FindRealIndex would call First on an empty
                // list.
                if (coll.Count() == 0)
                    return 1000;

                index = FindRealIndex(coll, index);
                
                sortIndex = coll.Items()[index].SyncInfo.SortIndex;
                if (sortIndex > 100)
                    sortIndex -= 100;
            }
            else if (index < coll.Count())
            {   // insert before index
                index = FindRealIndex(coll, index);

                sortIndex = coll.Items()[index].SyncInfo.SortIndex;
            }
            else
            {   // insert to the end
                // Returns 0 for an append; what that value does is up to coll.Add.
                sortIndex = 0;
            }
            
            return sortIndex;
        }

        /// <summary>
        /// Reports that a top insert has no room: the head SortIndex from FindSortIndexToInsert is
        /// below 100, or is exactly 100 and an item already holds 100. Example: a first visible
        /// item at 150 gives 50, so true; at 350 it gives 250, so false. A group that does not
        /// exist yet gives false.
        /// </summary>
        private bool CannotInsertOnTop(IEnumerable<TPayload> items)
        {
            lock (threadLock)
            {
                // The group is read from the first payload, so callers must pass at least one
                // item; Insert checks the count first.
                string groupedProperty = _payloadMetadata.GroupByProperty(items.First());
                if (!_GroupedPayloadToWboSyncItem.ContainsKey(groupedProperty))
                    return false;

                var coll = _GroupedPayloadToWboSyncItem[groupedProperty];

                int sortIndex = FindSortIndexToInsert(coll, 0);
                
                return 
                    sortIndex < 100 || 
                    (sortIndex == 100 && (-1 != coll.Items().FindIndex(item => (item.SyncInfo.SortIndex == sortIndex))));
            }
        }

        /// <summary>
        /// Empty input does nothing. More than 100 items go through InsertItemsWithReserve with no
        /// extra slots; a top insert without room goes through it with 10000000 extra slots. If
        /// neither applies, or Reserve fails, the items are added by InsertItems.
        /// </summary>
        public void Insert(IEnumerable<TPayload> items, int index)
        {
			bool insertedWithReserve = false;
			int itemsCount = items.Count();

			if (itemsCount == 0)
				return;

			if (itemsCount > 100)
				insertedWithReserve = InsertItemsWithReserve(items, index, 0);
			else if (index == 0 && CannotInsertOnTop(items))
				insertedWithReserve = InsertItemsWithReserve(items, index, 10000000);
			
			if(!insertedWithReserve)
				InsertItems(items, index);
        }

		/// <summary>
		/// Asks coll.Reserve for room for the items plus the extra slots starting at the computed
		/// SortIndex, then adds the items from there upward. When Reserve fails it returns false
		/// without adding items, although the group may already have been created. Items moved by
		/// Reserve and by each Add are merged into one upload list.
		/// </summary>
		public bool InsertItemsWithReserve(IEnumerable<TPayload> items, int index, int additionalFreeSlots)
		{
			if (items.Count() == 0)
				return true;

			List<WboSyncItem<TPayload>> changedItems = new List<WboSyncItem<TPayload>>();

			lock (threadLock)
			{
				string groupedProperty = _payloadMetadata.GroupByProperty(items.First());
				if (!_GroupedPayloadToWboSyncItem.ContainsKey(groupedProperty))
					_GroupedPayloadToWboSyncItem[groupedProperty] = SyncInternalCollectionCreator.CreateCollection(_payloadComparer);

				SyncItemsSortedCollection<TPayload> coll = _GroupedPayloadToWboSyncItem[groupedProperty];
				
				int sortIndex = FindSortIndexToInsert(coll, index);

				List<WboSyncItem<TPayload>> freedItems = new List<WboSyncItem<TPayload>>();
				// freedItems receives the items Reserve changed, so they are uploaded with the new
				// ones.
				if (!coll.Reserve(items.Count() + additionalFreeSlots, sortIndex, ref freedItems))
					return false;

				// Example: 10000000 extra slots add 1,000,000,000 to the starting SortIndex, which
				// still fits in an int for starting values below about 1,147,000,000.
				if (additionalFreeSlots > 0)
					sortIndex += (additionalFreeSlots*100);

				foreach (var item in items)
				{
					WboSyncItem<TPayload> addedItem = new WboSyncItem<TPayload>();
					addedItem.SyncInfo = new SyncInfo(_payloadMetadata.GenerateId(item), -1, sortIndex);
					addedItem.Payload = item;

					_payloadMetadata.SetSyncId(addedItem.Payload, addedItem.SyncInfo.Id);

					var movedAndChanged = coll.Add(addedItem);

					// Merges so an item changed by several Add calls is uploaded once, in its
					// latest state.
					MergeModifications(ref freedItems, movedAndChanged);

					// prepare for second insert
					sortIndex = addedItem.SyncInfo.SortIndex + 100;
				}

				// Uploads the items moved by Reserve together with the added ones.
				changedItems = freedItems;
			}

			// asynch synch with netwrok
			UploadItemsOnThread(changedItems);
			return true;
		}
		
		/// <summary>
		/// Adds the items without reserving room: they are processed last to first, and each
		/// following item targets the SortIndex that coll.Add gave the item just added. The changed
		/// items returned by each Add are merged and uploaded once the lock is released.
		/// </summary>
		public void InsertItems(IEnumerable<TPayload> items, int index)
		{
			if (items.Count() == 0)
				return;

			List<WboSyncItem<TPayload>> changedItems = new List<WboSyncItem<TPayload>>();

			lock (threadLock)
			{
				string groupedProperty = _payloadMetadata.GroupByProperty(items.First());
				if (!_GroupedPayloadToWboSyncItem.ContainsKey(groupedProperty))
					_GroupedPayloadToWboSyncItem[groupedProperty] = SyncInternalCollectionCreator.CreateCollection(_payloadComparer);

				SyncItemsSortedCollection<TPayload> coll = _GroupedPayloadToWboSyncItem[groupedProperty];

				int sortIndex = FindSortIndexToInsert(coll, index);

				foreach (var item in items.Reverse())
				{
					WboSyncItem<TPayload> addedItem = new WboSyncItem<TPayload>();
					addedItem.SyncInfo = new SyncInfo(_payloadMetadata.GenerateId(item), -1, sortIndex);
					addedItem.Payload = item;

					_payloadMetadata.SetSyncId(addedItem.Payload, addedItem.SyncInfo.Id);

					var movedAndChanged = coll.Add(addedItem);

					MergeModifications(ref changedItems, movedAndChanged);

					// prepare for second insert
					sortIndex = addedItem.SyncInfo.SortIndex;
				}
			}

			UploadItemsOnThread(changedItems);
		}

		/// <summary>
		/// Keeps at most one entry per sync id, the latest object. Example: pending [A, B] and
		/// latest [B2, C], where B2 shares B's id, give [A, B2, C].
		/// </summary>
		private void MergeModifications(ref List<WboSyncItem<TPayload>> uncomitedModifications, List<WboSyncItem<TPayload>> latestModifications)
		{
			// drop all previous modifications for latest modified items
			foreach (var item in latestModifications)
			{
				WboSyncItem<TPayload> old = uncomitedModifications.Find(itm => itm.SyncInfo.Id == item.SyncInfo.Id);
				if (old != null) uncomitedModifications.Remove(old);
			}

			// we bring modifications and put them on front of queue they should be the most recent ones
			uncomitedModifications.AddRange(latestModifications);
		}

		/// <summary>
		/// Single-item insert; it does not take the reserve path, and uploads whatever coll.Add
		/// reports as changed.
		/// </summary>
		public void Insert(TPayload item, int index)
        {
            List<WboSyncItem<TPayload>> changedItems = null;

            lock (threadLock)
            {
                string groupedProperty = _payloadMetadata.GroupByProperty(item);
                if (!_GroupedPayloadToWboSyncItem.ContainsKey(groupedProperty))
                    _GroupedPayloadToWboSyncItem[groupedProperty] = SyncInternalCollectionCreator.CreateCollection(_payloadComparer);

                SyncItemsSortedCollection<TPayload> coll = _GroupedPayloadToWboSyncItem[groupedProperty];

                int sortIndex = FindSortIndexToInsert(coll, index);

                WboSyncItem<TPayload> addedItem = new WboSyncItem<TPayload>();
                addedItem.SyncInfo = new SyncInfo(_payloadMetadata.GenerateId(item), -1, sortIndex);
                addedItem.Payload = item;

                _payloadMetadata.SetSyncId(addedItem.Payload, addedItem.SyncInfo.Id);

                changedItems = coll.Add(addedItem);
            }
			
			UploadItemsOnThread(changedItems);
			
        }

        /// <summary>
        /// Matching items are flagged pending and deleted, then uploaded; they stay in the cache
        /// with SortIndex -1 until UploadItems sees the server confirm them. Payloads with no equal
        /// stored item are ignored.
        /// </summary>
        public void Remove(IEnumerable<TPayload> items)
        {
            var changedItems = new List<WboSyncItem<TPayload>>();

            lock (threadLock)
            {
                foreach (var item in items)
                {
                    WboSyncItem<TPayload> foundItem = null;
                    if (ContainsItem(item, ref foundItem))
                    {
                        SetModified(foundItem);
                        // SetDeleted removes and re-adds the item so its collection sees the new
                        // SortIndex of -1.
                        SetDeleted(foundItem);

                        changedItems.Add(foundItem);
                    }
                }
            }

            if(changedItems.Count > 0)
                UploadItemsOnThread(changedItems);
        }

        /// <summary>
        /// Single-item form of Remove; foundItem stays null when nothing matched, so no upload
        /// starts.
        /// </summary>
        public void Remove(TPayload item)
        {
            WboSyncItem<TPayload> foundItem = null;

            lock (threadLock)
            {
                if (ContainsItem(item, ref foundItem))
                {
                    SetModified(foundItem);
                    SetDeleted(foundItem);
                }
            }
            if (foundItem != null)
            {
                var changedItems = new List<WboSyncItem<TPayload>>();
                changedItems.Add(foundItem);
                UploadItemsOnThread(changedItems);
            }
        }

        /// <summary>
        /// Replaces the matched item's payload and flags it pending; unlike Add, updateItemData is
        /// not called here.
        /// </summary>
        public void Modified(TPayload item)
        {
            WboSyncItem<TPayload> foundItem = null;

            lock (threadLock)
            {
                if (ContainsItem(item, ref foundItem))
                {
                    foundItem.Payload = item;
                    SetModified(foundItem);
                }
            }
            if (foundItem != null)
            {
                var changedItems = new List<WboSyncItem<TPayload>>();
                changedItems.Add(foundItem);
                UploadItemsOnThread(changedItems);
            }
        }

        /// <summary>
        /// Batch form; the upload starts once for all matched items and is skipped if none matched.
        /// </summary>
        public void Modified(IEnumerable<TPayload> items)
        {
            var changedItems = new List<WboSyncItem<TPayload>>();

            lock (threadLock)
            {
                foreach (var item in items)
                {
                    WboSyncItem<TPayload> foundItem = null;
                    if (ContainsItem(item, ref foundItem))
                    {
                        foundItem.Payload = item;
                        SetModified(foundItem);

                        changedItems.Add(foundItem);
                    }
                }
            }

            if(changedItems.Count > 0)
                UploadItemsOnThread(changedItems);
        }

        /// <summary>
        /// Creates the target group with a dummy entry if it is new or empty, copies every visible
        /// item of the original group into the target with a fresh id and the same SortIndex, then
        /// marks every original entry deleted and pending. All changes are uploaded as one batch. A
        /// missing originalName throws KeyNotFoundException.
        /// </summary>
        public void RenameList(string originalName, string newName)
        {
            lock (threadLock)
            {
                List<WboSyncItem<TPayload>> changedItems = new List<WboSyncItem<TPayload>>();
                if (!_GroupedPayloadToWboSyncItem.ContainsKey(newName))
                {
                    _GroupedPayloadToWboSyncItem.Add(newName, SyncInternalCollectionCreator.CreateCollection(_payloadComparer));
                    CreateDummyItem(newName);
                }
                else
                {
                    if (_GroupedPayloadToWboSyncItem[newName].Items().Count == 0)
                    {
                        CreateDummyItem(newName);
                    }
                }

                foreach (var item in _GroupedPayloadToWboSyncItem[originalName].Items())
                {
                    if (!IsDeleted(item))
                    {
                        WboSyncItem<TPayload> addedItem = new WboSyncItem<TPayload>();
                        TPayload payload = new TPayload();
                        Type myType = item.Payload.GetType();
                        PropertyInfo[] myPropInfo = myType.GetProperties();
                        foreach (var propInfo in myPropInfo)
                        {
                            // A string property whose value equals the payload's group key is set
                            // to newName; all other property values are copied across unchanged.
                            if (propInfo.GetValue(item.Payload, null) as string == _payloadMetadata.GroupByProperty(item.Payload))
                            {
                                propInfo.SetValue(payload, newName, null);
                            }
                            else
                            {
                                propInfo.SetValue(payload, propInfo.GetValue(item.Payload, null), null);
                            }
                        }

                        // The id is regenerated from the renamed payload, with Modified -1 so the
                        // copy counts as pending.
                        var syncInfo = new SyncInfo(_payloadMetadata.GenerateId(payload), -1, item.SyncInfo.SortIndex);

                        addedItem.SyncInfo = syncInfo;
                        addedItem.Payload = payload;

                        _GroupedPayloadToWboSyncItem[newName].Add(addedItem);
                        changedItems.Add(addedItem);
                    }
                }
                // This covers deleted and dummy entries too, so the server hears that every entry
                // of the old group is gone.
                foreach (var item in _GroupedPayloadToWboSyncItem[originalName].Items())
                {
                    _payloadMetadata.SetDeleted(item.Payload);
                    item.SyncInfo.SortIndex = -1;
                    SetModified(item);

                    changedItems.Add(item);
                }

                // BeginInvoke returns at once, so calling it inside the lock does not hold the
                // lock during the network call.
                UploadItemsOnThread(changedItems);
            }
        }

        /// <summary>
        /// Shifts both visible positions past the leading negative-SortIndex entries, then lets the
        /// group's collection move the item and uploads whatever it reports as changed. An unknown
        /// list name returns quietly; an existing but empty list makes First throw.
        /// </summary>
        public void MoveItem(int originalIndex, int finalIndex, string listName)
        {
            lock (threadLock)
            {
                if (!_GroupedPayloadToWboSyncItem.ContainsKey(listName))
                    return;

                // adjust index to be real one, ignoring removed items
				int skipped = 0;
				if (_GroupedPayloadToWboSyncItem[listName].Items().First().SyncInfo.SortIndex < 0) // few deleted may be present before
				{
					foreach (var item in _GroupedPayloadToWboSyncItem[listName].Items())
					{
						if (item.SyncInfo.SortIndex < 0)
							skipped++;
						else
							break;
					}

					originalIndex += skipped;
					finalIndex += skipped;
				}
				// end of "adjust"

                var itemsModified = _GroupedPayloadToWboSyncItem[listName].MoveItem(originalIndex, finalIndex);
                UploadItemsOnThread(itemsModified);
            }
        }

        /// <summary>
        /// Flags every entry of the group deleted and pending and uploads them; the group key stays
        /// in the map. An unknown list name throws KeyNotFoundException.
        /// </summary>
        public void DeleteList(string listName)
        {
            lock (threadLock)
            {
                List<WboSyncItem<TPayload>> changedItems = new List<WboSyncItem<TPayload>>();

                foreach (var item in _GroupedPayloadToWboSyncItem[listName].Items())
                {
                    _payloadMetadata.SetDeleted(item.Payload);
                    item.SyncInfo.SortIndex = -1;
                    SetModified(item);

                    changedItems.Add(item);
                }

                UploadItemsOnThread(changedItems);
            }
        }

        /// <summary>
        /// Does nothing when the group already begins with a dummy entry; otherwise it creates the
        /// group if needed and adds a dummy so the empty list is kept and synced.
        /// </summary>
        public void CreateList(string listName)
        {
            lock (threadLock)
            {
                if (_GroupedPayloadToWboSyncItem.ContainsKey(listName))
                {
                    if (_GroupedPayloadToWboSyncItem[listName].Count() > 0
                        && IsDummyItem(_GroupedPayloadToWboSyncItem[listName].Items().First()))
                    {
                        return;
                    }
                }
                else
                {
                    _GroupedPayloadToWboSyncItem.Add(listName, SyncInternalCollectionCreator.CreateCollection(_payloadComparer));
                }

                CreateDummyItem(listName);
            }
        }

        /// <summary>
        /// The count includes deleted and dummy entries; an unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public int CountItemsInList(string listName)
        {
            lock (threadLock)
            {
                return _GroupedPayloadToWboSyncItem[listName].Count();
            }
        }

        public void SetMergeCollectionFinishedDelegate(MergeCollectionFinishedDelegate deleg)
        {
            MergeCollectionFinishedCallback = deleg;
        }

        public void SetMergeCollectionKeepLocalDelegate(MergeCollectionKeepLocalDelegate<TPayload> deleg)
        {
            MergeCollectionKeepLocalCallback = deleg;
        }

        public bool SynchWasDone()
        {
            return _syncWasDone;
        }
        #endregion inherited interface
        
        #endregion public API

        #region private methods
        /// <summary>
        /// A negative SortIndex (-1 for deleted, -2 for dummy) or the payload's own deleted flag
        /// counts as deleted, so dummy entries are treated as deleted everywhere this is checked.
        /// </summary>
        private bool IsDeleted(WboSyncItem<TPayload> item)
        {
            return item.SyncInfo.SortIndex < 0 || _payloadMetadata.IsDeleted(item.Payload);
        }
        /// <summary>
        /// The item is removed before its SortIndex changes and added back after, so its collection
        /// stores it under the new index.
        /// </summary>
        private void SetDeleted(WboSyncItem<TPayload> removedItem)
        {
            _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(removedItem.Payload)].Remove(removedItem);

            _payloadMetadata.SetDeleted(removedItem.Payload);
            removedItem.SyncInfo.SortIndex = -1;
            _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(removedItem.Payload)].Add(removedItem);
        }

        /// <summary>
        /// Modified holds -1 for a pending local change and a server timestamp otherwise.
        /// </summary>
        protected virtual bool IsModified(WboSyncItem<TPayload> item)
        {
            return item.SyncInfo.Modified == -1;
        }
        private void SetModified(WboSyncItem<TPayload> item)
        {
            item.SyncInfo.Modified = -1;
        }

        #region synchronization infra
        /// <summary>
        /// EndInvoke completes the asynchronous delegate call that BeginInvoke started.
        /// </summary>
        private static void SynchronizeCallback(IAsyncResult ar)
        {
            var result = (AsyncResult)ar;
            var caller = (SynchronizeDelegate)result.AsyncDelegate;

            caller.EndInvoke(result);
        }

        /// <summary>
        /// Starts PerformSynchronize on a thread-pool thread when none is running; otherwise it
        /// arms the retry timer, if not already armed, to try again later.
        /// </summary>
        private void TrySynchronize(NotifySyncListener notifyChanges)
        {
            lock(threadLock)
            {
                if (!_synchronizationInProgress)
                {
                    synchorinizationDelegate.BeginInvoke(notifyChanges, new AsyncCallback(SynchronizeCallback), null);
                }
                else
                {
                    if (!_delayedSyncTimer.Enabled)
                    {
                        _delayedSyncTimer.Enabled = true;
                        _delayedSyncTimer.Start();
                    }
                }
            }
        }
        
        /// <summary>
        /// Fetches remote items newer than _lastSyncTimeStamp, merges them under the lock, then
        /// uploads every pending item it finds. The file is saved here only when the merge changed
        /// something and nothing needed uploading, because UploadItems saves after it finishes.
        /// Listeners are notified after the in-progress flag is cleared.
        /// </summary>
        private void PerformSynchronize(NotifySyncListener notifyChanges)
        {
            ExceptionHelper.Execute(delegate
            {
                bool itemListModified = false;
                SetSyncInProgress(true);

                // The network fetch runs outside threadLock so local edits are not blocked
                // meanwhile.
                List<WeaveBasicObject> wboList = GetRemoteWboList(_lastSyncTimeStamp);

                List<WboSyncItem<TPayload>> remoteItems = ParseWboList(wboList);

                List<WboSyncItem<TPayload>> changedItems = new List<WboSyncItem<TPayload>>();

                lock (threadLock)
                {
                    if (remoteItems.Count != 0)
                    {
                        itemListModified = AddOrUpdateItems(remoteItems, false);
                    }

                    // Collects every pending item across all groups, including deletions and
                    // dummies.
                    foreach (var key in _GroupedPayloadToWboSyncItem.Keys)
                    {
                        SyncItemsSortedCollection<TPayload> localCollection = _GroupedPayloadToWboSyncItem[key];

                        foreach (var item in localCollection.Items())
                        {
                            if (IsModified(item))
                                changedItems.Add(item);
                        }
                    }
                }

                if (changedItems.Count != 0)
                {
                    // checkDelayExecution is false, so this upload ignores the failure backoff.
                    UploadItems(changedItems, false);
                }
                else if(itemListModified) // update local storage only when there is no more work to do
                {
                    SaveLocalData();
                }

                SetSyncInProgress(false);

                // ForceNotification notifies even when nothing changed; EnableNotification
                // notifies only when the merge changed the items.
                if ((itemListModified && notifyChanges == NotifySyncListener.EnableNotification) || notifyChanges == NotifySyncListener.ForceNotification)
                    NotifyItemListModified();

                // Marked done when nothing had to be uploaded; a successful upload also sets the
                // flag through SaveExecutionInfo.
                if (changedItems.Count == 0)
                    _syncWasDone = true;
            });
        }
        #endregion synchronization infra
        // returns true if local setting should be preferred over incoming change
        private bool GetKeepLocalOnMerge(WboSyncItem<TPayload> localItem)
        {
            // Without a callback, incoming changes are never blocked.
            if (MergeCollectionKeepLocalCallback != null)
                return MergeCollectionKeepLocalCallback(localItem);
            else
                return false;
        }

        /// <summary>
        /// Merges incoming items into the groups and returns whether anything changed. An item
        /// matched by id, live or dummy, replaces the local one when it is newer and the local one
        /// is not pending; a matched deleted non-dummy item removes a local one that is not
        /// pending; an unmatched item is added unless it is deleted, not a dummy and not pending.
        /// </summary>
        private bool AddOrUpdateItems(List<WboSyncItem<TPayload>> newItems, bool callMergeDelegate)
        {
            bool itemListModified = false;

            foreach (var newItem in newItems)
            {
                // The timestamp advances for each incoming item, including ones skipped or ignored
                // below.
                if (newItem.SyncInfo.Modified > _lastSyncTimeStamp)
                    _lastSyncTimeStamp = newItem.SyncInfo.Modified;

                WboSyncItem<TPayload> foundItem = null;
                if (ContainsItem(newItem, ref foundItem))
                {
                    if (!IsDeleted(newItem) || IsDummyItem(newItem))
                    {
                        if (callMergeDelegate)
                        {
                            if (GetKeepLocalOnMerge(foundItem))
                            {
                                // Only this item is skipped; the remaining items are still
                                // processed, and the timestamp has already been advanced past it.
                                continue;
                            }
                        }

                        // Example: local Modified 500 and remote 620 with no pending local edit,
                        // so the remote copy wins; a local Modified of -1 means a pending edit,
                        // and the local copy is kept.
                        if (newItem.SyncInfo.Modified > foundItem.SyncInfo.Modified
                             && !IsModified(foundItem))
                        {
                            foundItem.SyncInfo = newItem.SyncInfo;
                            foundItem.Payload = newItem.Payload;
                            // The stored payload receives the sync id of the adopted SyncInfo.
                            _payloadMetadata.SetSyncId(foundItem.Payload, foundItem.SyncInfo.Id);
                            _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(foundItem.Payload)].updateItemData(foundItem);
                            itemListModified = true;
                        }
                    }
                    else
                    {
                        // A remote deletion removes the local entry at once unless it has local
                        // edits still waiting to upload.
                        if (!IsDummyItem(newItem) && !IsModified(foundItem)) // should make it on server, not here
                        {
                            _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(foundItem.Payload)].Remove(foundItem);
                            itemListModified = true;
                        }
                    }
                }
                else
                {
                    // An incoming item still marked pending (Modified -1), as items read back from
                    // the storage file can be, is added even if deleted so its change can still be
                    // uploaded.
                    if ((IsDeleted(newItem) && !IsDummyItem(newItem)) && !IsModified(newItem)) // just do not add, do not remove in uncommited
                    {
                        continue;
                    }
                    else
                    {
                        string key = null;
                        // Items with a null payload or a null group key are dropped.
                        if (GetMetadataGroupByPropertyKey(newItem, out key))
                        {
                            if (!_GroupedPayloadToWboSyncItem.ContainsKey(key))
                            {
                                _GroupedPayloadToWboSyncItem[key] = SyncInternalCollectionCreator.CreateCollection(_payloadComparer);
                            }

                            _payloadMetadata.SetSyncId(newItem.Payload, newItem.SyncInfo.Id);
                            _GroupedPayloadToWboSyncItem[key].Add(newItem);
                            itemListModified = true;
                        }
                    }
                }

            }

            return itemListModified;
        }

        /// <summary>
        /// Listeners are called on the thread that ran the sync or load.
        /// </summary>
        private void NotifyItemListModified()
        {
            foreach (var item in _syncCollectionListeners)
            {
                item.ItemListModified(this);
            }
        }

        /// <summary>
        /// Drops the first and last characters so converted chunks can be joined inside one array.
        /// Example: "[a,b]" gives "a,b"; a string shorter than 2 is returned as is.
        /// </summary>
        private string getJSONArrayContent(string jsonArray)
        {
            if (jsonArray.Length < 2)
                return jsonArray;

            return jsonArray.Substring(1, jsonArray.Length - 2);
        }

        /// <summary>
        /// Writes the file as the sync timestamp on the first line followed by one JSON array of
        /// all items of all groups, converted 1000 items at a time and joined with commas. If
        /// writing throws, the file is deleted so a partial file is not read later.
        /// </summary>
        private void SaveLocalData()
        {
            lock (threadLock)
            {
                bool itemsStorated = false; // for separator ','
                
                FileInfo file = new FileInfo(_localStorageFilePath);

                try
                {
                    using (StreamWriter writer = file.CreateText())
                    {
                        var chunk = new List<WeaveBasicObject>();
                        
                        // save last chage info
                        writer.WriteLine(_lastSyncTimeStamp.ToString(CultureInfo.InvariantCulture));

                        // samve collection data
                        writer.Write('[');
                        // One converter is reused for every chunk.
                        WBOToJSONConverter converter = new WBOToJSONConverter(_serializeNullValues); // process in 1000 chunkgs

                        foreach (var groupCollection in _GroupedPayloadToWboSyncItem.Values)
                        {
                            foreach (var item in groupCollection.Items())
                            {
                                WeaveBasicObject itemWbo = WboSyncItemConverter<TPayload>.ConvertBack(item, _serializeNullValues);
                                chunk.Add(itemWbo);

                                // A full chunk of 1000 items is written and cleared; a comma goes
                                // before every chunk but the first.
                                if (chunk.Count == 1000)
                                {
                                    if (itemsStorated)
                                        writer.Write(",");

                                    writer.Write(getJSONArrayContent(converter.Convert(chunk)));
                                    chunk.Clear();
                                    itemsStorated = true;
                                }
                            }
                        }

                        // Writes the last partial chunk; with no items at all, just "[]" follows
                        // the timestamp line.
                        if (chunk.Count > 0)
                        {
                            if (itemsStorated)
                                writer.Write(",");

                            writer.Write(getJSONArrayContent(converter.Convert(chunk)));
                        }

                        writer.Write(']');
                    }
                }
                catch (Exception e)
                {
                    // With the file gone, the next LoadLocalData finds nothing and the next sync
                    // falls back to the server.
                    file.Delete();
                    Logger.Instance().WriteLog(LogLevels.LogLevel_ErrorsExceptions, String.Format("SyncCollection::SaveLocalData {0} we delete file {1} to not have incomplete saved data", e.Message, _localStorageFilePath));
                }
            }
        }

        /// <summary>
        /// Reads the timestamp line, converts the rest to items and merges them through
        /// AddOrUpdateItems, so entries in memory are updated and not duplicated. A missing file is
        /// ignored; other exceptions reach the caller.
        /// </summary>
        private void LoadLocalData(bool callMergeDelegate, NotifySyncListener notifyChanges)
        {
            lock (threadLock)
            {
                FileInfo file = new FileInfo(_localStorageFilePath);
                try
                {
                    bool isFullyProcesed = true;
                    using (StreamReader reader = file.OpenText())
                    {
                        // sync info
                        string sLastModified = reader.ReadLine();
                        // If parsing fails, TryParse sets the timestamp to 0, so the next sync
                        // fetches everything.
                        Double.TryParse(sLastModified, NumberStyles.Any, CultureInfo.InvariantCulture, out _lastSyncTimeStamp);
                        
                        // collection data
                        string localCollectionStr = reader.ReadToEnd();

                        WBOToJSONConverter conv = new WBOToJSONConverter(_serializeNullValues);
                        // isFullyProcesed is set false when the converter could not decode all of
                        // the text.
                        List<WeaveBasicObject> localItems = conv.ConvertBack(localCollectionStr, out isFullyProcesed);

                        List<WboSyncItem<TPayload>> localWbo = ParseWboList(localItems);
                        
                        bool itemListModified = AddOrUpdateItems(localWbo, callMergeDelegate);
                        if ((itemListModified && notifyChanges == NotifySyncListener.EnableNotification) || notifyChanges == NotifySyncListener.ForceNotification) 
                            NotifyItemListModified();
                    }

                    if (!isFullyProcesed)
                    {
                        // Reset after the merge, which may have raised the timestamp, so the next
                        // sync fetches the whole remote collection to fill what was lost.
                        _lastSyncTimeStamp = 0;
                        Logger.Instance().WriteLog(LogLevels.LogLevel_ErrorsExceptions, String.Format("SyncCollection::LoadLocalData not all was decoded for {0}, callMergeDelegate {1}", _localStorageFilePath, callMergeDelegate));
                    }
                }
                catch (FileNotFoundException)
                {
                    // who cares?
                }
            }
        }
        
        /// <summary>
        /// Deletes the current account's storage file under the lock.
        /// </summary>
        private void DeleteAllLocalData()
        {
            lock(threadLock)
            {
                System.IO.File.Delete(_localStorageFilePath);
            }
        }

        /// <summary>
        /// Asks the server to delete the contents of this collection for the current communicator's
        /// account.
        /// </summary>
        private void DeleteAllServerData()
        {
            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LogLevel_Notification, String.Format("SyncCollection::DeleteAllServerData for {0}", _collection.ToString()));
            _collectionCloud.DeleteDataFromCollection();
        }
        
        /// <summary>
        /// Returns false for a null payload or a null group key.
        /// </summary>
        private bool GetMetadataGroupByPropertyKey(TPayload payload, out string key)
        {
            if (payload == null) key = null;
            else key = _payloadMetadata.GroupByProperty(payload);

            return key != null;
        }

        /// <summary>
        /// A null item gives false with a null key; otherwise the payload decides.
        /// </summary>
        private bool GetMetadataGroupByPropertyKey(WboSyncItem<TPayload> item, out string key)
        {
            if (item == null)
            {
                key = null;
                return false;
            }
            else
                return GetMetadataGroupByPropertyKey(item.Payload, out key);
        }
        
        /// <summary>
        /// Finds the first stored item in the payload's group whose payload Equals the given one,
        /// deleted entries included.
        /// </summary>
        private bool ContainsItem(TPayload item, ref WboSyncItem<TPayload> foundItem)
        {
            bool res = false;
            string key = _payloadMetadata.GroupByProperty(item);
            if (_GroupedPayloadToWboSyncItem.ContainsKey(key))
            {
                IEnumerable<WboSyncItem<TPayload>> itemsList = _GroupedPayloadToWboSyncItem[key].Items();
                foreach (var internalItem in itemsList)
                {
                    if (internalItem.Payload.Equals(item))
                    {
                        foundItem = internalItem;
                        res = true;
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Finds a stored item with the same sync id, looking only in the group named by the
        /// incoming item's payload.
        /// </summary>
        private bool ContainsItem(WboSyncItem<TPayload> item, ref WboSyncItem<TPayload> foundItem)
        {
            bool res = false;
            string key;
            if (GetMetadataGroupByPropertyKey(item, out key))
            {
                if (_GroupedPayloadToWboSyncItem.ContainsKey(key))
                {
                    IEnumerable<WboSyncItem<TPayload>> itemsList = _GroupedPayloadToWboSyncItem[key].Items();
                    foreach (var internalItem in itemsList)
                    {
                        if (internalItem.SyncInfo.Id == item.SyncInfo.Id)
                        {
                            foundItem = internalItem;
                            res = true;
                            break;
                        }
                    }
                }
            }
            return res;
        }

        delegate void UploadItemsDelegate(List<WboSyncItem<TPayload>> wboList, bool checkDelayExecution);

        /// <summary>
        /// Runs UploadItems on a thread-pool thread with the backoff check on; UploadItemsCallback
        /// ends the call.
        /// </summary>
        private void UploadItemsOnThread(List<WboSyncItem<TPayload>> wboList)
        {
            UploadItemsDelegate del = new UploadItemsDelegate((List<WboSyncItem<TPayload>> w, bool checkDelayExecution) => { UploadItems(w, checkDelayExecution); });

            del.BeginInvoke(wboList, true, new AsyncCallback(UploadItemsCallback), null);
        }

        private static void UploadItemsCallback(IAsyncResult ar)
        {
            var result = (AsyncResult)ar;
            var caller = (UploadItemsDelegate)result.AsyncDelegate;

            caller.EndInvoke(result);
        }

        /// <summary>
        /// With no recorded failures it returns false at once. Otherwise it returns true, arming
        /// the timer if it is idle, with interval 1000 × failures minus the time since the last
        /// attempt, clamped to 1000–30000 ms. Example: 3 failures and 1200 ms elapsed give 1800 ms;
        /// 40 failures give 40000, clamped to 30000.
        /// </summary>
        private bool ShouldDelayExecution()
        {
            lock(threadLock)
            {
                if (_uploadFailed > 0)
                {
                    // A timer already armed will retry, so this upload is just dropped; its items
                    // keep Modified -1 and are found again by PerformSynchronize.
                    if(_delayedSyncTimer.Enabled)
                        return true;

                    Int64 now = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    double sinceLastRetry = ((double)(now - _lastRetryTimeStamp));
                    double sinceLastRetryMin = _delayTimerMin * _uploadFailed;
                    double timerInterval = sinceLastRetryMin - sinceLastRetry;

                    if (timerInterval <= 0)
                        timerInterval = _delayTimerMin;
                    else if (timerInterval > _delayTimerMax)
                        timerInterval = _delayTimerMax;

                    _delayedSyncTimer.Interval = timerInterval;
                    _delayedSyncTimer.Enabled = true;
                    _delayedSyncTimer.Start();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Records the attempt time; a failure raises the backoff counter, and a success clears it,
        /// restores the 1000 ms interval and marks the sync done.
        /// </summary>
        private void SaveExecutionInfo(bool failed)
        {
            lock(threadLock)
            {
                _lastRetryTimeStamp = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                if (failed)
                    _uploadFailed++;
                else
                {
                    _uploadFailed = 0;
                    _delayedSyncTimer.Interval = _delayTimerMin;
                    _syncWasDone = true;
                }
            }
        }

        /// <summary>
        /// Converts the items, sends them in one UpdateWBO call and then, under the lock, records
        /// the outcome and settles each item: ids the server confirmed take its timestamp and
        /// confirmed deletions leave the cache, while other items are flagged pending again. The
        /// file is saved afterwards. An empty list does nothing.
        /// </summary>
        private void UploadItems(List<WboSyncItem<TPayload>> localCollection, bool checkDelayExecution)
        {
            if (localCollection.Count > 0)
            {
                // With the backoff check on and failures recorded, the upload is skipped and left
                // to the timer.
                if (checkDelayExecution && ShouldDelayExecution())
                {
                    return;
                }

                List<WeaveBasicObject> wboList = new List<WeaveBasicObject>();

                foreach (var item in localCollection)
                {
                    WeaveBasicObject wbo = WboSyncItemConverter<TPayload>.ConvertBack(item, _serializeNullValues);
                    wboList.Add(wbo);
                }

                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LogLevel_Notification, String.Format("SyncCollection::UploadItems for {0}", _collection.ToString()));

                var res = _collectionCloud.UpdateWBO(wboList);
                lock (threadLock)
                {
                    SaveExecutionInfo(res.Error);


                    foreach (var item in localCollection)
                    {
                        // Confirmed by the server: a non-NaN res.Modified replaces the -1 pending
                        // marker with the server timestamp.
                        if (res.Success.Contains(item.SyncInfo.Id)) // modified on the server, local changed confirmed
                        {
                            if (!Double.IsNaN(res.Modified))
                            {
                                item.SyncInfo.Modified = res.Modified;
                            }
                            // Confirmed deletions leave the cache; dummy entries stay because they
                            // keep empty lists visible.
                            if (IsDeleted(item) && !IsDummyItem(item))
                            {
                                // delete from cache only if change was confirmed, otherwise user becomes confused
                                if(_GroupedPayloadToWboSyncItem.ContainsKey(_payloadMetadata.GroupByProperty(item.Payload)))
                                    _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(item.Payload)].Remove(item);
                            }
                        }
                        else
                        {
                            // Unconfirmed items stay pending so the next PerformSynchronize
                            // uploads them again.
                            SetModified(item);
                        }
                    }
                }

                // SaveLocalData takes threadLock itself.
                SaveLocalData();
            }
        }

        private List<WeaveBasicObject> GetAllRemoteWboList()
        {
            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LogLevel_Notification, String.Format("SyncCollection::GetAllRemoteWboList for {0}", _collection.ToString()));

            // Passing 0 asks for the whole collection.
            var wbos = _collectionCloud.GetWBOList(0); // whole
            return wbos;
        }

        private List<WeaveBasicObject> GetRemoteWboList(double newerThan)
        {
            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LogLevel_Notification, String.Format("SyncCollection::GetRemoteWboList for {0}", _collection.ToString()));

            var wbos = _collectionCloud.GetWBOList(newerThan);
            return wbos;
        }

        /// <summary>
        /// Converts each remote object to a sync item, keeping the input order.
        /// </summary>
        private List<WboSyncItem<TPayload>> ParseWboList(List<WeaveBasicObject> wboList)
        {
            List<WboSyncItem<TPayload>> webItems = new List<WboSyncItem<TPayload>>();

            foreach (var item in wboList)
            {
                var wboSyncItem = WboSyncItemConverter<TPayload>.Convert(item);
                webItems.Add(wboSyncItem);
            }
            return webItems;
        }

        /// <summary>
        /// A dummy needs both SortIndex -2 and an id containing "DUMMY".
        /// </summary>
        private bool IsDummyItem(WboSyncItem<TPayload> item)
        {
            return item.SyncInfo.SortIndex == -2 && item.SyncInfo.Id.Contains("DUMMY");
        }

        /// <summary>
        /// Builds an empty-list marker: a new payload with its group property set to listName,
        /// flagged deleted, with SortIndex -2 and Modified -1, and uploads it. Its id is "DUMMY"
        /// plus the part of the generated id from its last '-' (for example "list-42" gives
        /// "DUMMY-42"), or "DUMMY-" plus the whole id when there is no '-'.
        /// </summary>
        private void CreateDummyItem(string listName)
        {
            WboSyncItem<TPayload> dummyItem = new WboSyncItem<TPayload>();
            TPayload payload = new TPayload();

            PropertyInfo propInfo = _payloadMetadata.GroupByPropertyInfo(payload);

            // If the metadata reports no group property, no dummy is made.
            if (propInfo != null)
            {
                propInfo.SetValue(payload, listName, null);
                _payloadMetadata.SetDeleted(payload);

                string dummyId = _payloadMetadata.GenerateId(payload);
                string wboID = String.Empty;

                int lastSeparatorIndex = dummyId.LastIndexOf('-');
                if (lastSeparatorIndex != -1)
                {
                    wboID = "DUMMY" + dummyId.Remove(0, lastSeparatorIndex);
                }
                else
                {
                    wboID = String.Format("{0}-{1}", "DUMMY", dummyId);
                }

                SyncInfo syncInfo = new SyncInfo(wboID, -1, -2);

                dummyItem.SyncInfo = syncInfo;
                dummyItem.Payload = payload;

                // Stored through updateItemData, and whatever that returns is uploaded.
                List<WboSyncItem<TPayload>> changedItems = _GroupedPayloadToWboSyncItem[listName].updateItemData(dummyItem);

                UploadItemsOnThread(changedItems);
            }
        }

        /// <summary>
        /// Runs on a timer thread; Synchronize takes threadLock again, which the same thread may
        /// do, and the timer is turned off afterwards so a later ShouldDelayExecution or
        /// TrySynchronize can arm it again.
        /// </summary>
        private void OnDelayedSyncTimerCallback(object obj, ElapsedEventArgs e)
        {
            lock (threadLock)
            {
                Synchronize();
                _delayedSyncTimer.Enabled = false;
            }
        }

        /// <summary>
        /// The file name is "&lt;username&gt;_&lt;collection&gt;.txt", made file-system compliant
        /// with '_' and appended to _basePath with no separator added, so _basePath has to end with
        /// one.
        /// </summary>
        private void InitFilePath()
        {
            lock (threadLock)
            {
                string fileName = string.Format("{0}_{1}{2}", _currentLogin.Username, _collection.ToString(), ".txt");
                GenUtils.FileNameMakeSystemCompliant(ref fileName, '_');
                _localStorageFilePath = string.Format("{0}{1}", _basePath, fileName);
            }
        }

        /// <summary>
        /// Taken under threadLock so TrySynchronize, which reads the flag under the same lock, sees
        /// the latest value.
        /// </summary>
        private void SetSyncInProgress(bool value)
        {
            lock(threadLock)
            {
                _synchronizationInProgress = value;
            }
        }
        #endregion private methods
    }
}
