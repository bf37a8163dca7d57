   /*
    * Abstract base for the music-search logic. It holds a SearchMusicDataModel, turns proposal
    * selections into searches run by a SearchOperationController, and leaves recording, playback,
    * dragging, downloading and extra-info loading to subclasses. initSearchBusinessLogic must run
    * first, because it creates the controller that every search, stop, refresh and cleanup call
    * uses. A search requested while plugins are still initializing is held until
    * onSearchPluginsInitialized. Artist albums, top artists and compilations are fetched on
    * BackgroundWorker threads and posted back through UIDispatcher, where a result is dropped if
    * its proposal is no longer the current one. Wishlist and favorites notifications keep the
    * wished flags of the shown items in step.
    */
   using System;
   using System.Collections.Generic;
   using System.Windows;
   using System.Windows.Data;
   using System.Windows.Media.Imaging;
   using System.Windows.Controls;
   using System.Linq;

   using jData.media;

   using IxroVex;
   using IxroVex.Favorites;
   using IxroVex.TormeraServerAPI;

   using SolneTor;

   using BelsaTra.ArtistBrowser;
   using RSControls;
   using Wishlist;
   using ArtistBrowser = BelsaTra.ArtistBrowser;

   namespace SearchMusic
   {
   /// <summary>
   /// Plays search results and wish items on behalf of the global player, and updates wished flags
   /// when wishlist entries are added or removed.
   /// </summary>
   public abstract class SearchMusicBusinessLogic : GlobalPlayer.ICustomLivePlayer, IWishlistChangedListener
      {
      #region Properties

      /// <summary>
      /// Set once in the constructor. Every method reads and writes search state through this one
      /// instance, and subclasses share it.
      /// </summary>
      public SearchMusicDataModel DataModel { get; private set; }

      #endregion // Properties
      #region Fields

      private const int SEARCH_PROPOSAL_DROPDOWN_MAIN_ITEM_FONT_SIZE = 18;
      private const int SEARCH_PROPOSAL_DROPDOWN_WIDTH = 450;
      private const int GENRES_ITEM_WIDTH = 225;

      /// <summary>
      /// Guards initCommonSearchAndWishesBL, so a repeated call neither recreates the controller
      /// nor re-registers the refresh callback.
      /// </summary>
      bool initialized = false;
      protected ManagedInterfaces.ILicenseManager licenseManager = null;
      protected ManagedInterfaces.ITormeraInterfaces tormeraInterfaces = null;
      protected ManagedInterfaces.IFeaturesValidator featuresValidator = null;

      /// <summary>
      /// Created during initialization and null before that, so search, stop, refresh and cleanup
      /// calls need initSearchBusinessLogic to have run.
      /// </summary>
      private SearchOperationController currentSearchOperationController;

      protected PostProcessing.IPostProcessing postProcessingQueue;

      /// <summary>
      /// Starts as a DummySearchPluginsStore so plugin calls have a target before a subclass
      /// assigns a real store through the protected setter.
      /// </summary>
      public SearchPluginsStore PluginsStore { get; protected set; } = new DummySearchPluginsStore();
      /// <summary>
      /// The animation shown while plugins load. It is started in setGUIActions, and
      /// onSearchPluginsInitialized stops it and clears this field.
      /// </summary>
      System.Windows.Media.Animation.Storyboard pluginsInitializationStoryboard = null;
      /// <summary>
      /// Set when a search is requested while DataModel.WaitingForPluginsInitialization is true.
      /// The plugin-ready callback then runs the held search.
      /// </summary>
      bool startSearchAsSoonAsPluginsAreInitialized = false;

      /// <summary>
      /// Optional GUI hook. startSearchForCurrentProposal invokes it only when its resetGui
      /// argument is true.
      /// </summary>
      public System.Action actionResetGuiOnStartSearch = null;

      /// <summary>
      /// Remembers the view in use before the music universe window forces List view, so
      /// setInMusicUniverseWindow(false) can restore it.
      /// </summary>
      private SearchViewType previousSearchViewType = SearchViewType.List;

      System.Action actionUpdateScrollPosition = null;
      System.Action<object> actionSelectExpandedItem = null;

      /// <summary>
      /// Autoplay callback and flags. do_NOT_StartAutoplay suppresses one StartAutoplay call, and
      /// autoPlayAfterDoubleClickFromMusicZoom makes one happen even when ranked autoplay is off.
      /// </summary>
      System.Action actionSetFocusOnAlbumsAndPlayFirstAvailableItem = null;
      bool do_NOT_StartAutoplay = false;
      bool autoPlayAfterDoubleClickFromMusicZoom = false;

      /// <summary>
      /// One worker per kind of fetch. Starting a new fetch only requests cancellation of the
      /// previous worker and replaces the field; stale results are discarded later by comparing
      /// proposals.
      /// </summary>
      System.ComponentModel.BackgroundWorker workerArtistAlbums = null;
      System.ComponentModel.BackgroundWorker workerTopArtistsGenres = null;
      private System.ComponentModel.BackgroundWorker workerCompilations = null;

      /// <summary>
      /// Local music-organizer artist names as last loaded for the MyMusic proposal. Access is
      /// locked because the worker thread writes the list while MO_CollectionsChanged reads it.
      /// </summary>
      private System.Collections.Generic.List<string> moArtistNames = new System.Collections.Generic.List<string>();

      /// <summary>
      /// The device texts seen last. MO_CollectionsChanged reruns the current search only when one
      /// of them differs from the new text.
      /// </summary>
      private string lastFirstDeviceText;
      private string lastSecondDeviceText;

      #endregion // Fields
      #region Constructors

      /// <summary>
      /// Subscriptions are made at construction, ahead of initialization, so wishlist and favorites
      /// changes reach this instance from the start.
      /// </summary>
      protected SearchMusicBusinessLogic(SearchMusicDataModel dm)
         {
         DataModel = dm;
         CurrentWishlistChangesNotifier.Instance.addWishlistChangesListener(this);
         FavoritesDataModel.Instance.PropertyChanged += FavoritesDataModel_PropertyChanged;
         }

      #endregion // Constructors
      #region Initializations

      /// <summary>
      /// Runs once per instance. Later calls are ignored, even when they pass different interfaces.
      /// </summary>
      protected void initCommonSearchAndWishesBL(ManagedInterfaces.ITormeraInterfaces tormeraInterfaces)
         {
         if (!initialized)
            {
            // The data model is initialized before any other step, since the controller created
            // below is handed the same model.
            DataModel.initSearchMusicDataModel();

            licenseManager = tormeraInterfaces.getLicenseManager();

            this.tormeraInterfaces = tormeraInterfaces;

            featuresValidator = tormeraInterfaces.getFeaturesValidator();

            // The controller receives updateItemWishedState so that each item it adds gets its
            // wished flag from the current wishlist.
            currentSearchOperationController = new SearchOperationController(this, DataModel, updateItemWishedState);

            postProcessingQueue = tormeraInterfaces.getPostProcessing();

            // Global callback: when search settings change in the options dialog, the current
            // search is refreshed through onSearchSettingsChangedInOptionsDialog.
            TormeraGUICallbacks.Action_RefreshCurrentSearch = onSearchSettingsChangedInOptionsDialog;

            initialized = true;
            }
         }

      /// <summary>
      /// Public entry point. It runs the common setup, hands the server-controlled search manager a
      /// factory for the subclass's background searcher, then hooks the MO view model's collection
      /// events.
      /// </summary>
      public virtual void initSearchBusinessLogic(ManagedInterfaces.ITormeraInterfaces tormeraInterfaces)
         {
         this.initCommonSearchAndWishesBL(tormeraInterfaces);
         ServerControlledSearchManager.Instance.Initialize(BuildBackgroundSearcher);

         // With no MO business logic or view model, no collection handler is attached and both
         // remembered device texts stay null.
         MOP.MoTabViewModel moModel = MOP.MoTabHolder.MoTabBusinessLogic?.getViewModel();
         if (moModel != null)
            {
            moModel.CollectionsChanged += MO_CollectionsChanged;

            this.lastFirstDeviceText = moModel.FirstDevice?.Text;
            this.lastSecondDeviceText = moModel.SecondDevice?.Text;
            }
         }

      /// <summary>
      /// Factory handed to ServerControlledSearchManager.Initialize; each subclass decides which
      /// searcher it builds.
      /// </summary>
      protected abstract IBackgroundSearcher BuildBackgroundSearcher();

      /// <summary>
      /// Stores the GUI callbacks and passes the plugin callbacks to the store.
      /// onSearchPluginsInitialized is passed as the completion callback, which stops the
      /// storyboard and runs any held search.
      /// </summary>
      public void setGUIActions(System.Action checkNewSearchPlugins, System.Windows.Media.Animation.Storyboard storyboard, 
                                System.Action updateScrollPosition, System.Action<object> selectExpandedItem, System.Action getPluginsViewModel)
         {
         actionUpdateScrollPosition = updateScrollPosition;
         actionSelectExpandedItem = selectExpandedItem;

         pluginsInitializationStoryboard = storyboard;
         if (storyboard != null)
            {
            // The loading animation keeps running until the plugins report that initialization is
            // done.
            storyboard.Begin();
            }

         PluginsStore.setPluginActions(onSearchPluginsInitialized, getPluginsViewModel, checkNewSearchPlugins);
         }

      /// <summary>
      /// Lighter overload: only the plugins view-model callback is registered, so no storyboard or
      /// completion callback is set.
      /// </summary>
      public void setGUIActions(System.Action getPluginsViewModel)
         {
         PluginsStore.setPluginActions(getPluginsViewModel);
         }

      /// <summary>
      /// Clearing WaitingForPluginsInitialization before running the held search means this search,
      /// and any later one, goes straight to the controller.
      /// </summary>
      public void onSearchPluginsInitialized()
         {
         if (pluginsInitializationStoryboard != null)
            {
            pluginsInitializationStoryboard.Stop();
            pluginsInitializationStoryboard = null;
            }

         DataModel.WaitingForPluginsInitialization = false;
         if (startSearchAsSoonAsPluginsAreInitialized)
            {
            startSearch_AfterPluginsAreInitialized();
            }
         }

      /// <summary>
      /// If the plugin selection changed and the store reports an updated collection, nothing is
      /// refreshed here. In every other case, for example selectedSearchPluginsChanged false, the
      /// current search is refreshed at once without the timer.
      /// </summary>
      private void onSearchSettingsChangedInOptionsDialog(bool selectedSearchPluginsChanged)
         {
         if (selectedSearchPluginsChanged && PluginsStore.updateSearchPluginsCollection())
            {
            // this will indirectly trigger another settings changed call
            }
         else refreshCurrentSearch(false);
         }

      #endregion // Initializations
      #region Records

      /// <summary>
      /// Returns true for every input, so in startRecord a recording is gated only by the legal
      /// warning dialog.
      /// </summary>
      protected bool allowRecord(bool fromSearchTab)
         {
         return true;
         }

      protected abstract void StartRecord(System.Collections.Generic.IList<SearchResultData> searchResults, bool forceEncodeAsAudio, AlternativeQualityFormat qualityFormat);

      /// <summary>
      /// Shared by Record, RecordAsAudio and RecordVideoInSpecificFormat. It returns false when
      /// recording is refused or the user declines the warning, and the abstract StartRecord is
      /// then not called.
      /// </summary>
      private bool startRecord(System.Collections.Generic.IList<SearchResultData> searchResults, bool forceEncodeAsAudio, AlternativeQualityFormat qualityFormat)
         {
         if (!allowRecord(true)) return false;
         if (!UserConfirmationDialogsManager.showLegalWarning4SearchMusicRecord()) return false;
         StartRecord(searchResults, forceEncodeAsAudio, qualityFormat);
         return true;
         }

      protected abstract void LinkSearchResultsToPlayer(IList<SearchResultData> searchResults);

      /// <summary>
      /// Album data is patched first, so the subclass links results that already carry album, cover
      /// and year wherever the lookup succeeded.
      /// </summary>
      public void linkSearchResultsToPlayer(System.Collections.Generic.IList<SearchResultData> searchResults)
         {
         patchAlbumInformation(searchResults);
         LinkSearchResultsToPlayer(searchResults);
         }

      /// <summary>
      /// The three variants differ only in their arguments. Record passes (false, null),
      /// RecordAsAudio passes (true, null), and the format variant passes (false, qualityFormat).
      /// </summary>
      public bool Record(System.Collections.Generic.IList<SearchResultData> searchResults) { return startRecord(searchResults, false, null); }
      public bool RecordAsAudio(System.Collections.Generic.IList<SearchResultData> searchResults) { return startRecord(searchResults, true, null); }
      public bool RecordVideoInSpecificFormat(System.Collections.Generic.IList<SearchResultData> searchResults, AlternativeQualityFormat qualityFormat) { return startRecord(searchResults, false, qualityFormat); }

      /// <summary>
      /// Only items whose TormeraItem is currently processing receive a Cancel request; all other
      /// items are left as they are.
      /// </summary>
      public void StopRecord(System.Collections.Generic.IList<SearchResultData> searchResults)
         {
         foreach (SearchResultData searchResult in searchResults)
            {
            if (searchResult.TormeraItem.IsProcessing)
               {
               searchResult.TormeraItem.RequestAction(ManagedSolneTortate.Action.Cancel);
               }
            }
         }

      /// <summary>
      /// Asks the features validator about the video-stream feature. The validator is set during
      /// initialization, so this needs initialization first.
      /// </summary>
      public bool isSaveAsVideoAllowed()
         {
         return featuresValidator.isFeatureAllowed(ManagedInterfaces.EnumTormeraFeatures._VIDEO_STREAMS, false);
         }

      #endregion // Records
      #region Cleanups

      /// <summary>
      /// Cancels the running search for shutdown, then shuts down the server-controlled search
      /// manager. It uses the controller created during initialization.
      /// </summary>
      public void CleanUpSearchMusicBusinessLogic()
         {
         currentSearchOperationController.CancelSearchAtShutdown();
         ServerControlledSearchManager.Instance.Shutdown();
         }

		#endregion // Cleanups
		#region Actions: SearchTasks

		/// <summary>
		/// As an async void method, it gives the caller no task and returns to it at the first
		/// await. Items flagged as already loaded or loading are skipped, so repeated calls for the
		/// same item start no second load.
		/// </summary>
		public async void LoadSearchResultExtraInfoAndPreview(SearchResultData searchResult)
			{
			if (!searchResult.HasExtraInfoLoaded && !searchResult.IsExtraInfoLoading)
				{
				// The builder is given the album that is selected at the moment of the call.
				var extraInfoBuilder = new ExtraInfoBuilder(searchResult, DataModel.CurrentSelectedAlbum);

				// based on SO topic: https://stackoverflow.com/questions/11194053/busy-wait-inside-task-or-thread-function
				var tcs = new System.Threading.Tasks.TaskCompletionSource<ExtraInfoBuilder>();
				var thread = new System.Threading.Thread(() => DoWork_LoadExtraInfoAndPreview_Thread(extraInfoBuilder, tcs));
				// The work runs on its own STA background thread rather than on the thread pool.
				// The apartment state is set before Start, and IsBackground keeps this thread from
				// holding the process open at exit.
				thread.SetApartmentState(System.Threading.ApartmentState.STA);
				thread.IsBackground = true;
				thread.Start();
				// Awaiting the completion source resumes on the calling context, so storing the
				// extra info into the search result happens back on the caller's thread, not on
				// the worker thread. If the worker failed, the exception set on the completion
				// source is caught here and the store step is skipped.
				try
					{
					await tcs.Task;
					extraInfoBuilder.StoreExtraInfoIntoSearchResult();
					}
				catch (Exception)
					{
					}
				}
			}

		/// <summary>
		/// Worker-thread body. It bridges the synchronous subclass load to the awaiting caller by
		/// completing the TaskCompletionSource with either the builder or the exception that was
		/// thrown.
		/// </summary>
		private void DoWork_LoadExtraInfoAndPreview_Thread(ExtraInfoBuilder extraInfoBuilder, System.Threading.Tasks.TaskCompletionSource<ExtraInfoBuilder> tcs)
			{
			try
				{
				DoLoadExtraInfoAndPreview(extraInfoBuilder);
				tcs.SetResult(extraInfoBuilder);
				}
			catch (Exception ex)
				{
				tcs.SetException(ex);
				}
			}

		/// <summary>
		/// Runs on the STA worker thread. Any exception it throws makes the caller skip storing the
		/// extra info.
		/// </summary>
		protected abstract void DoLoadExtraInfoAndPreview(ExtraInfoBuilder extraInfoBuilder);

		#endregion // Actions: SearchTasks
		#region Actions: Search

		/// <summary>
		/// Does nothing for a null proposal, or, unless forced, for a proposal equal to the current
		/// one. For example, picking the same artist twice starts only one search, while a MO
		/// device change passes true to rerun it.
		/// </summary>
		public void searchNewProposal(SearchProposalItem proposal, SearchTabType? newTabSelection, bool forceNewSearchOnSameSearchProposal = false)
         {
         if (proposal != null && (forceNewSearchOnSameSearchProposal || !proposal.Equals(DataModel.CurrentSearchProposal)))
            {
            // The tab is changed only when a value is given; null keeps the current tab.
            if (newTabSelection.HasValue)
               {
               DataModel.SelectedTab = newTabSelection.Value;
               }

            // StopSearch(true) only clears IsSearching and resets the HPCs. The controller is not
            // cancelled here because a new search follows at once.
            StopSearch(true);
            DataModel.setCurrentSearchProposal(proposal);
            startSearchForCurrentProposal(true);
            }
         }

      /// <summary>
      /// Also reached directly when the view type changes. It stops the search and clears the data
      /// model, optionally resets the GUI, starts the album fetch for an artist proposal outside
      /// list mode, then either runs the search or marks it as held until plugins are ready.
      /// </summary>
      public void startSearchForCurrentProposal(bool resetGui = false)
         {
         StopSearch(true);

         DataModel.clearSearchDataModel(true);

         if (resetGui)
            {
            actionResetGuiOnStartSearch?.Invoke();
            }

         // Albums are fetched only when the artist view is not a plain track list. This fetch runs
         // on its worker alongside the track search.
         if (!DataModel.IsArtistTracksViewMode_List && DataModel.CurrentSearchProposal is ArtistBrowser.ArtistProposal)
            {
            getArtistAlbumsFromServer(DataModel.CurrentSearchProposal as ArtistBrowser.ArtistProposal);
            }

         // While plugins are still initializing, the search is only marked as held, and
         // onSearchPluginsInitialized starts it later.
         if (DataModel.WaitingForPluginsInitialization)
            {
            startSearchAsSoonAsPluginsAreInitialized = true;
            }
         else
            {
            startSearch_AfterPluginsAreInitialized();
            }
         }

      /// <summary>
      /// Does nothing when the view is unchanged, so choosing the current view does not restart the
      /// search.
      /// </summary>
      private void changeSelectedSearchViewTo(SearchViewType view)
         {
         if (DataModel.SelectedSearchView != view)
            {
            DataModel.SelectedSearchView = view;
            startSearchForCurrentProposal(false);
            }
         }

      /// <summary>
      /// Entering the window saves the current view and forces List, and leaving restores the saved
      /// view. For example, a non-list view becomes List on entering and returns on leaving, and
      /// each actual change restarts the search.
      /// </summary>
      public void setInMusicUniverseWindow(bool value)
         {
         if (value)
            {
            previousSearchViewType = DataModel.SelectedSearchView;
            changeSelectedSearchViewTo(SearchViewType.List);
            }
         else
            {
            changeSelectedSearchViewTo(previousSearchViewType);
            }
         }

      /// <summary>
      /// The search log id is updated before the controller performs the search or refresh.
      /// </summary>
      private void startSearch_AfterPluginsAreInitialized()
         {
         DataModel.UpdateSearchLogId();
         currentSearchOperationController.PerformSearchOrRefresh(true);
         }

      /// <summary>
      /// Pass true when a new search is about to replace the current one. Passing false also
      /// cancels the controller's current search, as the News tab does.
      /// </summary>
      public void StopSearch(bool anotherSearchIsStarted)
         {
         DataModel.IsSearching = false;

         if (!anotherSearchIsStarted)
            {
            currentSearchOperationController.CancelCurrentSearch();
            }

         // The HPC reset runs in both cases.
         BelsaTra.Utils.HpcHelperNET.ResetHpcs();
         }

      /// <summary>
      /// The timer flag is forwarded unchanged to the controller's RefreshSearch.
      /// </summary>
      public void refreshCurrentSearch(bool useTimerToAvoidSuccesiveRequests = false)
         {
         currentSearchOperationController.RefreshSearch(useTimerToAvoidSuccesiveRequests);
         }

      /// <summary>
      /// Called after an album is selected. It refreshes without the timer so the tracks for the
      /// new album are requested at once.
      /// </summary>
      public void refreshCurrentAlbumTracks()
         {
         currentSearchOperationController.RefreshSearch(false);
         }

      #endregion // Actions: Search
      #region caller: LivePlayerControl

      /// <summary>
      /// Player callback. A search result goes to the abstract playSearchResult. A wish item first
      /// refreshes its best local track info, then plays that path through the MO business logic.
      /// Any other item, or a wish without a local path, returns false.
      /// </summary>
      bool GlobalPlayer.ICustomLivePlayer.PlayItem(Object item)
         {
         if (item is SearchResultData)
            {
            return playSearchResult(item as SearchResultData);
            }
         else if (item is WishItem)
            {
            WishItem wishItem = item as WishItem;
            wishItem.updateBestLocalTrackInfo();
            if (!String.IsNullOrEmpty(wishItem.BestLocalTrackPath))
               {
               return MOP.MoTabHolder.MoTabBusinessLogic.playPath(wishItem.BestLocalTrackPath);
               }
            }

         return false;
         }

      public void updateScrollPosition()
         {
         actionUpdateScrollPosition?.Invoke();
         }

      public void SelectItemInList(object item)
         {
         actionSelectExpandedItem?.Invoke(item);
         }

      /// <summary>
      /// Runs before closing. The plugin store is cleaned up and its actions removed, and the
      /// scroll callback is dropped so updateScrollPosition becomes a no-op.
      /// </summary>
      public void OnStopBeforeClosing()
         {
         PluginsStore.CleanUpPluginsStore();
         PluginsStore.resetPluginActions();

         actionUpdateScrollPosition = null;
         }

      #endregion // caller: LivePlayerControl
      #region caller: Tormera.SearchHistory

      public abstract bool playSearchResult(SearchResultData searchResult);

      #endregion // caller: Tormera.SearchHistory
      #region Autoplay

      public void SetActionForAutoplay(Action actionForAutoplay)
          {
          actionSetFocusOnAlbumsAndPlayFirstAvailableItem = actionForAutoplay;
          }
      /// <summary>
      /// Plays when ranked autoplay is enabled outside the News tab and not suppressed, or when a
      /// MusicZoom double click forced it. The suppression flag is cleared on every call, so
      /// setDoNotStartAutoplay skips exactly one autoplay; the forced flag is cleared only after
      /// playing.
      /// </summary>
      public void StartAutoplay()
          {
          if ((DataModel.IsRankedViewAutoplayEnabled && !DataModel.IsNewsTabSelected && !do_NOT_StartAutoplay) || autoPlayAfterDoubleClickFromMusicZoom)
          	{
            actionSetFocusOnAlbumsAndPlayFirstAvailableItem?.Invoke();
            autoPlayAfterDoubleClickFromMusicZoom = false;
            }
          do_NOT_StartAutoplay = false;
          }

      public void setDoNotStartAutoplay()
         {
         do_NOT_StartAutoplay = true;
         }

      /// <summary>
      /// Sets the forced flag and, when it is true, plays at once. The flag stays set, so the next
      /// StartAutoplay also plays once and then clears it.
      /// </summary>
      public void ForceAutoplay(bool isNeedToBePlayed)
          {
          autoPlayAfterDoubleClickFromMusicZoom = isNeedToBePlayed;
          if (isNeedToBePlayed)
            {
            actionSetFocusOnAlbumsAndPlayFirstAvailableItem?.Invoke();
            }
          }

      public void SetAlwaysAutoPlayForMusicUniverse()
         {
         DataModel.IsRankedViewAutoplayEnabled = true;
         }

      #endregion // Autoplay
      #region Drag-And_Drop

      public abstract void startDrag(IList<SearchResultData> searchResults);

      #endregion // Drag-And_Drop
      #region Downloading

      public abstract void startLinkDownload(IEnumerable<ManagedInterfaces.DownloadingSearchLinkData> downloadersData);

      #endregion // Downloading
      #region Plugins

      public abstract List<string> retrieveQualityChoosingDataFromPlugin(SearchResultData resultData);

      public abstract List<ManagedInterfaces.ILocalPlayerPluginManaged> GetLocalPluginsList();

      public abstract void SavePluginConfig(uint pluginId);

      /// <summary>
      /// Filters the store's plugins by media type. When the selected media type allows audio
      /// plugins, every plugin is returned; otherwise audio plugins are left out. A new list is
      /// built on each call.
      /// </summary>
      public List<SearchPluginInfo> getPluginsForCurrentAudioVideoSettings()
         {
         List<SearchPluginInfo> availablePlugins = new List<SearchPluginInfo>();

         bool allowAudioPlugins = DataModel.selectedMediaTypeAllowsAudioPlugins();
         foreach (SearchPluginInfo info in PluginsStore.AllSearchPlugins)
            {
            if (allowAudioPlugins || !info.IsAudio)
               {
               availablePlugins.Add(info);
               }
            }

         return availablePlugins;
         }

      #endregion // Plugins
      #region GUI Content

#region SelectListItems

      /// <summary>
      /// Selects the favorites special proposal without forcing, so nothing is reapplied when
      /// changeMainItemSelection reports no change.
      /// </summary>
      public void selectFavlistItemInCurrentTab()
         {
         selectMainItemInCurrentTab(new ArtistBrowser.SpecialProposal_FavList(), false);
         }

		#region AlbumBrowser

		/// <summary>
		/// Replaces any running album worker. The old worker only receives a cancellation request,
		/// and if the proposal has changed, the identity check in onNewArtistAlbums discards its
		/// result.
		/// </summary>
		private void getArtistAlbumsFromServer(ArtistBrowser.ArtistProposal artist)
			{
			if (workerArtistAlbums != null)
				{
				workerArtistAlbums.CancelAsync();
				}

			workerArtistAlbums = new System.ComponentModel.BackgroundWorker();

			workerArtistAlbums.DoWork += new System.ComponentModel.DoWorkEventHandler(fetchArtistAlbumsAsync);

			workerArtistAlbums.WorkerSupportsCancellation = true;
			workerArtistAlbums.RunWorkerAsync(artist);
			}

		/// <summary>
		/// Runs on the worker thread. The list always starts with an entry built from the artist
		/// itself, followed by one entry per returned album. When the server returns null, only
		/// that first entry remains.
		/// </summary>
		private void fetchArtistAlbumsAsync(object sender, System.ComponentModel.DoWorkEventArgs e)
			{
			var artist = e.Argument as ArtistBrowser.ArtistProposal;
			var result  = ArtistBrowserAPI.getAlbumsOfArtist(artist.ArtistUid, string.Empty);

			if(e.Cancel)
				return;

			var searchResult = new System.Collections.Generic.List<SearchAlbumData>();
			searchResult.Add(new SearchAlbumData(artist));

			if (result != null)
				{
				foreach(var album in result.data)
					{
					searchResult.Add(new SearchAlbumData(album, artist.ArtistName, artist.ArtistUid));
					}
				}

			// The result is handed to the UI thread, so the data model is updated only there.
			BelsaTra.Utils.UIDispatcher.BeginInvoke(new System.Action(() => onNewArtistAlbums(artist, searchResult)));
			}

		/// <summary>
		/// A reference comparison with the current proposal drops answers for a proposal that has
		/// since been replaced. Regular albums take their wished flags from wished albums, and the
		/// IsAllAlbum entry takes its flag from wished artists.
		/// </summary>
		private void onNewArtistAlbums(ArtistBrowser.SearchProposalItem artist, System.Collections.Generic.List<SearchAlbumData> albums)
			{
			if (DataModel.CurrentSearchProposal == artist)
				{
				if (albums != null && albums.Count > 0)
					{
					updateAddedItemsWishedState(albums.Where(album => !album.IsAllAlbum),
					                            WishInformation.Instance.RetrieveWishedAlbums(), false);

					updateAddedItemsWishedState(albums.Where(album => album.IsAllAlbum),
					                            WishInformation.Instance.RetrieveWishedArtists(), false);
					}

				DataModel.CurrentAlbums = albums;

				// Passing null selects the last selected album if it is still in the list,
				// otherwise the first entry.
				selectArtistAlbum(null);
				}
			}

		/// <summary>
		/// Example: with albumUid null and LastSelectedArtistAlbumUid matching the third entry,
		/// that entry is selected; if no entry matches, index 0 is used. An empty list returns
		/// before any selection or refresh.
		/// </summary>
		private void selectArtistAlbum(string albumUid)
			{
			if (DataModel.CurrentAlbums.Count == 0)
				{
				return;
				}

			if (string.IsNullOrEmpty(albumUid))
				{
				albumUid = DataModel.LastSelectedArtistAlbumUid;
				}

			SearchAlbumData album = DataModel.CurrentAlbums.FirstOrDefault(item => albumUid == item.ItemUid) ?? DataModel.CurrentAlbums[0];
			DataModel.CurrentSelectedAlbum = album;

			refreshCurrentAlbumTracks();
			}

		#endregion // AlbumBrowser

		#endregion // SelectListItems
		#region SearchResults

		/// <summary>
		/// Only results with an empty album are looked up, by artist and title, and a failed lookup
		/// leaves the item untouched. The lookups run synchronously, one per missing album.
		/// </summary>
		public void patchAlbumInformation(IList<SearchResultData> searchResults)
         {
         foreach (SearchResultData resultData in searchResults)
            {
            if (!string.IsNullOrEmpty(resultData.Album))
               {
               continue;
               }

            Album mbAlbum = ArtistBrowserAPI.getAlbumOfTrack(resultData.Artist, resultData.Title, null);
            if (mbAlbum == null)
               {
               continue;
               }

            resultData.Album = mbAlbum.name;
            resultData.setCoverUrl(mbAlbum.coverUrl);
            resultData.Year = Convert.ToInt32(mbAlbum.year);
            }
         }

      #endregion // SearchResults
      #region Wishes

      /// <summary>
      /// A linear scan using isSameWish. A null item or a null list yields false.
      /// </summary>
      private static bool isWishItemInWishesList(BaseWish item, IEnumerable<BaseWish> wishes)
         {
         if (item != null && wishes != null)
            {
            foreach (BaseWish wishItem in wishes)
               {
               if (item.isSameWish(wishItem))
                  {
                  return true;
                  }
               }
            }

         return false;
         }

      /// <summary>
      /// Sets the wished flag on every item that matches any added wish. With unWishAllOthers true
      /// the other items are cleared; otherwise they are left unchanged. Null inputs do nothing,
      /// and every call in this class passes false.
      /// </summary>
      public static void updateAddedItemsWishedState(IEnumerable<IWishableItem> searchItems, IEnumerable<BaseWish> addedWishes, bool unWishAllOthers)
         {
         if (searchItems != null && addedWishes != null)
            {
            foreach (IWishableItem wishableItem in searchItems)
               {
               if (isWishItemInWishesList(wishableItem.getWishItem(), addedWishes))
                  {
                  wishableItem.setWished(true);
                  }
               else if (unWishAllOthers)
                  {
                  wishableItem.setWished(false);
                  }
               }
            }
         }

      /// <summary>
      /// Clears the flag only on items that are currently wished and match a removed wish. isWished
      /// is checked first, so unwished items skip the list scan.
      /// </summary>
      protected static void updateRemovedItemsWishedState(IEnumerable<IWishableItem> searchItems, IEnumerable<BaseWish> removedWishes)
         {
         if (searchItems != null && removedWishes != null)
            {
            foreach (var wishableItem in searchItems)
               {
               if (wishableItem.isWished() && isWishItemInWishesList(wishableItem.getWishItem(), removedWishes))
                  {
                  wishableItem.setWished(false);
                  }
               }
            }
         }

		#region IWishlistChangedListener

		/// <summary>
		/// Wishlist events are converted to BaseWish and routed to the same update paths used by
		/// the rest of the class.
		/// </summary>
		void IWishlistChangedListener.onWishesAdded(IEnumerable<WishItem> addedWishes)
			{
			updateAddedWishes(addedWishes.Select(item => item.convert2BaseWish()));
			}

		void IWishlistChangedListener.onWishesRemoved(IEnumerable<WishItem> removedWishes)
			{
			updateRemovedWishes(removedWishes.Select(item => item.convert2BaseWish()));
			}

		#endregion // IWishlistChangedListener

		/// <summary>
		/// Compares the wish against the wished list of its own kind. A wish of any other type, or
		/// null, counts as not wished.
		/// </summary>
		private bool isItemWished(BaseWish item)
         {
         if (item is ArtistWish)
            {
            return isWishItemInWishesList(item, WishInformation.Instance.RetrieveWishedArtists());
            }
         else if (item is AlbumWish)
            {
            return isWishItemInWishesList(item, WishInformation.Instance.RetrieveWishedAlbums());
            }
         else if (item is TrackWish)
            {
            return isWishItemInWishesList(item, WishInformation.Instance.RetrieveWishedTracks());
            }
         else
            {
            return false;
            }
         }

      /// <summary>
      /// Handed to the search controller at initialization so that items are flagged as they are
      /// added.
      /// </summary>
      public void updateItemWishedState(IWishableItem item)
         {
         item.setWished(isItemWished(item.getWishItem()));
         }

      /// <summary>
      /// Each kind of wish is matched only against shown items of the same kind; for example, an
      /// AlbumWish never flags an artist entry.
      /// </summary>
      public void updateAddedWishes(IEnumerable<BaseWish> addedWishes)
         {
         if (addedWishes != null)
            {
            updateAddedItemsWishedState(DataModel.getAllWishableArtists(), addedWishes.Where(item => item is ArtistWish), false);
            updateAddedItemsWishedState(DataModel.getAllWishableAlbums(), addedWishes.Where(item => item is AlbumWish), false);
            updateAddedItemsWishedState(DataModel.getAllWishableTracks(), addedWishes.Where(item => item is TrackWish), false);
            }
         }

      public void updateRemovedWishes(IEnumerable<BaseWish> removedWishes)
         {
         if (removedWishes != null)
            {
            updateRemovedItemsWishedState(DataModel.getAllWishableArtists(), removedWishes.Where(item => item is ArtistWish));
            updateRemovedItemsWishedState(DataModel.getAllWishableAlbums(), removedWishes.Where(item => item is AlbumWish));
            updateRemovedItemsWishedState(DataModel.getAllWishableTracks(), removedWishes.Where(item => item is TrackWish));
            }
         }

      /// <summary>
      /// Updates the item's flag first, then hands a one-element list to the global wish handler.
      /// Nothing happens if the item or the handler is null.
      /// </summary>
      public void setItemWishedState(IWishableItem wishableItem, bool makeWish)
         {
         if (wishableItem != null && BaseWish.wishOperationHandler != null)
            {
            List<BaseWish> wishableList = new List<BaseWish>();
            wishableList.Add(wishableItem.getWishItem());

            wishableItem.setWished(makeWish);
            BaseWish.wishOperationHandler(wishableList, makeWish ? WishOperation.AddWish : WishOperation.RemoveWish);
            }
         }

      #endregion // Wishes
		#region MainMenu

		/// <summary>
		/// Applies the proposal's concept when it has one, then reapplies the selection only when
		/// the data model reports a change or forceUpdate is set. Returns the result of
		/// applyMainItemSelectionInCurrentTab, or false.
		/// </summary>
		public bool selectMainItemInCurrentTab(ArtistBrowser.SearchProposalItem item, bool forceUpdate = false)
			{
			// Change TormeraConcept

			TormeraConcept concept = item.getTormeraConcept();
			if (concept != null)
				{
				TormeraConcept.setNewTormeraConcept(concept);
				}

			// new selection of MainItem

			if (DataModel.changeMainItemSelection(item) || forceUpdate)
				{
				return applyMainItemSelectionInCurrentTab();
				}

			return false;
			}

		/// <summary>
		/// Dispatches on the selected tab. Search starts a search. MusicZoom marks the item on the
		/// map and searches only for artist or artist-track proposals. TopSongs and TopArtists
		/// start their background fetches. News stops the search with cancellation and loads link
		/// data. Any other tab returns false.
		/// </summary>
		public bool applyMainItemSelectionInCurrentTab()
			{
			DataModel.ShowResultList = true;

			switch (DataModel.SelectedTab)
				{
				case SearchTabType.Search:
					{
					searchNewProposal(DataModel.MainItemSelection, null);
					return true;
					}

				case SearchTabType.MusicZoom:
					{
					DataModel.MusicUniverseDataModel.selectItemOnMap(DataModel.MainItemSelection);

					if (DataModel.MainItemSelection is ArtistBrowser.ArtistProposal
							|| DataModel.MainItemSelection is ArtistBrowser.ArtistTrackProposal)
						{
						searchNewProposal(DataModel.MainItemSelection, null);
						return true;
						}
					return false;
					}

				case SearchTabType.TopSongs:
					{
					refreshTopSongsTabCompilations();
					return true;
					}

				case SearchTabType.TopArtists:
					{
					performTopArtistsUpdateAsync();
					return true;
					}

				case SearchTabType.News:
					{
					StopSearch(anotherSearchIsStarted: false);
					return refreshNewsData(DataModel.MainItemSelection);
					}
				}

			return false;
			}

		/// <summary>
		/// The MusicZoom tab uses its own proposal delegate. The other tabs query the artist
		/// browser for several proposal kinds, and add special proposals only on the TopArtists and
		/// TopSongs tabs.
		/// </summary>
		public SearchProposalResults getCustomSearchProposalResults(string prefixString, int limit)
			{
			if (DataModel.IsMusicZoomTabSelected)
				{
				return DataModel.MusicUniverseDataModel.SearchDataModel.SearchProposalDelegate(prefixString, limit);
				}
			else
				{
				Proposals selectProposals = Proposals.Artists // keep this seperate for better results
				                            | Proposals.ArtistTracks | Proposals.TracksForAnyArtist
				                            | Proposals.Compilations | Proposals.Stations | Proposals.Genre;

				bool getSpecialProposals = DataModel.IsTopArtistsTabSelected || DataModel.IsTopSongsTabSelected;

				return ArtistBrowserAPI.getProposalsByName(prefixString, limit, selectProposals, getSpecialProposals);
				}
			}

		#region TopArtists

		/// <summary>
		/// If the history item's proposal changes the main selection, the tracks are cleared, its
		/// artist is remembered and the top artists reload. Otherwise that artist is selected
		/// directly from the list already shown.
		/// </summary>
		public void applyHistoryItemInTopArtists(SearchHistoryItem_TopArtists historyItem)
			{
			SearchProposalItem proposal = historyItem.MainProposalItem;

			// Change TormeraConcept

			TormeraConcept concept = proposal.getTormeraConcept();
			if (concept != null)
				{
				TormeraConcept.setNewTormeraConcept(concept);
				}

			if (DataModel.changeMainItemSelection(proposal))
				{
				DataModel.TracksAndSearchResults.Clear();
				// Stored before the fetch so that updateTopArtistsCollection can reselect this
				// artist once the new list arrives.
				DataModel.LastSelectedTopArtistUid = historyItem.SelectedArtist?.ArtistUid;
				performTopArtistsUpdateAsync();
				}
			else
				{
				selectSearchArtistInTopArtists(historyItem.SelectedArtist?.ArtistUid);
				}
			}

		/// <summary>
		/// The current selection is captured as the worker argument, so the worker uses a fixed
		/// proposal even if the selection changes later.
		/// </summary>
		private void performTopArtistsUpdateAsync()
			{
			workerTopArtistsGenres?.CancelAsync();
			workerTopArtistsGenres = new System.ComponentModel.BackgroundWorker();
			workerTopArtistsGenres.DoWork += new System.ComponentModel.DoWorkEventHandler(fetchTopArtistsAsync);

			workerTopArtistsGenres.WorkerSupportsCancellation = true;
			workerTopArtistsGenres.RunWorkerAsync(DataModel.MainItemSelection);
			}

		/// <summary>
		/// Worker-thread fetch. Genre, favorites and chart proposals load the artists of that genre
		/// or list, MyMusic builds GUI data from the local organizer's artist names, and every
		/// other proposal type loads similar artists. The UI update runs only if the proposal is
		/// still the main selection.
		/// </summary>
		private void fetchTopArtistsAsync(object sender, System.ComponentModel.DoWorkEventArgs e)
			{
			var proposal = e.Argument as ArtistBrowser.SearchProposalItem;
			List<SearchArtistGUIData> guiArtists = null;
			List<NewArtistBrowser.ArtistData> topArtists = new List<NewArtistBrowser.ArtistData>();

			switch (proposal.SearchProposalType)
				{
				case ArtistBrowser.SearchProposals.Genre:
				case ArtistBrowser.SearchProposals.FavList:
				case ArtistBrowser.SearchProposals.TopCharts:
					{
					topArtists = NewArtistBrowser.ArtistsDataProvider.InstanceUsedByAllOthersExceptMO.getArtistsOfGenreOrFavlist(proposal.getMainItemUid());
					break;
					}

				case ArtistBrowser.SearchProposals.MyMusic:
					{
					// The names are read and copied into moArtistNames under the lock, so
					// MO_CollectionsChanged always compares against a complete list.
					List<string> artistNames;
					lock (moArtistNames)
						{
						artistNames = MOP.MoTabHolder.MusicOrganizerManaged.getMusicArtists();
						moArtistNames.Clear();
						moArtistNames.AddRange(artistNames);
						}

					guiArtists = MOP.MoArtistDataProvider.Instance.getArtistDatasByName_Synch(artistNames).Select(p => new SearchArtistGUIData(p.Value)).ToList();
					break;
					}

				default:
					{
					var isArtistProposal = (proposal is ArtistBrowser.ArtistProposal);
					topArtists = NewArtistBrowser.ArtistsDataProvider.InstanceUsedByAllOthersExceptMO.getSimilarArtistsFromServer(proposal.getMainItemUid(), NewArtistBrowser.ArtistBrowserZoomLevel.Middle, isArtist: isArtistProposal).Select(similarArtist => similarArtist.Data).ToList();
					break;
					}
				}

			// Only the MyMusic branch fills guiArtists directly; the artist data from the other
			// branches is mapped here.
			if (guiArtists == null)
            {
					guiArtists = topArtists.Select(item => new SearchArtistGUIData(item)).ToList();
					}

			BelsaTra.Utils.UIDispatcher.BeginInvoke(new System.Action(() => { if (proposal == DataModel.MainItemSelection) updateTopArtistsCollection(guiArtists); }));
			}

		/// <summary>
		/// On the TopArtists tab with own artists, the list reloads only when the artist names
		/// differ. In every other case, the current search is forced to rerun when either device
		/// text has changed since it was last seen.
		/// </summary>
		private void MO_CollectionsChanged(object sender, System.EventArgs e)
			{
			if (this.DataModel.IsTopArtistsTabSelected && DataModel.MainItemSelection.IsOwnArtists)
				{
				var artists = MOP.MoTabHolder.MusicOrganizerManaged.getMusicArtists();

				bool different;
				lock (moArtistNames)
					{
					// Both sequences are sorted before comparing, so the same names in a different
					// order count as unchanged.
					different = !artists.OrderBy(a => a).SequenceEqual(moArtistNames.OrderBy(a => a));
					}

				if (different)
					performTopArtistsUpdateAsync();
				}
			else
				{
				MOP.MoTabViewModel moModel = MOP.MoTabHolder.MoTabBusinessLogic?.getViewModel();

				string newFirstDeviceText = moModel.FirstDevice?.Text;
				string newSecondDeviceText = moModel.SecondDevice?.Text;

				if (this.lastFirstDeviceText != newFirstDeviceText || this.lastSecondDeviceText != newSecondDeviceText)
					{
					this.lastFirstDeviceText = newFirstDeviceText;
					this.lastSecondDeviceText = newSecondDeviceText;
					searchNewProposal(DataModel.CurrentSearchProposal, null, forceNewSearchOnSameSearchProposal: true);
					}
				}
			}

		/// <summary>
		/// Keeps the remembered artist if it is in the new list, otherwise falls back to the first
		/// artist. With an empty list the fallback is null, and no artist is selected.
		/// </summary>
		private void updateTopArtistsCollection(List<SearchArtistGUIData> artists)
			{
			string topArtistUid = DataModel.LastSelectedTopArtistUid;

			DataModel.setTopArtistsCollection(artists);

			if (string.IsNullOrEmpty(topArtistUid) || !DataModel.lookUpArtistInTopArtistsCollection(topArtistUid))
				{
				topArtistUid = DataModel.getFirstTopArtist()?.getArtistData().ArtistUID;
				}

			selectSearchArtistInTopArtists(topArtistUid);

			// Wished artist flags are applied to the whole new collection.
			updateAddedItemsWishedState(DataModel.getTopArtistsCollection(), WishInformation.Instance.RetrieveWishedArtists(), false);
			}

		/// <summary>
		/// Searches the own-artists or the top-artists list, depending on the main item, and
		/// assigns the match to the matching selected property. A match starts a search for that
		/// artist. A non-empty uid with no match sets that property to null, and a null or empty
		/// uid changes nothing.
		/// </summary>
		private void selectSearchArtistInTopArtists(string artistUid)
			{
			SearchArtistGUIData selectedArtist = null;
			if (!String.IsNullOrEmpty(artistUid))
				{
            	if (DataModel.MainItemSelection.IsOwnArtists)
            		{
	                selectedArtist = DataModel.SelectedOwnArtist = DataModel.Own_Artists.FirstOrDefault(item => artistUid == item.getArtistData().ArtistUID);
            		}
            	else
            		{
	                selectedArtist = DataModel.SelectedTopArtist = DataModel.Top_Artists.FirstOrDefault(item => artistUid == item.getArtistData().ArtistUID);
            		}
				}

			if (selectedArtist != null)
				{
				ArtistBrowser.ArtistProposal artist = new ArtistBrowser.ArtistProposal(selectedArtist.getArtistData());
				searchNewProposal(artist, null);
				}
			}

		#endregion // TopArtists

		/// <summary>
		/// Reacts only to changes of the active favorites list while the music tab shows the
		/// favorites proposal. The reselection is posted to the UI dispatcher.
		/// </summary>
		private void FavoritesDataModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
			if (e.PropertyName == nameof(FavoritesDataModel.ActiveList) && MainWndStatus.Instance.IsCurrentTabView_Music && DataModel.MainItemSelection is ArtistBrowser.SpecialProposal_FavList)
				{
				BelsaTra.Utils.UIDispatcher.BeginInvoke(new Action(() => selectFavlistItemInCurrentTab()));
				}
			}

		#region TopSongs

		/// <summary>
		/// Switches to the TopSongs tab and remembers the compilation so that
		/// selectCompilationInTopSongs picks it after the reload. The selection is applied even if
		/// unchanged.
		/// </summary>
		public void SelectCompilationInTopSongs(ArtistBrowser.CompilationProposal compilationProposal)
			{
			DataModel.IsTopSongsTabSelected = true;
			DataModel.LastSelectedCompilationUid = compilationProposal.CompilationUid;
			selectMainItemInCurrentTab(compilationProposal, true);
			}

		#endregion // TopSongs
		#endregion // MainMenu
		#region Dropdown Menu

		private void onProposalsBrowsingItemSelected(ArtistBrowser.SearchProposalItem item, ContextMenu_StaysOpen menu)
			{
			menu.closeContextMenu();
			selectMainItemInCurrentTab(item, false);
			}

		private TextBlock makeMenuItemHeader(string header)
			{
			return new TextBlock()
				{
				Text = header,
				FontWeight = FontWeights.Regular,
				FontSize = SEARCH_PROPOSAL_DROPDOWN_MAIN_ITEM_FONT_SIZE
				};
			}

		// may only return new instances on each call (usage may differ)
		public ContextMenu_StaysOpen createProposalsBrowsingUserControl()
			{
			// Builds a new two-column menu on each call: favorites, charts and my-music entries
			// unless IsTormeraUniverse is set, then a disabled Genres heading and the genre tree.
			ContextMenu_StaysOpen searchMusicDropDownMenu = new ContextMenu_StaysOpen();

			searchMusicDropDownMenu.SetResourceReference(ContextMenu_StaysOpen.StyleProperty, "WrappingContextMenuWithTwoColumns");

#region Favs - MyMusic
			if (!TormeraInfo.Instance.IsTormeraUniverse)
				{
				var favMenuItem = new BelsaTra.RSControls.SearchProposalDropdownMenuItem();
				// The header text is bound to the active favorites list name, so it follows list
				// changes without rebuilding the menu.
				favMenuItem.Header = makeMenuItemHeader("");
            ((TextBlock) favMenuItem.Header).SetBinding(TextBlock.TextProperty,
                 new Binding("ActiveList.Name") { Source = FavoritesDataModel.Instance });
				favMenuItem.Click += (object sender, RoutedEventArgs e) => { onProposalsBrowsingItemSelected(new ArtistBrowser.SpecialProposal_FavList(), searchMusicDropDownMenu); 
            };
				favMenuItem.Width = SEARCH_PROPOSAL_DROPDOWN_WIDTH;

				favMenuItem.IsFavoriteItem = true;
            favMenuItem.SetBinding(BelsaTra.RSControls.SearchProposalDropdownMenuItem.FavoriteIconColorIndexProperty,
                 new Binding("ActiveList.ColorIndex") { Source = FavoritesDataModel.Instance });
            favMenuItem.SetBinding(BelsaTra.RSControls.SearchProposalDropdownMenuItem.IsFavoriteItemSelectedProperty, 
					new Binding(nameof(SearchMusicDataModel.IsMainItem_FavList)) { Source = DataModel });
				SearchStyleItemDataModel styleVM = SearchStyleItemDataModel.Instance;
				styleVM.SearchMusicDataModel = DataModel;  // link that VM to our datamodel
            favMenuItem.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(SearchStyleItemDataModel.StyleCollection)) { Source = styleVM });
				favMenuItem.ItemContainerStyle = BelsaTra.Utils.GUIUtils.GetResource("FavItemStyle", null) as Style;
				favMenuItem.ItemTemplate = BelsaTra.Utils.GUIUtils.GetResource("FavItemDataTemplate", null) as DataTemplate;

				searchMusicDropDownMenu.Items.Add(favMenuItem);

				var chartsMenuItem = new BelsaTra.RSControls.SearchProposalDropdownMenuItem();
				chartsMenuItem.Header = makeMenuItemHeader(BelsaTra.Utils.GUIUtils.GetStringResource("Search_GenreMenuItem_TopCharts"));
				chartsMenuItem.Icon = new Image { Source = BelsaTra.Utils.GUIUtils.GetResource("ic_artistBrowser_topcharts", null) as BitmapImage };
				chartsMenuItem.Click += (object sender, RoutedEventArgs e) => { onProposalsBrowsingItemSelected(new ArtistBrowser.SpecialProposal_TopCharts(), searchMusicDropDownMenu); };
				chartsMenuItem.Width = SEARCH_PROPOSAL_DROPDOWN_WIDTH;

				searchMusicDropDownMenu.Items.Add(chartsMenuItem);

				var mymusicMenuItem = new BelsaTra.RSControls.SearchProposalDropdownMenuItem();
				mymusicMenuItem.Header = makeMenuItemHeader(BelsaTra.Utils.GUIUtils.GetStringResource("Search_GenreMenuItem_MyMusic"));
				mymusicMenuItem.Icon = new Image { Source = BelsaTra.Utils.GUIUtils.GetResource("ic_tab_media_music", null) as BitmapImage };
				mymusicMenuItem.Click += (object sender, RoutedEventArgs e) => { onProposalsBrowsingItemSelected(new ArtistBrowser.SpecialProposal_MyMusic(), searchMusicDropDownMenu); };
				mymusicMenuItem.Width = SEARCH_PROPOSAL_DROPDOWN_WIDTH;

				searchMusicDropDownMenu.Items.Add(mymusicMenuItem);

				searchMusicDropDownMenu.Items.Add(new Separator { Width = SEARCH_PROPOSAL_DROPDOWN_WIDTH });
				}
#endregion // Favs - MyMusic

#region Genres

			var genresDesignationMenuItem = new BelsaTra.RSControls.SearchProposalDropdownMenuItem();

			TextBlock genresDesignation = new TextBlock();
			genresDesignation.Text = "Genres";
			genresDesignation.Style = BelsaTra.Utils.GUIUtils.GetResource("Style_TextBlock_HeadLineSorting_Dropdown", null) as Style;
			genresDesignationMenuItem.Header = genresDesignation;
			genresDesignationMenuItem.IsEnabled = false;
			genresDesignationMenuItem.Width = SEARCH_PROPOSAL_DROPDOWN_WIDTH;

			searchMusicDropDownMenu.Items.Add(genresDesignationMenuItem);

			var genres = NewArtistBrowser.ArtistsDataProvider.getAllGenresAndSuperGenres();

			string currentMajorGenre = string.Empty;
			BelsaTra.RSControls.SearchProposalDropdownMenuItem majorGenreMenuItem = null;
			foreach (var genre in genres)
				{
				if (genre.GenreDisplayName.Equals("Charts"))
					{
					continue;
					}

				// Each click handler below captures genreItem from its own iteration.
				var genreItem = genre;

#region Item
				var item = new BelsaTra.RSControls.SearchProposalDropdownMenuItem();
				item.Header = genreItem.GenreDisplayName;

				// A genre with no major genre becomes a top-level item and ends the current group,
				// so the next grouped genre opens a new submenu.
				if (string.IsNullOrEmpty(genreItem.MajorGenre))
					{
					majorGenreMenuItem = null;
					currentMajorGenre = string.Empty;

					item.Click += (object o, RoutedEventArgs e) => onProposalsBrowsingItemSelected(new ArtistBrowser.GenreProposal(genreItem.GenreUID, genreItem.GenreDisplayName, genreItem.GenreDisplayImageUrl),
					                                                                               searchMusicDropDownMenu);
					searchMusicDropDownMenu.Items.Add(item);
					continue;
					}
#endregion

				// Consecutive genres with the same MajorGenre share one submenu, and any change of
				// MajorGenre opens a new one.
				if (majorGenreMenuItem == null || !currentMajorGenre.Equals(genreItem.MajorGenre))
					{
					majorGenreMenuItem = new BelsaTra.RSControls.SearchProposalDropdownMenuItem();
					majorGenreMenuItem.Width = GENRES_ITEM_WIDTH;

					searchMusicDropDownMenu.Items.Add(majorGenreMenuItem);
					majorGenreMenuItem.Header = currentMajorGenre = genreItem.MajorGenre;
					}

				// A regular genre becomes a child of the submenu, and its click sets Handled so
				// the parent submenu's own click handler does not also run. A super genre instead
				// makes the submenu itself clickable and gives it the genre image.
				if (!genreItem.IsSuperGenre)
					{
					item.Click += (object o, RoutedEventArgs e) =>
					              {
						              onProposalsBrowsingItemSelected(new ArtistBrowser.GenreProposal(genreItem.GenreUID, genreItem.GenreDisplayName, genreItem.GenreDisplayImageUrl),
						                                              searchMusicDropDownMenu);
						              e.Handled = true;
						              };
					majorGenreMenuItem.Items.Add(item);
					item.Icon = new Image();
					}
				else
					{
					majorGenreMenuItem.Click += (object o, RoutedEventArgs e) => onProposalsBrowsingItemSelected(new ArtistBrowser.GenreProposal(genreItem.GenreUID,
					                                                                                                                              genreItem.GenreDisplayName,
					                                                                                                                              genreItem.GenreDisplayImageUrl),
					                                                                                             searchMusicDropDownMenu);
					majorGenreMenuItem.Icon = new Image { Source = new BitmapImage(new Uri(genreItem.GenreDisplayImageUrl)) };
					}
				}

			#endregion // Genres

			return searchMusicDropDownMenu;
			}

#endregion // DropdownMenu
#endregion // GUI Content

		#region TopSongs

		/// <summary>
		/// Clears the tracks first, then reloads the compilations in the background.
		/// </summary>
		public void refreshTopSongsTabCompilations()
			{
			DataModel.TracksAndSearchResults.Clear();
			refreshCurrentCompilationsAsync();
			}

		/// <summary>
		/// Uses the same replace-and-cancel worker pattern. The selection and the recentness are
		/// passed as a tuple, so the worker uses the values from the time of the call.
		/// </summary>
		private void refreshCurrentCompilationsAsync()
			{
			if (workerCompilations != null)
				{
				workerCompilations.CancelAsync();
				}

			workerCompilations = new System.ComponentModel.BackgroundWorker();

			workerCompilations.DoWork += new System.ComponentModel.DoWorkEventHandler(fetchCompilationsAsync);

			workerCompilations.WorkerSupportsCancellation = true;
			workerCompilations.RunWorkerAsync(new Tuple<ArtistBrowser.SearchProposalItem, TimePeriodOrRecentness>(DataModel.MainItemSelection, DataModel.getCurrentTimePeriodOrRecentness()));
			}

		/// <summary>
		/// Picks the compilation query by proposal type: charts, genre or favorites, or similar
		/// compilations for artist, track, compilation and artist-track proposals. Any other type
		/// leaves the result null, so only the top-picks item can appear.
		/// </summary>
		private void fetchCompilationsAsync(object sender, System.ComponentModel.DoWorkEventArgs e)
			{
			var mainItem = (e.Argument as Tuple<ArtistBrowser.SearchProposalItem, TimePeriodOrRecentness>).Item1;
			TimePeriodOrRecentness recentness = (e.Argument as Tuple<ArtistBrowser.SearchProposalItem, TimePeriodOrRecentness>).Item2;
			CompilationResultSet result = null;

			switch (mainItem.SearchProposalType)
				{
				case ArtistBrowser.SearchProposals.TopCharts:
					{
					result = ArtistBrowserAPI.getCompilations(recentness);
					// For charts, the year and month taken from each compilation title are set on
					// the data model on the UI thread. With several charts, the last one set
					// remains.
					BelsaTra.Utils.UIDispatcher.BeginInvoke(new System.Action(() =>
					                                                                {
						                                                                if (result != null)
							                                                                {
							                                                                foreach (var chart in result.data)
								                                                                {
								                                                                DataModel.setCurrentChartMonth(CompilationGuiItem.ExtractYearMonthFromTitle(chart.compilation));
									                                                                }
							                                                                }
					                                                                }));
						break;
					}

				case ArtistBrowser.SearchProposals.Genre:
				case ArtistBrowser.SearchProposals.FavList:
					{
					result = ArtistBrowserAPI.getGenreCompilations(mainItem.getMainItemUid(), recentness);
					break;
					}

				case ArtistBrowser.SearchProposals.Artist:
				case ArtistBrowser.SearchProposals.Track:
				case ArtistBrowser.SearchProposals.Compilation:
				case ArtistBrowser.SearchProposals.ArtistTrack:
					{
					result = ArtistBrowserAPI.getSimilarCompilations(mainItem.getMainItemUid(), recentness);
					break;
					}
				}

			BelsaTra.Utils.UIDispatcher.BeginInvoke(new System.Action(() => updateCompilations(result, mainItem)));
			}

		/// <summary>
		/// Builds the list from the proposal's top-picks item when it has one, appends one GUI item
		/// per compilation, applies wished artist and album flags, then selects a compilation.
		/// </summary>
		private void updateCompilations(CompilationResultSet compilationsResult, ArtistBrowser.SearchProposalItem mainItem)
			{
			if (mainItem != DataModel.MainItemSelection)
				{
				// outdated search was answered
				return;
				}

			var searchResult = new System.Collections.Generic.List<CompilationGuiItemData>();

			CompilationGuiItemData topPicksItem = mainItem.getTopPicksItem();
			if (topPicksItem != null) searchResult.Add(topPicksItem);

			if (compilationsResult != null && compilationsResult.data != null)
				{
				searchResult.AddRange(compilationsResult.data.Select(item => new CompilationGuiItemData(item, DataModel.IsMainItem_TopCharts)));
				}

			updateAddedItemsWishedState(searchResult, WishInformation.Instance.RetrieveWishedArtists_and_Albums(), false);

			DataModel.CurrentCompilations = searchResult; 
			selectCompilationInTopSongs(null);
			}

		/// <summary>
		/// Uses the same fallback as selectArtistAlbum: the given uid, else the last selected uid,
		/// else index 0. The search is forced, so reselecting the same compilation still reloads
		/// its tracks.
		/// </summary>
		private void selectCompilationInTopSongs(string compilationUid)
			{
			if (DataModel.CurrentCompilations.Count == 0)
				{
				return;
				}

			if (string.IsNullOrEmpty(compilationUid))
				{
				compilationUid = DataModel.LastSelectedCompilationUid;
				}

			CompilationGuiItemData selectedCompilation = DataModel.CurrentCompilations.FirstOrDefault(item => compilationUid == item.ItemUid) ?? DataModel.CurrentCompilations[0];
			searchNewProposal(selectedCompilation.getProposal(), null, forceNewSearchOnSameSearchProposal: true);

			DataModel.CurrentSelectedCompilation = selectedCompilation;
			}

		/// <summary>
		/// Returns whether the option changed. Compilations reload only when it changed and the
		/// caller asked for a reload.
		/// </summary>
		public bool updateRecentnessOption(RecentnessOptionMenuItem opt, bool updateCompilationsOnChange)
			{
			bool changed = DataModel.updateCurrentRecentnessOption(opt);

			if (changed && updateCompilationsOnChange)
				{
				refreshTopSongsTabCompilations();
				}

			return changed;
			}
		#endregion // TopSongs
		#region News

		/// <summary>
		/// Looks up a pair of link URLs for artist, artist-track or station proposals, and stores
		/// the pair's Key and Value in the two URL properties. Any other proposal type, or no data,
		/// clears both properties to empty and returns false, which
		/// applyMainItemSelectionInCurrentTab passes on.
		/// </summary>
		public bool refreshNewsData(ArtistBrowser.SearchProposalItem item)
			{
			KeyValuePair<string, string>? twitterAndFacebook = null;
			if (item is ArtistBrowser.ArtistProposal)
				{
				twitterAndFacebook = StaticInfoAPI.GetArtistTwitterAndFacebook((item as ArtistBrowser.ArtistProposal).ArtistUid);
				}
			else if (item is ArtistBrowser.ArtistTrackProposal)
				{
				twitterAndFacebook = StaticInfoAPI.GetArtistTwitterAndFacebook((item as ArtistBrowser.ArtistTrackProposal).ArtistUid);
				}
			else if (item is ArtistBrowser.RadioStationProposal)
				{
				twitterAndFacebook = StaticInfoAPI.GetStreamTwitterAndFacebook((item as ArtistBrowser.RadioStationProposal).StreamUId);
				}

			if (twitterAndFacebook.HasValue)
				{
				DataModel.CurrentArtist_TwitterUrl = twitterAndFacebook.Value.Key;
				DataModel.CurrentArtist_FacebookUrl = twitterAndFacebook.Value.Value;
				return true;
				}
			else
				{
				DataModel.CurrentArtist_TwitterUrl = String.Empty;
				DataModel.CurrentArtist_FacebookUrl = String.Empty;
				return false;
				}
			}
		#endregion // News
		}
	}
