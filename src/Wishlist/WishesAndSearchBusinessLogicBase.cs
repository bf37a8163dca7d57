/*
 * Drives the wishes tab: it fetches the client's own UID and the wishlist collection from the
 * server and keeps the local data model in step with server list events by tracking a revision
 * number. Events carrying the current revision are applied at once, newer ones are queued until a
 * full refresh reaches their revision, and older ones are dropped. All list changes reach the UI
 * thread through the dispatcher, and each change updates the fulfilling LED and a shared flag. It
 * also creates, imports, exports, renames and deletes wishlists, mostly by asking the server and
 * letting the resulting list events update the view. initWishesTabBusinessLogic must run before
 * startUpAsync and before any handler fires, and stopWishesTab undoes its registrations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using MFSearchandWishes;
using log4net;
using ManagedInterfaces;
using BelsaTra.Utils;
using MFSearchandWishes.FileImporters;
using fastJSON;
using jData.events.List;
using jData.wishlist;
using jData.ErrorCodes;
using IxroVex;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using NewArtistBrowser;
using SearchMusic;
using Utils;

namespace Wishlist
{
    /// <summary>
    /// The data model is always a WishesTabDataModel, handed to the base class by the constructor
    /// and cast back into WishesTabDM during init.
    /// </summary>
    public abstract class WishesAndSearchBusinessLogicBase : SearchMusicBusinessLogic
    {
        public static WishesAndSearchBusinessLogicBase Instance { get; set; } = null;

        static ILog logger = null;
        static WishesAndSearchBusinessLogicBase()
        {
            logger = LogManager.GetLogger("SearchAndWishes");
        }

        protected Action<string> actionOpenArtistBrowser = null;

        ITormeraAction tormeraLedPassiveAction = null;

        string defaultWishlistName = string.Empty;

        WishesTabDataModel WishesTabDM = null;

        IWishlistComponent wishlistComponent = null;

        SingleTaskScheduler refreshAllOnSessionChangedTask = new SingleTaskScheduler();

        bool capabilitiesAreDisabled = false;

        /// <summary>
        /// Set by create, clone and import calls; when an insert event brings a wishlist with this
        /// UID, onNewWishlistsEvent selects it. It is not cleared after a match.
        /// </summary>
        string AutoSelectOnReceiveNewWishlistUID = null;

        /// <summary>
        /// Revision of the last full list fetch; -1 until the first fetch returns, so queued events
        /// are held until then.
        /// </summary>
        int currentRevision_Wishlists = -1;
        /// <summary>
        /// Events newer than the current revision wait here until a refresh catches up; access goes
        /// through a lock because the event handler and the refresh both touch it.
        /// </summary>
        List<ListAPIEventBase> wishlistsEventsList = new List<ListAPIEventBase>();

        protected WishesAndSearchBusinessLogicBase()
            : base(new WishesTabDataModel())
        {
        }

        /// <summary>
        /// WishesTabDM must be assigned before the listeners are registered, because the wishes
        /// listener is taken from WishesTabDM.WishesTree.
        /// </summary>
        public void initWishesTabBusinessLogic(ITormeraInterfaces tormeraInterfaces, IWishlistComponent wishlistComponent)
        {
            initCommonSearchAndWishesBL(tormeraInterfaces);

            this.wishlistComponent = wishlistComponent;

            WishesTabDM = this.DataModel as WishesTabDataModel;

            // Static hook through which wish objects route add and remove requests back to
            // executeWishOperation.
            BaseWish.wishOperationHandler = executeWishOperation;

            TormeraSession.Instance.TormeraSessionChanged += this.OnTormeraSessionChanged;

            TormeraEventsFacade.Instance.AddMessageListener("wishlist", "wishlists", this.WishlistsAPIMessageEventsHandler);
            TormeraEventsFacade.Instance.AddMessageListener("wishlist", "wishes", WishesTabDM.WishesTree.WishesAPIMessageEventsHandler);
            // A fulfilling-state error from the API triggers a full reload of the wishlists.
            WishlistAPI.actionOnWishlistFulfillingStateError = refreshWishlists;

            //Led for fulfilling wishlists
            tormeraLedPassiveAction = TormeraActionsMaster.Instance.registerPassiveAction(TormeraTabs.Wishes, "Wishes");

            defaultWishlistName = GUIUtils.GetStringResource("DefaultWishlistName");
        }

        /// <summary>
        /// The own client UID must be fetched first, because refreshWishlistsAsync builds each
        /// WishlistItem with MyClientUID.
        /// </summary>
        public async Task startUpAsync()
        {
            await fetchMeAsTargetClientAsync();

            await refreshWishlistsAsync();

            await updateWishlistCapabilities(MedialoadCapabilitiesStateChange.Update);
        }

        void tryToSelectWishlistFromRegistryOrFirstOne()
        {
            // Passes the registry's choice with no forced refresh, so nothing is redrawn when it
            // equals the current selection.
            switchToWishlist(WishesTabDM.getCurrentWishlistFromRegistry(), false, false);
        }

        public void stopWishesTab()
        {
            // Depends on init having registered the passive action; the remaining lines reverse
            // each subscription made in init.
            tormeraLedPassiveAction.unregisterAction();
            TormeraSession.Instance.TormeraSessionChanged -= this.OnTormeraSessionChanged;
            WishlistAPI.actionOnWishlistFulfillingStateError = null;
            TormeraEventsFacade.Instance.RemoveMessageListener("wishlist", "wishlists", WishlistsAPIMessageEventsHandler);
            TormeraEventsFacade.Instance.RemoveMessageListener("wishlist", "wishes", WishesTabDM.WishesTree.WishesAPIMessageEventsHandler);
        }

        public ITormeraInterfaces getTormeraInterfaces()
        {
            return this.tormeraInterfaces;
        }

        public void setArtistBrowserOpenerAction(Action<string> action)
        {
            actionOpenArtistBrowser = action;
        }

        
        public bool openArtistBrowser(string artist)
        {
            if (actionOpenArtistBrowser != null)
            {
                actionOpenArtistBrowser(artist);
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Linear scan of the listbox items that stops at the first one still fulfilling.
        /// </summary>
        bool isAnyWishlistFulfilling()
        {
            if (WishesTabDM.hasWishlists())
            {
                for (int i = 0; i < WishesTabDM.WishlistsListboxItems.Count(); i++)
                {
                    if (WishesTabDM.WishlistsListboxItems[i].IsFulfilling)
                        return true;
                }
            }
            return false;
        }

        public void openCommunityUrl() 
        {
            // Builds "{base}{language}?view={n}&version={v}"; for example base ".../", language
            // "en" and view 2 give ".../en?view=2&version=" followed by the app version string.
            string url = string.Format("{0}{1}?view={2}&version={3}",
                ManagedConfig.CMusicFinderConfig.Instance.WishCommunityUrl,            //WishCommunityUrl or its test url
                ManagedConfig.CommonConfig.Instance.Language,                          //language
                (int)(tormeraInterfaces.getLicenseManager().getActiveTormeraView()),   //view
                tormeraInterfaces.getTormeraKernel().getOwnAppVersionString()          //version string
                );
            wishlistComponent.openCommunityUrl(url);
        }

        public void uploadWishlistToCommunity(string wishlistUIDOrFilePath) 
        {
            // A random file name in the temp folder receives the exported XML, which is uploaded
            // and then deleted.
            string tempPath = System.IO.Path.GetTempPath() + System.IO.Path.GetRandomFileName();
            saveWishlistToFile(wishlistUIDOrFilePath, tempPath);

            wishlistComponent.uploadWishesFileToCommunity(tempPath);

            File.Delete(tempPath);
        }

        void OnTormeraSessionChanged(bool accountChanged)
        {
            // The capability update is not awaited; the reload is posted to the UI thread and run
            // through the single-task scheduler with a cancellation token.
            updateWishlistCapabilities(MedialoadCapabilitiesStateChange.Update);
            UIDispatcher.BeginInvoke(() => refreshAllOnSessionChangedTask.Run("OnTormeraSessionChanged", (ct) => refreshAllOnSessionChangedAsync(accountChanged, ct)));
        }

        /// <summary>
        /// Repeats the first two startup steps; the capabilities have already been pushed by the
        /// caller.
        /// </summary>
        async Task refreshAllOnSessionChangedAsync(bool accountChanged, CancellationToken ct)
        {
            await fetchMeAsTargetClientAsync();

            await refreshWishlistsAsync();
        }

        /// <summary>
        /// Disable and Enable change the sticky flag, while Update keeps it and only resends. While
        /// disabled, both capabilities are sent as false; otherwise each comes from the feature
        /// validator, which defaults to false.
        /// </summary>
        public async Task updateWishlistCapabilities(MedialoadCapabilitiesStateChange stateChange) 
        {
            switch (stateChange) 
            {
            case MedialoadCapabilitiesStateChange.Disable:
                capabilitiesAreDisabled = true;
                break;
            case MedialoadCapabilitiesStateChange.Enable: 
                capabilitiesAreDisabled = false;
                break;
            case MedialoadCapabilitiesStateChange.Update:
                break;
            }

            if (capabilitiesAreDisabled)
            {
                await SessionAPI.setMedialoadCapabilitiesAsync(false, false);
            }
            else 
            {
                await SessionAPI.setMedialoadCapabilitiesAsync(
                    featuresValidator.isFeatureAllowed(EnumTormeraFeatures.MEDIALOAD_DOWNLOAD_ENABLED, false), 
                    featuresValidator.isFeatureAllowed(EnumTormeraFeatures.MEDIALOAD_AUTO_DOWNLOAD_ENABLED, false)
                    );
            }
        }

        /// <summary>
        /// Returns the new UID and also stores it so that the matching insert event selects the
        /// wishlist.
        /// </summary>
        string createAndSelectWishlist(string wishlistName, bool renameAsNeeded)
        {
            AutoSelectOnReceiveNewWishlistUID = WishlistAPI.createWishlist(wishlistName, renameAsNeeded);
            return AutoSelectOnReceiveNewWishlistUID;
        }

        public void cloneAndSelectWishlist(string wishlistUid)
        {
            // The clone is selected once its insert event arrives.
            AutoSelectOnReceiveNewWishlistUID = WishlistAPI.clone(wishlistUid);
        }

        public string MyClientUID
        {
            get
            {
                return WishesTabDM.WishesTree.MyClientUID;
            }
            private set
            {
                WishesTabDM.WishesTree.MyClientUID = value;
            }
        }
        async Task fetchMeAsTargetClientAsync() 
        {
            // Reset first, so a failed or empty client list leaves an empty UID instead of the
            // previous one.
            MyClientUID = string.Empty;

            var clientResultSet = await WishlistAPI.getClientsAsync();

            if (clientResultSet != null && clientResultSet.data != null)
            {
                foreach (var client in clientResultSet.data)
                {
                    // The first client flagged as self wins; the loop breaks after it.
                    if (client.self)
                    {
                        MyClientUID = client.clientUID ?? string.Empty;

                        //We need some client-UID to be  used in the name of the »Auto« wishlist, so we
                        //should delay the following call until MyClientUID has been set:
                        AutoMusicTabBusinessLogic.Instance.initAutoTabWishlist(MyClientUID);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Void wrapper so the refresh can serve as a plain callback, as it does for the
        /// fulfilling-error hook and the RefreshList event.
        /// </summary>
        async void refreshWishlists()
        {
            await refreshWishlistsAsync();
        }

        /// <summary>
        /// Takes the server revision, replaces all local wishlists, then replays queued events of
        /// exactly that revision and discards every queued event at or below it. For example, with
        /// revision 5 and a queue of 5, 5, 6, both 5s are applied and removed and only 6 stays. The
        /// registry selection runs even when the fetch returned null.
        /// </summary>
        async Task refreshWishlistsAsync()
        {
            var wishlistResultSet = await WishlistAPI.getWishlistsAsync();

            if (wishlistResultSet != null)
            { 
                currentRevision_Wishlists = wishlistResultSet.revision;
                
                if (wishlistResultSet.data != null)
                    WishesTabDM.initAllWishlists((from wishlist in wishlistResultSet.data select new WishlistItem(wishlist, MyClientUID)).ToList());

                lock (wishlistsEventsList)
                {
                    foreach (var apiEvent in wishlistsEventsList.Where(item => item.revision == currentRevision_Wishlists))
                    {
                        handleWishlistsEvent(apiEvent);
                    }
                    wishlistsEventsList.RemoveAll(apiEvent => apiEvent.revision <= currentRevision_Wishlists);
                }
            }

            //после рефреша списка вишлистов, пробуем выбрать и обновить текущий плейлист из реестра
            tryToSelectWishlistFromRegistryOrFirstOne();

        }

        /// <summary>
        /// Only asks the server; the local item disappears when the matching delete event arrives.
        /// </summary>
        public void deleteWishlistItem(WishlistItem wishlist)
        {
            //Delete wishlist also on the backing license module
            WishlistAPI.deleteWishlist(wishlist.WishlistUID);
        }

        /// <summary>
        /// When the selected wishlist is removed, the one after it becomes current; if the model
        /// returns the current item itself, the selection is cleared. The switch happens before the
        /// item leaves the model.
        /// </summary>
        void doRemoveWishlist(WishlistItem wishlist)
        {
            if (wishlist != null)
            {
                //Determine if this wishlist is the currently selected one
                if (wishlist.IsWishlistItemSelected)
                {
                    WishlistItem  newWishlist = WishesTabDM.getWishlistAfterTheCurrentWishlist();
                    if (newWishlist == WishesTabDM.CurrentWishlistItem) 
                    {
                        newWishlist = null;
                    }
                    switchToWishlist(newWishlist, false, false);
                }
                WishesTabDM.removeWishlistItem(wishlist);
            }
        }

        /// <summary>
        /// An empty or cancelled name leaves the wishlist unchanged.
        /// </summary>
        public void getNewNameAndRenameWishlist(WishlistItem wishlist)
        { 
            string dialogTitle = string.Format(GUIUtils.GetStringResource("Wishes_RenameWishlist_DialogCaption"), wishlist.WishlistName);
            string newListName = TormeraGUICallbacks.Action_AskNewWishlistName(dialogTitle);
            if (!string.IsNullOrEmpty(newListName)) 
            {
                WishlistAPI.renameWishlist(wishlist.WishlistUID, newListName);
            }
        }

        /// <summary>
        /// An empty or cancelled name creates nothing; otherwise the new wishlist is selected when
        /// the server reports it.
        /// </summary>
        public void createAndSelectNewWishlist() 
        {
            string dialogTitle = GUIUtils.GetStringResource("Wishes_CreateWishlist_DialogCaption");
            string wishlistName = TormeraGUICallbacks.Action_AskNewWishlistName(dialogTitle);
            if (!string.IsNullOrEmpty(wishlistName))
            {
                createAndSelectWishlist(wishlistName, false);
            }
        }

        /// <summary>
        /// Writes the exported XML content. If the export returns null nothing is written, and
        /// write errors are logged but not rethrown.
        /// </summary>
        public static void saveWishlistToFile(string wishlistUID, string filePath) 
        {
            var wishlistData = WishlistAPI.exportWishlist(wishlistUID, null);
            if (wishlistData != null)
            {
                try
                {
                    System.IO.File.WriteAllText(Path.GetFullPath(filePath), wishlistData.XmlContent);
                }
                catch (Exception ex) 
                {
                    logger.Error(string.Format("Cannot save wishlist (wishlistUID={0}) in '{1}', exception={2}",
                        wishlistUID, filePath, ex.Message));
                }
            }
        }

        /// <summary>
        /// Only the first successful import is selected, and only when no wishlist is current.
        /// Every file found is deleted whether or not it imported. An exception stops the loop and
        /// leaves the remaining files in place.
        /// </summary>
        public void importWishlistsFromPreviousVersion(string folder)
        {
            int amountOfFilesFound = 0;
            int amountOfFilesImportedSuccessfully = 0;

            bool selectImportedWishlist = WishesTabDM.CurrentWishlistItem == null;
            try
            {
                string[] importedWishlists = Directory.GetFiles(folder, "*.A1wish", SearchOption.TopDirectoryOnly);
                foreach (string filePath in importedWishlists)
                {
                    amountOfFilesFound++;
                    //Import wishlist from .A1wish file
                    string wishlistName = wishlistComponent.getWishlistNameFromA1wishFile(filePath);
                    bool imported = importWishlistFromFile(filePath, wishlistName, selectImportedWishlist, true);
                    if (imported)
                    {
                        amountOfFilesImportedSuccessfully++;
                        selectImportedWishlist = false;
                        logger.Debug(string.Format("IMPORTED wishlist '{0}', filepath='{1}'", wishlistName, filePath));
                    }
                    else 
                    {
                        logger.Debug(string.Format("IMPORT FAILED for wishlist '{0}', filepath='{1}'", wishlistName, filePath));
                    }
                    //Remove local copy of the imported file (after first wishlist import, all other should be added)
                    File.Delete(filePath);
                }

            }
            catch (Exception ex)
            {
                logger.Error("Error migrating A1wish files to server: " + ex.Message);
            }
            if (amountOfFilesFound > 0)
            {
                logger.Debug(string.Format("IMPORT wishlists: {0} files found, {1} imported",
                    amountOfFilesFound, amountOfFilesImportedSuccessfully));
            }
            else
            {
                logger.Debug("IMPORT wishlists: found no files to import");
            }
        }
        
        /// <summary>
        /// Routes by revision: events equal to the current revision are applied now, newer ones are
        /// queued, and older ones are ignored.
        /// </summary>
        void WishlistsAPIMessageEventsHandler(jData.events.TormeraAPIEventBase tormeraEvent) 
        {
            var wishlistsEvent = tormeraEvent as ListAPIEventBase;
            if (wishlistsEvent != null) 
            {
                if (wishlistsEvent.revision == currentRevision_Wishlists) 
                {
                    handleWishlistsEvent(wishlistsEvent);
                }
                else if(wishlistsEvent.revision > currentRevision_Wishlists)
                {
                    lock (wishlistsEventsList)
                    {
                        wishlistsEventsList.Add(wishlistsEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Each branch posts its work to the UI thread. Replace and insert events keep only
        /// Wishlist entries and are skipped when none remain, and any other event type is ignored.
        /// </summary>
        void handleWishlistsEvent(ListAPIEventBase wishlistsEvent) 
        {
            if (wishlistsEvent is ReplaceItems)
            {
                var replacedWishlists = (wishlistsEvent as ReplaceItems).data.OfType<jData.wishlist.Wishlist>().ToList();
                if (replacedWishlists.Count > 0)
                {
                    UIDispatcher.BeginInvoke(() => onUpdateWishlistsEvent(replacedWishlists));
                }
            }
            else if (wishlistsEvent is InsertItems)
            {
                var newWishlists = (wishlistsEvent as InsertItems).data.OfType<jData.wishlist.Wishlist>().ToList();
                if (newWishlists.Count > 0)
                {
                    UIDispatcher.BeginInvoke(() => onNewWishlistsEvent(newWishlists));
                }
            }
            else if (wishlistsEvent is DeleteItems)
            {
                UIDispatcher.BeginInvoke(() => onDeleteWishlistsEvent(wishlistsEvent.itemIds));
            }
            else if (wishlistsEvent is RefreshList)
            {
                UIDispatcher.BeginInvoke(() => refreshWishlists());
            }
        }

        void onUpdateWishlistsEvent(List<jData.wishlist.Wishlist> updatedWishlists) 
        {
            foreach (var wishlist in updatedWishlists)
            {
                WishesTabDM.updateWishlistData(wishlist);
            }

            // Recomputed after each batch because changed wishlists may have started or stopped
            // fulfilling.
            updateFulfillingStatus();
        }

        void onNewWishlistsEvent(List<jData.wishlist.Wishlist> newWishlists)
        {
            foreach (var wishlist in newWishlists)
            {
                // Entries without a name or a UID are skipped.
                if (!string.IsNullOrEmpty(wishlist.name) && !string.IsNullOrEmpty(wishlist.wishlistUID))
                {
                    var officialNewWishlist = new WishlistItem(wishlist.name, wishlist.numWishes, wishlist.wishlistUID, wishlist.itemID);

                    // A wishlist is considered for auto-selection only when the model accepted it.
                    if (WishesTabDM.addWishlistItem(officialNewWishlist))
                    {
                        if (string.Compare(AutoSelectOnReceiveNewWishlistUID, officialNewWishlist.WishlistUID) == 0)
                        {
                            switchToWishlist(officialNewWishlist, false, false);
                        }
                    }
                }
            }

            updateFulfillingStatus();
        }

        /// <summary>
        /// The current wishlist's id is taken out of the list before the bulk removal, so
        /// doRemoveWishlist can still switch away from it and then remove it. This changes the list
        /// the caller passed in.
        /// </summary>
        void onDeleteWishlistsEvent(List<int> itemIdList)
        {
            if (itemIdList != null)
            {
                bool selectedWishlistRemoved = false;

                if (WishesTabDM.CurrentWishlistItem != null)
                {
                    if (itemIdList.Contains(WishesTabDM.CurrentWishlistItem.ListItemId))
                    {
                        selectedWishlistRemoved = true;
                        itemIdList.Remove(WishesTabDM.CurrentWishlistItem.ListItemId);
                    }
                }

                WishesTabDM.removeWishlistItems(itemIdList);

                if (selectedWishlistRemoved)
                {
                    doRemoveWishlist(WishesTabDM.CurrentWishlistItem);
                }

                updateFulfillingStatus();
            }
        }

        void updateFulfillingStatus()
        {
            bool isAnyFulfilling = WishesTabDM.isAnyFulfillingInProgress();
            // The LED, the archive's shared flag and the delayed own-tracks update all follow the
            // same computed state.
            tormeraLedPassiveAction.setActionStatus(isAnyFulfilling);
            //Syncronize with LED in Archive to prevent the stopping of RTF tracks download
            MusicOrganizerManagedBase.IsAnyWishlistFulfillingInProgress = isAnyFulfilling;
            WishesTabDM.WishesTree.launchDelayedUpdateOwnTracksIfCurrentFulfillingStopped();
        }

        /// <summary>
        /// An empty list returns at once. The wishlist is created only when at least one wish UID
        /// resolves. If none resolve, a message box appears only when the error resource exists and
        /// is not empty.
        /// </summary>
        public void addWishesToNewWishlist(List<BaseWish> wishes, string wishlistName, bool renameAsNeeded)
        {

            if (wishes.Count == 0) return; //there is nothing to add.

            List<string> wishUIDs = obtainValidWishUIDs(wishes);
            if (wishUIDs.Count > 0)
            {
                var wishlistUID = createAndSelectWishlist(wishlistName, renameAsNeeded);
                if (!string.IsNullOrEmpty(wishlistUID))
                {
                    //Note: When new wishlist is created, its UID will be automatically added to 'AutoSelectOnReceiveNewWishlistUID',
                    //so, it will be switched on when reveived from the server:
                    WishlistAPI.addWishes(wishlistUID, wishUIDs);
                }
            }
            else
            {
                string errorMessage = null;
                if (GUIUtils.ExistsResource("Wishes_ErrorMessage_CannotObtainWishUidFromTheServer")) 
                {
                    errorMessage = GUIUtils.GetStringResource("Wishes_ErrorMessage_CannotObtainWishUidFromTheServer");
                }
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    System.Windows.MessageBox.Show(errorMessage, System.Windows.Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }

            }
        }

        public void pasteWishesToWishlist(WishlistItem wishlistItem, IEnumerable<BaseWish> wishes)
        {
            if (wishlistItem != null)
            {
                // A null target does nothing; otherwise the call is made even when no UID
                // resolves.
                WishlistAPI.addWishes(wishlistItem.WishlistUID, obtainValidWishUIDs(wishes));
            }
        }

        public void addWishesToTheCurrentWishlist(List<BaseWish> wishes)
        {
            if (wishes != null && wishes.Count > 0)
            {
                // With nothing selected, a new wishlist with the default name is created, and
                // renaming is allowed so the name does not have to be unique.
                if (WishesTabDM.CurrentWishlistItem == null)
                {
                    addWishesToNewWishlist(wishes, defaultWishlistName, true);
                }
                else
                {
                    WishesTabDM.WishesTree.addWishes(wishes);
                }
            }
        }

        public void executeWishOperation(List<BaseWish> wishes, WishOperation operation) 
        {
            if (wishes != null && wishes.Count > 0)
            {
                // Any other operation value is ignored.
                switch (operation) 
                { 
                case  WishOperation.AddToTheCurrentWishlist:
                    addWishesToTheCurrentWishlist(wishes);
                    break;
                case  WishOperation.RemoveFromTheCurrentWishlist:
                    removeWishesFromTheCurrentWishlist(wishes);
                    break;
                }
            }
        }

        void removeWishesFromTheCurrentWishlist(IEnumerable<BaseWish> wishes)
        {
            // Removal needs a current wishlist that allows server requests; otherwise nothing
            // happens.
            if (WishesTabDM.CurrentWishlistItem != null && WishesTabDM.CurrentWishlistItem.AreServerRequestsAllowed)
                WishlistAPI.removeWishes(WishesTabDM.CurrentWishlistItem.WishlistUID, obtainValidWishUIDs(wishes));
        }

        public bool changeSortOrder(WishesSortMethod method)
        {
            if (WishesViewData.Instance.CurrentSortMethod != method)
            {
                WishesViewData.Instance.CurrentSortMethod = method;
                // Forces a reload of the same wishlist so the new sort order is applied to the
                // view.
                switchToWishlist(WishesTabDM.CurrentWishlistItem, true, true);
                return true;
            }
            return false;
        }       

        public string openSaveWishlistAsDialog(string wishlistName)
        {
            // Create a file dialog
            var exportDialog = new SaveFileDialog();

            // Set the temp copy location in the export dialog
            exportDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            exportDialog.Title = GUIUtils.GetStringResource("SaveWishlistDialogTitle");
            // The filter resource is a format string that takes two pieces to build the .A1wish
            // and all-files entries.
            exportDialog.Filter = string.Format(GUIUtils.GetStringResource("ImportWishfilesFilter"), " (*.A1wish)|*.A1wish|", "|*.*||");
            exportDialog.DefaultExt = "A1wish";
            exportDialog.FileName = wishlistName;

            // Show the dialog
            if (exportDialog.ShowDialog() == true)
            {
                // return selected file
                return exportDialog.FileName;
            }
            else
            {
                // An empty string signals that the dialog was cancelled.
                return string.Empty;
            }
        }

        public string openOpenWishlistDialog()
        {
            // Create a file dialog
            var importDialog = new OpenFileDialog();

            // Set the start location in the import dialog
            importDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            importDialog.Title = GUIUtils.GetStringResource("OpenWishlistDialogTitle");
            // Uses the same filter composition as the save dialog.
            importDialog.Filter = string.Format(GUIUtils.GetStringResource("ImportWishfilesFilter"), " (*.A1wish)|*.A1wish|", "|*.*||");
            importDialog.DefaultExt = "A1wish";

            // Show the dialog
            if (importDialog.ShowDialog() == true)
            {
                // return selected file
                return importDialog.FileName;
            }
            else
            {
                // An empty string signals that the dialog was cancelled.
                return string.Empty;
            }
        }

        public bool importWishlistFromFile(string filePath, string wishlistName, bool selectNewWishlist, bool disableErrorMessageBox)
        {
            // A read error is logged and leaves content null, so the file is then rejected as
            // empty.
            string content = null;
            try
            {
                content = File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Cannot open wishlist file '{0}', exception={1}",filePath, ex.Message));
            }

            if (string.IsNullOrEmpty(content))
            {
                logger.Error("ImportWishlist empty content in file=" + filePath);
                return false;
            }

            if (string.IsNullOrEmpty(wishlistName))
            {
                // use filename for wishlist name
                wishlistName = Path.GetFileNameWithoutExtension(filePath);
            }

            if (string.IsNullOrEmpty(wishlistName))
            {
                logger.Error("ImportWishlist cannot obtain wishlistname from file=" + filePath);
                return false;
            }

            string wishlistUID = WishlistAPI.importWishlist(wishlistName, content, disableErrorMessageBox, WishlistAPI.WishlistType.a1Wishes);
            if (selectNewWishlist)
            {
                // Stored even when the import failed and the UID is null.
                AutoSelectOnReceiveNewWishlistUID = wishlistUID;
            }
            // True exactly when the server returned a UID.
            return wishlistUID != null;
        }

        public bool importWishlistFromSpotify(string link)
        {
            if (string.IsNullOrEmpty(link))
                return false;

            //Force accessing the source page, instead of redirecting to an application:
            //("play.spotify.com") is valid only as a case of using usual (not shortened) form of link, starting with "https:/open.spotify.com/playlist/";
            //in case of using a shortened link, starting with "spotify:playlist:", the "play.spotify.com" is impossible.
            link = link.Replace("play.spotify.com", "open.spotify.com");

            string content = null;
            try
            {
                // Any download failure is logged and reported as false.
                content = new WebClient().DownloadString(link);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Cannot import spotify playlist from '{0}', exception={1}", link, ex.Message));
                return false;
            }

            if (string.IsNullOrEmpty(content))
            {
                logger.Error("importWishlistFromSpotify empty content in link " + link);
                return false;
            }


            // An empty name is passed, and the new wishlist is always marked for auto-selection.
            string wishlistUID = WishlistAPI.importWishlist(string.Empty, content, false, WishlistAPI.WishlistType.spotify);
            AutoSelectOnReceiveNewWishlistUID = wishlistUID;

            return wishlistUID != null;
        }

        public void stopAllWishlistsFulfilling() 
        {
            // Asks each wishlist to stop fulfilling on behalf of this client.
            foreach (WishlistItem wishlistItem in WishesTabDM.getAllWishlists())
            {
                wishlistItem.stopWishlistFulfilling(MyClientUID, false);
            }
        }

        /// <summary>
        /// Wishes without a valid UID are resolved by type through synchronous lookups: artists by
        /// name, tracks by artist and title, and albums by artist and title. Unresolved wishes are
        /// dropped and duplicates keep their first position; for example, three wishes where two
        /// resolve to the same UID give two entries.
        /// </summary>
        public static List<string> obtainValidWishUIDs(IEnumerable<BaseWish> wishes)
        {
            List<string> uids = new List<string>();

            foreach (BaseWish wish in wishes)
            {
                string wishUID = wish.WishUid;
                if (!BaseWish.isValidWishUid(wishUID))
                {
                    if (wish is ArtistWish)
                    {
                        wishUID = ArtistsDataProvider.InstanceUsedByAllOthersExceptMO.getArtistDataByName_Synch(wish.Artist, null)?.ArtistUID;
                    }
                    else if (wish is TrackWish)
                    {
                        var track = ArtistBrowserAPI.getArtistTrack(wish.Artist, (wish as TrackWish).Title, false);
                        if (track != null)
                        {
                            wishUID = track.trackUID;
                        }
                    }
                    else if (wish is AlbumWish)
                    {
                        wishUID = ArtistBrowserAPI.getArtistAlbumUID(wish.Artist, (wish as AlbumWish).Title, "Wishlist");
                    }
                }
                if (BaseWish.isValidWishUid(wishUID) && !uids.Contains(wishUID))
                {
                    uids.Add(wishUID);
                }
            }


            return uids;
        }

        public void switchToWishlist(WishlistItem wishlistItem, bool forceRefreshEvenIfSameAsCurrentWishlist, bool enableErrorMessageBox, MediaTypes? differentMediaType = null)
        {
            // Compares references; a null item is allowed and clears the selection.
            bool newWishlistIsDifferent = wishlistItem != WishesTabDM.CurrentWishlistItem;

            if (newWishlistIsDifferent || forceRefreshEvenIfSameAsCurrentWishlist)
            {
                WishesTabDM.setCurrentWishlist(wishlistItem);
                WishesTabDM.WishesTree.refreshWishesView(enableErrorMessageBox, differentMediaType);
                updateFulfillingStatus();
            }
        }

        DispatcherTimer wishlistsJobProgressTimer = null;
		
        public void startProgressTimer()
        {
            // The timer is created once, with a one-minute interval, and reused on later starts.
            if (this.wishlistsJobProgressTimer == null)
            {
                this.wishlistsJobProgressTimer = new DispatcherTimer();
                this.wishlistsJobProgressTimer.Tick += new EventHandler(this.wishlistsJobProgressTimer_Tick);
                this.wishlistsJobProgressTimer.Interval = new TimeSpan(0, 1, 0); // 1 min in hh:mm:ss
            }

            // Updates once immediately, so values do not wait a full minute for the first tick.
            updateTimerBasedFulfillingWishlistsProgress();

            this.wishlistsJobProgressTimer.Start();
        }

        public void stopProgressTimer()
        {
            // Does nothing if the timer was never started.
            if (this.wishlistsJobProgressTimer != null)
            {
                this.wishlistsJobProgressTimer.Stop();
            }
        }

        void wishlistsJobProgressTimer_Tick(object sender, EventArgs e)
        {
            updateTimerBasedFulfillingWishlistsProgress();
        }

		/// <summary>
		/// Only fulfilling wishlists get their time-based values recomputed.
		/// </summary>
		void updateTimerBasedFulfillingWishlistsProgress() 
        {
            foreach (WishlistItem wishlistItem in WishesTabDM.getAllWishlists())
            {
                if (wishlistItem.IsFulfilling)
                wishlistItem.updateTimeBasedValues();
            }
        }

    }
}
