/*
 * Holds the bindable state behind the music search view: selected tab, main item, current search
 * proposal, view modes, artist, album and result collections, recentness options, search-running
 * flags and a bounded search history. Setters go through SetAndNotify and, when it reports a
 * change, notify the computed properties that depend on them and write some choices back to
 * CSearchMusicConfig. initSearchMusicDataModel creates MusicUniverseDataModel and Filter, which
 * stay null until it runs, and loads the config defaults. Changing the main item, the tab or the
 * search proposal pushes a snapshot of the previous state into the history list and builds a new
 * snapshot. The search-running flags change under a lock, and only for calls whose log id matches
 * SearchLogId.
 */
using IxroVex;
using IxroVex.TormeraServerAPI;
using log4net;
using ManagedConfig;
using ManagedInterfaces;
using NewArtistBrowser;
using BelsaTra.ArtistBrowser;
using BelsaTra.Core.Models;
using BelsaTra.Data;
using BelsaTra.Events;
using BelsaTra.Types;
using BelsaTra.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Media.Imaging;
using Wishlist;

namespace SearchMusic
{
  /// <summary>
  /// Change notification comes from BindableObject. Several setters run follow-up work, such as
  /// config write-back, only when SetAndNotify returns true. Computed properties are refreshed
  /// through explicit Notify calls by name, so a new computed property must be added to the Notify
  /// lists of the properties it reads.
  /// </summary>
  public abstract class SearchMusicDataModel : BindableObject
  {
    private bool isSmallWidthMode;
    
    /// <summary>
    /// Does no setup; MusicUniverseDataModel and Filter remain null until initSearchMusicDataModel
    /// is called.
    /// </summary>
    protected SearchMusicDataModel()
    {
    }

    /// <summary>
    /// Loads startup state from CSearchMusicConfig. Autoplay, best-only and sort method are written
    /// straight to their fields, so they raise no notification and no config write-back.
    /// SearchMediaType and RecordChoice go through their setters, which notify on a change and
    /// store the value back to config. A stored hit-order flag maps to byPopularity, and anything
    /// else maps to byTitleAZ.
    /// </summary>
    public void initSearchMusicDataModel()
    {
      MusicUniverseDataModel = new MusicUniverseDataModel();

      isRankedViewAutoplayEnabled = CSearchMusicConfig.Instance.IsRankedViewAutoplayEnabled;
      topSongs_InitiallyShowBestResults = CSearchMusicConfig.Instance.IsBestOnly;
      currentSearchResultsSortMethod = CSearchMusicConfig.Instance.IsHitOrder ? SearchResultsSortMethod.byPopularity : SearchResultsSortMethod.byTitleAZ;
      // A Karaoke filter stored in config is rewritten to Audio before it is read, so Karaoke is
      // never restored at startup.
      if (CSearchMusicConfig.Instance.MusicClipsTypeFilter == (int)MediaTypes.Karaoke)
        CSearchMusicConfig.Instance.MusicClipsTypeFilter = (int)MediaTypes.Audio;
      // SafeCast is given Audio and None as fallbacks for the stored integers.
      SearchMediaType = EnumUtil<MediaTypes>.SafeCast(CSearchMusicConfig.Instance.MusicClipsTypeFilter, MediaTypes.Audio);
      RecordChoice = EnumUtil<RecordChoiceType>.SafeCast(CSearchMusicConfig.Instance.RecordChoice, RecordChoiceType.None);

      Filter = new SearchResultFilter();
    }

    /// <summary>
    /// Reads the main window's global tab state, not this model's SelectedTab.
    /// </summary>
    public bool isInSearchTab()
    {
      return MainWndStatus.Instance.IsCurrentTabView_Music_Search;
    }

    // Sub Data Models
    public MusicUniverseDataModel MusicUniverseDataModel { get; private set; }

    /// <summary>
    /// Supplied from outside and read only by getAllWishableArtists; when it is unset, similar
    /// artists contribute nothing.
    /// </summary>
    public Func<IEnumerable<SimilarArtist>> GetSimilarArtistsFunc { private get; set; }

    #region TWITTER AND FACEBOOK URLS
    private string currentArtist_TwitterUrl = string.Empty;
    private string currentArtist_FacebookUrl = string.Empty;

    public string CurrentArtist_TwitterUrl
    {
      get { return currentArtist_TwitterUrl; }
      set { this.SetAndNotify(ref currentArtist_TwitterUrl, value, "CurrentArtist_TwitterUrl"); }
    }

    public string CurrentArtist_FacebookUrl
    {
      get { return currentArtist_FacebookUrl; }
      set { this.SetAndNotify(ref currentArtist_FacebookUrl, value, "CurrentArtist_FacebookUrl"); }
    }
    #endregion

    #region TAB CAPTION
    /// <summary>
    /// Starts at Search. The setter writes each change to config, but initSearchMusicDataModel does
    /// not read it back.
    /// </summary>
    private SearchTabType selectedTab = SearchTabType.Search;

    public SearchTabType SelectedTab
    {
      get { return selectedTab; }
      set
      {
        // On a real change, the tab is persisted, every tab flag and every flag derived from the
        // tab is refreshed, and the main item is revalidated for the new tab. History is not
        // touched here; onTabWasSwitched stores and recreates the main-item snapshot.
        if (this.SetAndNotify(ref selectedTab, value, "SelectedTab"))
        {
          CSearchMusicConfig.Instance.SelectedTabType = (int)value;

          Notify("IsSearchTabSelected");
          Notify("IsTopSongsTabSelected");
          Notify("IsTopArtistsTabSelected");
          Notify("IsMusicZoomTabSelected");
          Notify("IsNewsTabSelected");

          Notify("IsVisualArtistBrowserAllowed");

          Notify("IsCurrentSearchRunForAnArtist");
          Notify("IsRecordingAllowed");
          Notify("IsWishingAllowed");
          notifyArtistsViewsFlags();

          // Runs after the notifications. createCurrentHistoryItem, which onTabWasSwitched uses,
          // returns null while this check leaves the main item invalid.
          checkIfMainItemIsValidForCurrentTab();
        }
      }
    }
    #endregion

    #region MAIN ITEM SELETION
    /// <summary>
    /// Starts on Top Charts with DontCreateHistoryItem set, so the initial state never produces a
    /// history entry.
    /// </summary>
    private SearchProposalItem mainItemSelection = new SpecialProposal_TopCharts() { DontCreateHistoryItem = true };
    /// <summary>
    /// Snapshot of the current main item and tab. It is pushed into history only when the main item
    /// or the tab changes, so the list holds earlier states, not the current one.
    /// </summary>
    private SearchHistoryItem currentMainItemHistoryItem = null;

    private bool isMainItemValidForCurrentTab = true;
    private string invalidMainItemMessage = string.Empty;

    /// <summary>
    /// Callbacks run in registration order after each successful changeMainItemSelection; nothing
    /// removes them.
    /// </summary>
    private List<Action> actionsOnMainItemSelectionChanged = new List<Action>();

    public SearchProposalItem MainItemSelection
    {
      get { return mainItemSelection; }
      private set
      {
        // Order matters here. Validity is rechecked before createCurrentHistoryItem, which returns
        // null for an item that is invalid on this tab, and the old snapshot is stored before it
        // is replaced. Example: moving from a genre to an artist on the Search tab stores the
        // genre snapshot and then builds one for the artist.
        if (this.SetAndNotify(ref mainItemSelection, value, "MainItemSelection", "IsMainItem_FavList", "IsRecentnessOptionVisible"))
        {
          checkIfMainItemIsValidForCurrentTab();
          updateRecentnessOption_DisplayTextAndIcon();

          storeHistoryItem(currentMainItemHistoryItem);
          currentMainItemHistoryItem = createCurrentHistoryItem(false);

          Notify("IsRecordingAllowed");
          Notify("IsWishingAllowed");
        }
      }
    }

    /// <summary>
    /// Drops both snapshots, so the next main-item, tab or proposal change stores nothing for the
    /// state that was current when this ran.
    /// </summary>
    public void resetCurrentHistoryItems()
    {
      currentMainItemHistoryItem = null;
      currentProposalHistoryItem = null;
    }

    public bool IsMainItem_FavList { get { return MainItemSelection is SpecialProposal_FavList; } }
    public bool IsMainItem_TopCharts { get { return MainItemSelection is SpecialProposal_TopCharts; } }

    public bool IsMainItemValidForCurrentTab
    {
      get { return isMainItemValidForCurrentTab; }
      private set { this.SetAndNotify(ref isMainItemValidForCurrentTab, value, "IsMainItemValidForCurrentTab"); }
    }
    public string InvalidMainItemMessage
    {
      get { return invalidMainItemMessage; }
      private set { this.SetAndNotify(ref invalidMainItemMessage, value, "InvalidMainItemMessage"); }
    }

    /// <summary>
    /// Sets InvalidMainItemMessage and IsMainItemValidForCurrentTab. A null message means the item
    /// is valid. Because the resource is cast with as, a missing or non-string resource also yields
    /// null, and the item then counts as valid.
    /// </summary>
    private void checkIfMainItemIsValidForCurrentTab()
    {
      string invalidMessageCandidate = null;

      // The branches are exclusive and the News check comes first. A MyMusic item on the News tab
      // is therefore valid, because only text, artist-and-track and track proposals are rejected
      // there.
      if (SelectedTab == SearchTabType.News)
      {
        switch (MainItemSelection.SearchProposalType)
        {
          case SearchProposals.SearchText:
          case SearchProposals.ArtistAndTrack:
          case SearchProposals.Track:
            invalidMessageCandidate = GUIUtils.GetResource("InvalidItemSelection_TabNews") as string;
            break;
        }
      }
      else if (MainItemSelection.SearchProposalType == SearchProposals.MyMusic)
      {
        // My Music is rejected on the Top Artists and Music Zoom tabs.
        switch (SelectedTab)
        {
          case SearchTabType.TopArtists:
          case SearchTabType.MusicZoom:
            invalidMessageCandidate = GUIUtils.GetResource("InvalidItemSelection") as string;
            break;
        }
      }
      else if (MainItemSelection is GenreProposal)
      {
        // A detail genre is valid only on Music Zoom; other genres pass on every tab.
        if ((MainItemSelection as GenreProposal).IsDetailGenre && SelectedTab != SearchTabType.MusicZoom)
        {
          invalidMessageCandidate = GUIUtils.GetResource("InvalidItemSelection") as string;
        }
      }

      InvalidMainItemMessage = invalidMessageCandidate;
      IsMainItemValidForCurrentTab = String.IsNullOrEmpty(invalidMessageCandidate);
    }

    /// <summary>
    /// Returns false and runs no callbacks when the new item equals the current one by its Equals.
    /// Otherwise the setter stores history and revalidates, the last selected top artist is
    /// forgotten, and the registered callbacks run.
    /// </summary>
    public bool changeMainItemSelection(SearchProposalItem newItem)
    {
      if (MainItemSelection.Equals(newItem))
        return false;

      MainItemSelection = newItem;
      LastSelectedTopArtistUid = null;

      actionsOnMainItemSelectionChanged.ForEach(a => a());

      return true;
    }

    public void addActionOnMainItemChanged(Action action)
    {
      actionsOnMainItemSelectionChanged.Add(action);
    }
    #endregion

    #region IsSearchTabSelected
    /// <summary>
    /// The setter ignores the value, so assigning false also selects the Search tab. The other tab
    /// flags below behave the same way.
    /// </summary>
    public bool IsSearchTabSelected
    {
      get { return SelectedTab == SearchTabType.Search; }
      set { SelectedTab = SearchTabType.Search; }
    }
    #endregion

    #region IsTopSongsTabSelected
    public bool IsTopSongsTabSelected
    {
      get { return SelectedTab == SearchTabType.TopSongs; }
      set { SelectedTab = SearchTabType.TopSongs; }
    }

    List<CompilationGuiItemData> currentCompilations = new List<CompilationGuiItemData>();

    public List<CompilationGuiItemData> CurrentCompilations
    {
      get { return currentCompilations; }
      // Null is ignored, so the list is never null. Replacing the list notifies, but changing its
      // contents does not.
      set { if (value != null) this.SetAndNotify(ref currentCompilations, value, "CurrentCompilations"); }
    }

    CompilationGuiItemData currentSelectedCompilation = null;
    public string LastSelectedCompilationUid { get; set; } = null;

    public CompilationGuiItemData CurrentSelectedCompilation
    {
      get { return currentSelectedCompilation; }
      // Clearing the selection with null keeps LastSelectedCompilationUid, which the Top Songs
      // history snapshot reads.
      set
      {
        this.SetAndNotify(ref currentSelectedCompilation, value, "CurrentSelectedCompilation");
        if (value != null)
        {
          LastSelectedCompilationUid = value.ItemUid;
        }
      }
    }

    #endregion

    #region IsTopArtistsTabSelected
    public bool IsTopArtistsTabSelected
    {
      get { return SelectedTab == SearchTabType.TopArtists; }
      set { SelectedTab = SearchTabType.TopArtists; }
    }

    /// <summary>
    /// Two artist lists, own artists and top artists. MainItemSelection.IsOwnArtists decides which
    /// one the helpers below read and write.
    /// </summary>
    List<SearchArtistGUIData> top_Artists = new List<SearchArtistGUIData>();
    SearchArtistGUIData selectedTopArtist = null;
    List<SearchArtistGUIData> ownArtists = new List<SearchArtistGUIData>();
    SearchArtistGUIData selectedOwnArtist = null;

    public List<SearchArtistGUIData> Top_Artists
    {
      get { return top_Artists; }
      set { if (value != null) this.SetAndNotify(ref top_Artists, value, "Top_Artists"); }
    }
    public string LastSelectedTopArtistUid { get; set; } = null;

    public SearchArtistGUIData SelectedTopArtist
    {
      get { return selectedTopArtist; }
      set
      {
        // The top and own artist selections both write the same LastSelectedTopArtistUid; null
        // keeps the previous uid.
        this.SetAndNotify(ref selectedTopArtist, value, "SelectedTopArtist");
        if (value != null)
          LastSelectedTopArtistUid = value.getArtistData().ArtistUID;
      }
    }

    public List<SearchArtistGUIData> Own_Artists
    {
      get { return ownArtists; }
      set { if (value != null) this.SetAndNotify(ref ownArtists, value, "Own_Artists"); }
    }

    public SearchArtistGUIData SelectedOwnArtist
    {
      get { return selectedOwnArtist; }
      set
      {
        this.SetAndNotify(ref selectedOwnArtist, value, "SelectedOwnArtist");
        if (value != null)
          LastSelectedTopArtistUid = value.getArtistData().ArtistUID;
      }
    }

    /// <summary>
    /// Returns null when the active list is empty.
    /// </summary>
    public SearchArtistGUIData getFirstTopArtist()
    {
      var artists = MainItemSelection.IsOwnArtists ? Own_Artists : Top_Artists;
      return artists.Count>0 ? artists[0] : null;
    }

    public List<SearchArtistGUIData> getTopArtistsCollection()
    {
      return MainItemSelection.IsOwnArtists ? Own_Artists : Top_Artists;
    }

    /// <summary>
    /// Matches by ArtistUID string equality and returns true on the first hit.
    /// </summary>
    public bool lookUpArtistInTopArtistsCollection(string artistUid)
    {
      return getTopArtistsCollection().FirstOrDefault(item => artistUid == item.getArtistData().ArtistUID) != null;
    }

    /// <summary>
    /// A null list is ignored by both setters.
    /// </summary>
    public void setTopArtistsCollection(List<SearchArtistGUIData> artistsData)
    {
      if (MainItemSelection.IsOwnArtists) Own_Artists = artistsData; else Top_Artists = artistsData;
    }
    #endregion

    #region IsMusicZoomTabSelected
    public bool IsMusicZoomTabSelected
    {
      get { return SelectedTab == SearchTabType.MusicZoom; }
      set { SelectedTab = SearchTabType.MusicZoom; }
    }
    #endregion

    #region IsNewsTabSelected
    public bool IsNewsTabSelected
    {
      get { return SelectedTab == SearchTabType.News; }
      set { SelectedTab = SearchTabType.News; }
    }
    #endregion

    #region IsCurrentSearchRunForAnArtist
    /// <summary>
    /// Reads the field, so it follows setCurrentSearchProposal; the Top Songs tab never counts as
    /// an artist search.
    /// </summary>
    public bool IsCurrentSearchRunForAnArtist { get { return currentSearchProposal is ArtistProposal && !IsTopSongsTabSelected; } }
    #endregion

    #region ViewMode for all Tabs
    /// <summary>
    /// Shared by all tabs and not persisted to config.
    /// </summary>
    private SearchViewType selectedSearchView = SearchViewType.List;

    public SearchViewType SelectedSearchView
    {
      get { return selectedSearchView; }
      set
      {
        if (this.SetAndNotify(ref selectedSearchView, value, "SelectedSearchView"))
        {
          notifyArtistsViewsFlags();
        }
      }
    }

    private void notifyArtistsViewsFlags()
    {
      Notify("IsVisualArtistBrowserAllowed");
      Notify("IsArtistTracksViewMode_List");
      Notify("IsArtistTracksViewMode_Albums_ShowBestResult");
      Notify("IsArtistTracksViewMode_Albums_ShowMoreResults");
      Notify("UseHorizontalOffsetForTracks");
    }

    /// <summary>
    /// Unlike the tab flags, assigning false does nothing here. The view changes only when another
    /// mode is set to true.
    /// </summary>
    public bool IsArtistTracksViewMode_List
    {
      get { return selectedSearchView == SearchViewType.List; }
      set { if (value) SelectedSearchView = SearchViewType.List; }
    }

    public bool IsArtistTracksViewMode_Albums_ShowBestResult
    {
      get { return selectedSearchView == SearchViewType.Albums_BestResult; }
      set { if (value) SelectedSearchView = SearchViewType.Albums_BestResult; }
    }

    public bool IsArtistTracksViewMode_Albums_ShowMoreResults
    {
      get { return selectedSearchView == SearchViewType.Albums_MoreResults; }
      set { if (value) SelectedSearchView = SearchViewType.Albums_MoreResults; }
    }

    /// <summary>
    /// True only for an artist proposal shown as a list outside Top Songs.
    /// </summary>
    public bool UseHorizontalOffsetForTracks { get { return IsCurrentSearchRunForAnArtist && IsArtistTracksViewMode_List && !IsTopSongsTabSelected; } }

    public bool IsSmallWidthMode
    {
      get { return isSmallWidthMode; }
      set { this.SetAndNotify(ref isSmallWidthMode, value, "IsSmallWidthMode"); }
    }
    #endregion

    public IEnumerable<IWishableItem> getAllWishableArtists()
    {
      // Concat is deferred, but its arguments are evaluated when this method runs: the list
      // references, the similar-artists callback and GetItemsToDisplay are captured now. The Where
      // and OfType filters run later, when the result is enumerated. The 'all albums' entry counts
      // as an artist here and is left out of the album list.
      var artists = Own_Artists.Cast<IWishableItem>()
        .Concat(Top_Artists)
        .Concat(CurrentAlbums.Where(album => album.IsAllAlbum))
        .Concat(TracksAndSearchResults.OfType<ListView_TopHitsItem>())
        .Concat(GetSimilarArtistsFunc?.Invoke() ?? new List<SimilarArtist>())
        .Concat(MusicUniverseDataModel.ArtistsSectionDataModel.GetItemsToDisplay().OfType<MusicUniverseArtistItemData>())
        ;
      return artists.Concat(TracksAndSearchResults.OfType<ArtistDataForTrackSearch>());
    }

    public IEnumerable<IWishableItem> getAllWishableAlbums()
    {
      // Returns compilations plus every album except the 'all albums' entry, which
      // getAllWishableArtists returns instead.
      return CurrentCompilations.Cast<IWishableItem>()
        .Concat(CurrentAlbums.Where(album => !album.IsAllAlbum));
    }

    public IEnumerable<IWishableItem> getAllWishableTracks()
    {
      // Keeps only search results and track rows; OfType then drops any of them that are not
      // IWishableItem.
      return TracksAndSearchResults
        .Where(item => item is SearchResultData || item is SearchTrackData)
        .OfType<IWishableItem>()
        ;
    }

    /// <summary>
    /// Each wrapper changes one flag and passes null for the others, which SetIsSearching leaves
    /// unchanged.
    /// </summary>
    public void SetGuiSearchRunning(bool isGuiSearching, string logId)
    {
      SetIsSearching(isGuiSearching, null, null, logId);
    }

    public void SetBackgroundSearchRunning(bool isBgSearching, string logId)
    {
      SetIsSearching(null, isBgSearching, null, logId);
    }

    public void SetSearchCancelledByTheUser(bool userHasCancelled, string logId)
    {
      SetIsSearching(null, null, userHasCancelled, logId);
    }

    /// <summary>
    /// Updates the given flags under lock(this), recomputes IsSearching and builds one log line
    /// with old-&gt;new values. A call whose logId is null, empty or does not start with the
    /// current SearchLogId changes nothing, so a search replaced by UpdateSearchLogId cannot alter
    /// the newer search's flags. Ids that extend the current one are accepted. IsSearching is
    /// assigned inside the lock, so its notification fires while the lock is held.
    /// </summary>
    private void SetIsSearching(bool? isGuiSearching, bool? isBgSearching, bool? userHasCancelled, string logId)
    {
      var wasSearching = IsSearching;
      var sb = new StringBuilder(256);
      sb.Append(logId).Append(" SetIsSearching: ");

      lock (this)
      {
        if (!String.IsNullOrEmpty(logId) && logId.StartsWith(SearchLogId))
        {
          sb.Append("GUI.searching:").Append(isGuiSearchRunning);
          if (isGuiSearching.HasValue)
          {
            isGuiSearchRunning = isGuiSearching.Value;
            sb.Append("->").Append(isGuiSearchRunning);
          }

          sb.Append(", BG.searching:").Append(isBackgroundSearchRunning);
          if (isBgSearching.HasValue)
          {
            // When the background search ends while no GUI search runs, the cancel flag is cleared
            // too. Example: with GUI false, BG true and cancelled true,
            // SetBackgroundSearchRunning(false) leaves all three false and IsSearching false.
            if (!isGuiSearchRunning && isBackgroundSearchRunning && !isBgSearching.Value)
            {
              userHasCancelled = false;
            }

            isBackgroundSearchRunning = isBgSearching.Value;
            sb.Append("->").Append(isBackgroundSearchRunning);
            // This case is only logged; a user cancel does not stop the background search here.
            if (isBackgroundSearchRunning && isSearchCancelledByTheUser)
              Logger.Instance().WriteLog(LogLevels.cleanUp, logId + " SetIsSearching: User Cancelled, BUT BG search STILL running");
          }

          sb.Append(", user.cancelled:").Append(isSearchCancelledByTheUser);
          if (userHasCancelled.HasValue)
          {
            isSearchCancelledByTheUser = userHasCancelled.Value;
            sb.Append("->").Append(isSearchCancelledByTheUser);
          }

          // A search counts as running when either search is active and the user has not
          // cancelled. Example: GUI false, BG true and cancelled false give true; the same with
          // cancelled true gives false.
          IsSearching = (isBackgroundSearchRunning || isGuiSearchRunning) && !isSearchCancelledByTheUser;
        }
        else
        {
          sb.Append("LOG ID has changed to: ").Append(SearchLogId);
        }

        sb.Append(" => SEARCH RUNNING: ").Append(IsSearching);
      }

      Logger.Instance().WriteLog(LogLevels.notice, sb.ToString());
    }

    private bool isGuiSearchRunning = false;
    private bool isBackgroundSearchRunning = false;
    private bool isSearchCancelledByTheUser = false;

    private bool isSearching = false;

    public bool IsSearching
    {
      get { return isSearching; }
      set { this.SetAndNotify(ref isSearching, value, "IsSearching"); }
    }

    /// <summary>
    /// Starts true; PerformSearchOrRefresh returns early while it is set.
    /// </summary>
    private bool waitingForPluginsInitialization = true;
    public bool WaitingForPluginsInitialization
    {
      get { return waitingForPluginsInitialization; }
      set { this.SetAndNotify(ref waitingForPluginsInitialization, value, "WaitingForPluginsInitialization"); }
    }

    /// <summary>
    /// Video and Karaoke exclude audio plugins, and all other media types allow them. IsMusicTracks
    /// below applies the same rule to the field.
    /// </summary>
    public bool selectedMediaTypeAllowsAudioPlugins()
    {
      switch (SearchMediaType)
      {
        case IxroVex.MediaTypes.Video:
        case IxroVex.MediaTypes.Karaoke:
          return false;
      }
      return true;
    }

    private bool isFilterToolbarVisible = false;
    public bool IsFilterToolbarVisible
    {
      // The getter also requires HasSearch, so it can read false right after true was assigned.
      get { return isFilterToolbarVisible && IxroVex.TormeraInfo.Instance.HasSearch; }
      set { this.SetAndNotify(ref isFilterToolbarVisible, value, "IsFilterToolbarVisible"); }
    }
    public SearchResultFilter Filter { get; private set; } = null;

    /// <summary>
    /// A counter per model instance, incremented atomically so each UpdateSearchLogId call gets a
    /// new number.
    /// </summary>
    private int globalSearchIdGenerator = 0;

    public string SearchLogId { get; private set; } = String.Empty;

    /// <summary>
    /// Builds a new id for the current proposal. Example: the third call with display text ' jazz '
    /// sets '[SRCH.3:jazz]'. From then on, SetIsSearching ignores calls that carry an earlier id.
    /// </summary>
    public void UpdateSearchLogId()
    {
      var instId = Interlocked.Increment(ref globalSearchIdGenerator);
      var searchedString = CurrentSearchProposal.SearchProposal_DisplayText;
      if (String.IsNullOrEmpty(searchedString)) searchedString = "SEARCH STRING IS UNKNOWN";
      lock (this)
      {
        SearchLogId = "[SRCH." + instId + ":" + searchedString.Trim() + "]";
      }
    }
    
    MediaTypes searchMediaType = MediaTypes.Audio;

    public bool IsMusicTracks
    {
      get
      {
        switch (searchMediaType)
        {
          case IxroVex.MediaTypes.Video:
          case IxroVex.MediaTypes.Karaoke:
            return false;
        }
        return true;
      }
    }

    public MediaTypes SearchMediaType
    {
      get { return searchMediaType; }
      set
      {
        // On a change, the encoding-profile flags are refreshed and the filter is stored in
        // config. Only this setter checks the config instance for null.
        if (this.SetAndNotify(ref searchMediaType, value, "SearchMediaType", "IsMusicTracks"))
        {
          EncodingProfilesViewDependantFlags.Instance.updateEncodingProfilesFlags();

          if (CSearchMusicConfig.Instance != null) CSearchMusicConfig.Instance.MusicClipsTypeFilter = (int)value;
        }
      }
    }
    #region Current Search

    private SearchHistoryItem currentProposalHistoryItem = null;
    /// <summary>
    /// EmptyProposal is the 'no search' value, and hasValidSearchProposal rejects it.
    /// </summary>
    private SearchProposalItem currentSearchProposal = SearchProposalItem.EmptyProposal;

    public SearchProposalItem CurrentSearchProposal
    {
      get { return currentSearchProposal; }
      // Null is ignored. For any non-null value the proposal snapshot is rebuilt, even when
      // SetAndNotify reports no change.
      private set
      {
        if (value != null)
        {
          this.SetAndNotify(ref currentSearchProposal, value, "CurrentSearchProposal", "IsCurrentSearchRunForAnArtist");
          currentProposalHistoryItem = createCurrentHistoryItem(true);
        }
      }
    }

    public void setCurrentSearchProposal(SearchProposalItem newProposal)
    {
      // Compares with the current proposal's Equals. Only on a change is the previous proposal's
      // snapshot stored, the proposal replaced and the flags that depend on it notified.
      if (!currentSearchProposal.Equals(newProposal))
      {
        storeHistoryItem(currentProposalHistoryItem);

        CurrentSearchProposal = newProposal;
        Notify("IsShowCoverPictureMenuItemAllowed");
        notifyArtistsViewsFlags();
      }
    }

    public bool hasValidSearchProposal()
    {
      return currentSearchProposal != null && currentSearchProposal != SearchProposalItem.EmptyProposal;
    }
    #endregion

    public bool IsVisualArtistBrowserAllowed { get { return IsSearchTabSelected && IsCurrentSearchRunForAnArtist; } }

    #region Recentness

    public bool IsShowCoverPictureMenuItemAllowed
    {
      get
      {
        // False for artist, artist-and-track and track proposals, and true for all others,
        // including EmptyProposal.
        return !(CurrentSearchProposal is ArtistProposal)
               && !(CurrentSearchProposal is ArtistTrackProposal)
               && !(CurrentSearchProposal is TrackProposal);
      }
    }

    public TimePeriodOrRecentness getCurrentTimePeriodOrRecentness()
    {
      var opt = getCurrentRecentnessOption();
      return new TimePeriodOrRecentness(opt.IsTimePeriod, opt.RequestParam);
    }

    DateTime? currentChartMonth = null;
    public void setCurrentChartMonth(DateTime? month)
    {
      // Keeps the latest month seen; null and earlier months are ignored. Example: with March
      // stored, passing February keeps March, and passing April stores April.
      if (month.HasValue)
      {
        if (!currentChartMonth.HasValue || currentChartMonth.Value < month.Value)
        {
          currentChartMonth = month;
        }
      }
    }

    /// <summary>
    /// Builds the recentness menu. Top Charts gets the charts entry plus month and year entries
    /// from RecentnessOptionMenuItem helpers, given currentChartMonth and the counts 12 and 5.
    /// Other main items get hot, popular and evergreen entries plus decade entries from a helper
    /// given 1949.
    /// </summary>
    public List<RecentnessOptionMenuItem> GetRecentness_MenuItems()
    {
      List<RecentnessOptionMenuItem> options = new List<RecentnessOptionMenuItem>();

      if (MainItemSelection is SpecialProposal_TopCharts)
      {
        options.Add(RecentnessOptionMenuItem.getItem(RecentnessMenuItemType.TopCharts));
        options.Add(RecentnessOptionMenuItem.getItem(RecentnessMenuItemType.Separator));
        options.Add(RecentnessOptionMenuItem.getItem(RecentnessMenuItemType.TimeHeader));
        options.AddRange(RecentnessOptionMenuItem.GetLastMonths_RecentnessOption(currentChartMonth, 12));
        options.Add(RecentnessOptionMenuItem.getItem(RecentnessMenuItemType.Separator));
        options.AddRange(RecentnessOptionMenuItem.GetLastYears_RecentnessOption(5));
      }
      else
      {
        options.Add(RecentnessOptionMenuItem.getItem(RecentnessMenuItemType.HotTrack));
        options.Add(RecentnessOptionMenuItem.getItem(RecentnessMenuItemType.Popular));
        options.Add(RecentnessOptionMenuItem.getItem(RecentnessMenuItemType.Evergreen));

        options.Add(RecentnessOptionMenuItem.getItem(RecentnessMenuItemType.Separator));
        options.Add(RecentnessOptionMenuItem.getItem(RecentnessMenuItemType.TimeHeader));
        options.AddRange(RecentnessOptionMenuItem.GetLastYearsByDecades_RecentnessOption(1949));
      }
      return options;
    }

    /// <summary>
    /// One remembered option per menu kind, so switching away from Top Charts and back restores
    /// each choice.
    /// </summary>
    RecentnessOptionMenuItem lastRecentnessOptionFor_TopCharts = RecentnessOptionMenuItem.getItem(RecentnessMenuItemType.TopCharts);
    RecentnessOptionMenuItem lastRecentnessOptionFor_SimilarArtistAndGenre = RecentnessOptionMenuItem.getItem(RecentnessMenuItemType.Popular);

    public RecentnessOptionMenuItem getCurrentRecentnessOption()
    {
      return (MainItemSelection is SpecialProposal_TopCharts) ? lastRecentnessOptionFor_TopCharts : lastRecentnessOptionFor_SimilarArtistAndGenre;
    }

    /// <summary>
    /// Stores opt for the active menu kind and returns whether its RequestParam differs, by !=,
    /// from the previous one. The option object is replaced even when the parameter is equal. Null
    /// changes nothing and returns false.
    /// </summary>
    public bool updateCurrentRecentnessOption(RecentnessOptionMenuItem opt)
    {
      bool opt_Changed = false;
      if (opt != null)
      {
        if (MainItemSelection is SpecialProposal_TopCharts)
        {
          opt_Changed = lastRecentnessOptionFor_TopCharts.RequestParam != opt.RequestParam;
          lastRecentnessOptionFor_TopCharts = opt;
        }
        else
        {
          opt_Changed = lastRecentnessOptionFor_SimilarArtistAndGenre.RequestParam != opt.RequestParam;
          lastRecentnessOptionFor_SimilarArtistAndGenre = opt;
        }

        updateRecentnessOption_DisplayTextAndIcon();
      }
      return opt_Changed;
    }

    public string RecentnessOption_DisplayText
    {
      get { return getCurrentRecentnessOption().DisplayText; }
    }

    public BitmapImage RecentnessOption_IconImg
    {
      // Null when the option has no icon or its source is not a BitmapImage.
      get { return getCurrentRecentnessOption().IconImg?.Source as BitmapImage; }
    }

    public void updateRecentnessOption_DisplayTextAndIcon()
    {
      Notify("RecentnessOption_DisplayText");
      Notify("RecentnessOption_IconImg");
    }

    public bool IsRecentnessOptionVisible
    {
      get
      {
        // Hidden for radio stations, the favourites list and Top Charts.
        switch (MainItemSelection.SearchProposalType)
        {
          case SearchProposals.RadioStation:
          case SearchProposals.SpecialProposal_FavList:
          case SearchProposals.SpecialProposal_TopCharts:
            return false;
        }
        return true;
      }
    }

    #endregion

    #region Albums

    List<SearchAlbumData> currentAlbums = new List<SearchAlbumData>();

    public List<SearchAlbumData> CurrentAlbums
    {
      get { return currentAlbums; }
      // Null is ignored, as for the other list setters.
      set { if (value != null) this.SetAndNotify(ref currentAlbums, value, "CurrentAlbums"); }
    }

    SearchAlbumData currentSelectedAlbum = null;
    public string LastSelectedArtistAlbumUid { get; set; } = null;

    public SearchAlbumData CurrentSelectedAlbum
    {
      get { return currentSelectedAlbum; }
      set
      {
        // Also notifies IsSelectedAlbum_AllAlbum; null keeps LastSelectedArtistAlbumUid.
        this.SetAndNotify(ref currentSelectedAlbum, value, "CurrentSelectedAlbum", "IsSelectedAlbum_AllAlbum");
        if (value != null)
        {
          LastSelectedArtistAlbumUid = value.ItemUid;
        }
      }
    }

    public bool IsSelectedAlbum_AllAlbum { get { return CurrentSelectedAlbum != null ? CurrentSelectedAlbum.IsAllAlbum : false; } }
    #endregion

    #region AlbumArtwork

    private bool isVisualArtistBrowserVisible = true;
    private bool isVisualArtistBrowserEnabled = true;

    public bool IsVisualArtistBrowserVisible
    {
      get { return isVisualArtistBrowserVisible; }
      set
      {
        // Persisted on change, but the field starts at true and this class never reads the stored
        // value back.
        if (this.SetAndNotify(ref isVisualArtistBrowserVisible, value, "IsVisualArtistBrowserVisible"))
        {
          CSearchMusicConfig.Instance.IsSearchVABVisible = value;
        }
      }
    }
    public bool IsVisualArtistBrowserEnabledBySize
    {
      get { return isVisualArtistBrowserEnabled; }
      set { this.SetAndNotify(ref isVisualArtistBrowserEnabled, value, "IsVisualArtistBrowserEnabledBySize"); }
    }
    #endregion

    #region Text Info
    /// <summary>
    /// Loaded by initSearchMusicDataModel straight into the field; the setter writes later changes
    /// to config.
    /// </summary>
    bool isRankedViewAutoplayEnabled = false;
    public bool IsRankedViewAutoplayEnabled
    {
      get { return isRankedViewAutoplayEnabled; }
      set { if (this.SetAndNotify(ref isRankedViewAutoplayEnabled, value, "IsRankedViewAutoplayEnabled")) { CSearchMusicConfig.Instance.IsRankedViewAutoplayEnabled = isRankedViewAutoplayEnabled; } }
    }

    bool isAlbumsViewModeText = false;
    public bool IsAlbumsViewModeText
    {
      get { return isAlbumsViewModeText; }
      set { this.SetAndNotify(ref isAlbumsViewModeText, value, "IsAlbumsViewModeText"); }
    }

    bool topSongs_InitiallyShowBestResults = false;
    public bool TopSongs_InitiallyShowBestResults
    {
      get { return topSongs_InitiallyShowBestResults; }
      set { if (this.SetAndNotify(ref topSongs_InitiallyShowBestResults, value, "TopSongs_InitiallyShowBestResults")) CSearchMusicConfig.Instance.IsBestOnly = value; }
    }
    #endregion

    private RecordChoiceType recordChoice = RecordChoiceType.None;

    /// <summary>
    /// Outside the 2019 computer build this is always true. On that build, only a Top Charts main
    /// item on the Search or Top Songs tab allows it. IsWishingAllowed uses the identical rule, and
    /// the SelectedTab and MainItemSelection setters notify both.
    /// </summary>
    public bool IsRecordingAllowed { get { return !TormeraInfo.Instance.IsComputerBuild2019 || (MainItemSelection.IsTopCharts && (IsSearchTabSelected || IsTopSongsTabSelected)); } }
    public bool IsWishingAllowed { get { return !TormeraInfo.Instance.IsComputerBuild2019 || (MainItemSelection.IsTopCharts && (IsSearchTabSelected || IsTopSongsTabSelected)); } }

    public RecordChoiceType RecordChoice
    {
      get
      {
        // When search offers only links, the getter always reports AddLinkToMOP, but the setter
        // still stores and persists the assigned value.
        if (TormeraInfo.Instance.SearchHasOnlyLinksButNoRecord)
          return RecordChoiceType.AddLinkToMOP;
        else
          return recordChoice;
      }
      set
      {
        if (this.SetAndNotify(ref recordChoice, value, "RecordChoice"))
        {
          CSearchMusicConfig.Instance.RecordChoice = (int)value;
        }
      }
    }

    #region Track and search result view

    /// <summary>
    /// One collection for the lifetime of the model. SearchOperationController hands it to each
    /// SearchOperation, so it is cleared and refilled rather than replaced.
    /// </summary>
    public TrackAndSearchResultCollection TracksAndSearchResults { get; } = new TrackAndSearchResultCollection();
    private bool showResultList = true;
    public bool ShowResultList
    {
      get { return showResultList; }
      set { this.SetAndNotify(ref showResultList, value, "ShowResultList"); }
    }

    public List<SearchResultData> BuildSearchResultList(IList items) => BuildListForTracksAndSearchResults(items).OfType<SearchResultData>().ToList();

    /// <summary>
    /// Expands a selection into the items it covers. That means each item itself, each group's
    /// non-null SearchResults, and for an album the album row plus the rows after it in
    /// TracksAndSearchResults up to the next album with another id. The HashSet drops items that
    /// are equal by type and itemID, and the result order follows HashSet enumeration.
    /// </summary>
    public List<SearchMusicItemBase> BuildListForTracksAndSearchResults(IList items)
    {
      var collectedResults = new HashSet<SearchMusicItemBase>();
      foreach (var o in items.OfType<SearchMusicItemBase>())
      {
        collectedResults.Add(o);

        if (o is SearchMusicGroupBase)
        {
          (o as SearchMusicGroupBase).SearchResults.Where(s => s != null).ToList().ForEach(s => collectedResults.Add(s));
        }
        else if (o is ListView_AlbumBase)
        {
          var albumID = (o as ListView_AlbumBase).ListItemData.itemID;

          var albumIsFound = false;
          // Example: with rows [AlbumA, t1, t2, AlbumB, t3] and AlbumA selected, this collects
          // AlbumA, t1 and t2 and stops at AlbumB.
          foreach (var albumItem in TracksAndSearchResults.OfType<SearchMusicItemBase>())
          {
            if (albumItem.ListItemData.itemID == albumID)
              albumIsFound = true;
            else if (albumIsFound && albumItem is ListView_AlbumBase)
              if (albumItem.ListItemData.itemID != albumID)
              {
                break;
              }

            if (albumIsFound)
              collectedResults.Add(albumItem);
          }

        }
      }
      return collectedResults.ToList();
    }

    /// <summary>
    /// Scans linearly for the first track row whose SearchResults contains searchResult, compared
    /// with ==, and returns null when none does.
    /// </summary>
    public SearchTrackData FindSearchTrackData(SearchResultData searchResult)
    {
      SearchTrackData theTrack = null;
      foreach (var o in TracksAndSearchResults.OfType<SearchMusicItemBase>())
      {
        if (o is SearchTrackData)
        {
          theTrack = o as SearchTrackData;
          if (theTrack.SearchResults.Any(s => s == searchResult))
          {
            return theTrack;
          }
        }
      }
      return null;
    }

    public void forceTemplateChangeForAllTracks()
    {
      // A reset event makes bound views re-read every row.
      TracksAndSearchResults.RaiseResetEvent();
    }
    #endregion

    #region SearchResultsCount

    int visibleResultsCount = 0;
    int totalResultsCount = 0;

    /// <summary>
    /// Formatted as visible/total, for example '12/40'.
    /// </summary>
    public string SearchResultsCount { get { return String.Format("{0}/{1}", visibleResultsCount, totalResultsCount); } }

    public void setSearchResultsCount(int visible, int total)
    {
      // Notifies only when either number changed.
      if (visible != visibleResultsCount || total != totalResultsCount)
      {
        visibleResultsCount = visible;
        totalResultsCount = total;
        Notify("SearchResultsCount");
      }
    }

    public void clearSearchDataModel(bool alsoClearAlbums)
    {
      setSearchResultsCount(0, 0);
      TracksAndSearchResults?.Clear();

      // Albums survive unless alsoClearAlbums is true; PerformSearchOrRefresh passes false.
      if (alsoClearAlbums)
      {
        CurrentAlbums = new List<SearchAlbumData>();
      }
    }
    #endregion

    #region History Items
    /// <summary>
    /// History is a most-recent-first list capped at 25 entries.
    /// </summary>
    private const int MAX_HISTORY_ITEMS = 25;
    List<SearchHistoryItem> searchHistoryItems = new List<SearchHistoryItem>();
    public IList<SearchHistoryItem> SearchHistoryItems { get { return searchHistoryItems; } }
    bool isSearchHistoryAvailable = false;
    public bool IsSearchHistoryAvailable
    {
      get { return isSearchHistoryAvailable; }
      set { this.SetAndNotify(ref isSearchHistoryAvailable, value, "IsSearchHistoryAvailable"); }
    }

    /// <summary>
    /// Moves or inserts newItem at the front. Null is ignored, and an equal item already at the
    /// front leaves the list unchanged. An equal item further down is removed first, so each state
    /// appears once. Example: with 25 distinct items, a new distinct one evicts the last entry and
    /// the count stays 25; if it matches an older entry, that entry is removed and nothing else is
    /// evicted.
    /// </summary>
    private void storeHistoryItem(SearchHistoryItem newItem)
    {
      if (newItem == null)
        return;

      for (int i = 0; i < searchHistoryItems.Count; ++i)
      {
        if (searchHistoryItems[i].isSameHistoryItem(newItem))
        {
          if (i == 0)
          {
            return;
          }
          searchHistoryItems.RemoveAt(i);
          break;
        }
      }

      if (searchHistoryItems.Count >= MAX_HISTORY_ITEMS)
      {
        searchHistoryItems.RemoveAt(searchHistoryItems.Count - 1);
      }

      searchHistoryItems.Insert(0, newItem);

      IsSearchHistoryAvailable = true;
    }

    private SearchHistoryItem createCurrentHistoryItem(bool storeCurrentProposal)
    {
      // No snapshot is made for main items that opt out or that are invalid on the current tab.
      if (MainItemSelection.DontCreateHistoryItem || !IsMainItemValidForCurrentTab)
      {
        return null;
      }

      // The snapshot type depends on the tab. For Top Songs and Top Artists, storeCurrentProposal
      // (true when called from the CurrentSearchProposal setter) also records the selected
      // compilation or the artist proposal; the as cast yields null for a non-artist proposal. Any
      // other tab gives null.
      switch (SelectedTab)
      {
        case SearchTabType.TopSongs:
          return new SearchHistoryItem_TopSongs(MainItemSelection, getCurrentRecentnessOption(), storeCurrentProposal ? LastSelectedCompilationUid : null);

        case SearchTabType.TopArtists:
          if (storeCurrentProposal)
          {
            if (CurrentSearchProposal.DontCreateHistoryItem)
              return null;
            return new SearchHistoryItem_TopArtists(MainItemSelection, CurrentSearchProposal as ArtistProposal);
          }
          return new SearchHistoryItem_TopArtists(MainItemSelection, null);

        case SearchTabType.MusicZoom:
          return new SearchHistoryItem_MusicZoom(MainItemSelection);

        case SearchTabType.Search:
        case SearchTabType.News:
          return new SearchHistoryItem(MainItemSelection, SelectedTab);

        default:
          break;
      }
      return null;
    }

    public void removeFromItemHistory(SearchHistoryItem item)
    {
      // Removes by the item's Equals and recomputes availability from the remaining count.
      searchHistoryItems.Remove(item);

      IsSearchHistoryAvailable = searchHistoryItems.Count > 0;
    }

    public SearchHistoryItem popFromItemHistory()
    {
      SearchHistoryItem item = null;
      // Returns and removes the most recent entry, or returns null when the list is empty.
      if (searchHistoryItems.Count > 0)
      {
        item = searchHistoryItems[0];
        searchHistoryItems.RemoveAt(0);

        IsSearchHistoryAvailable = searchHistoryItems.Count > 0;
      }
      return item;
    }

    public void onTabWasSwitched()
    {
      // Performs the same store-then-recreate step as the MainItemSelection setter, for a tab
      // change.
      storeHistoryItem(currentMainItemHistoryItem);
      currentMainItemHistoryItem = createCurrentHistoryItem(false);
    }
    #endregion

    #region SearchResultsSort
    private SearchResultsSortMethod currentSearchResultsSortMethod = SearchResultsSortMethod.byTitleAZ;

    public SearchResultsSortMethod CurrentSearchResultsSortMethod
    {
      get { return currentSearchResultsSortMethod; }
      set { if(this.SetAndNotify(ref currentSearchResultsSortMethod, value, "CurrentSearchResultsSortMethod"))
        {
          // Persisted as the IsHitOrder bool, so only byPopularity survives a restart; any other
          // method loads back as byTitleAZ.
          CSearchMusicConfig.Instance.IsHitOrder = (value== SearchResultsSortMethod.byPopularity);
        } }
    }
    #endregion
  }
}
