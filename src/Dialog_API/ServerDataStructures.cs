/*
 * Data shapes for the dialog API and the actions it can trigger. Action payloads (broadcast
 * navigation and three music search targets) map their server string fields to the app's tab and
 * sub-tab enums. ActionSerialization stores one such payload in NotifierConfig and rebuilds it
 * later, clearing the stored fields before each write and after each read, so a stored action is
 * read at most once. The UpdateBlock classes group server data per area. WebCtrlDataModel turns
 * one area's block into a bindable URL, visibility and height for an embedded web control, and
 * subclasses can add extra show conditions.
 */
using System;
using System.Windows;
using ManagedInterfaces;
using jData;
using System.Collections.Generic;
using ManagedConfig;
using SearchMusic;

namespace Dialog_API
{
    public class BuyNowButtonData
    {
        public BuyNowButtonData()
        {
            // A new instance reports no button state until state is set; isEnabled starts false as
            // the bool default.
            state = EnumBuyNowButtonStateType.None;
        }
        public EnumBuyNowButtonStateType state;
        public String caption;
        public String tooltip;
        public Boolean isEnabled;
    }

    public class UpdateButtonData
    {
        public UpdateButtonData()
        {
            // Hidden until IsVisible is set; the caption and tooltip start null.
            IsVisible = false;
        }
        public bool IsVisible;
        public string Caption;
        public string Tooltip;
    }

    public class ActionDescriptionObject
    {
        public int type = 0;

        public ActionIDObject ActionID = null;
        public CDialogDescription DialogDescription = null;
        public string targetUrl = null;

        public BroadcastNavigation BroadcastNavigation = null;
        public MusicSearchArtist MusicSearchArtist = null;
        public MusicSearchArtistTrack MusicSearchArtistTrack = null;
        public MusicSearchCompilation MusicSearchCompilation = null;
    }

    public class BroadcastNavigation
    {
        public string NavigationURL = null;
        public string NavigationTargetType = null;
        public string NavigationTargetArea = null;

        public const string Area_Radio = "radio";
        public const string Area_Podcast = "podcast";
        public const string Area_TV = "tv";

        /// <summary>
        /// Compares the area against the three constants ignoring case, so Radio or RADIO both give
        /// the Radio tab; null or any other area gives Undefined.
        /// </summary>
        public TormeraTabViews getTormeraTab()
        {
            if (string.Compare(NavigationTargetArea, Area_Radio, true) == 0)
                return TormeraTabViews.Radio;
            if (string.Compare(NavigationTargetArea, Area_Podcast, true) == 0)
                return TormeraTabViews.Podcasts;
            if (string.Compare(NavigationTargetArea, Area_TV, true) == 0)
                return TormeraTabViews.TV;
            return TormeraTabViews.Undefined;
        }
    }

    /// <summary>
    /// OpenTab names a tab and a sub-tab in one string; each recognized value also has an
    /// upper-case underscore spelling, and both spellings map the same way.
    /// </summary>
    public abstract class MusicSearchItem
    {
        public string OpenTab = null;

        private const string OpenTabValue_Load_Search = "MusicSearchSearch";
        private const string OpenTabValue_Load_TopSongs = "MusicSearchTopSongs";
        private const string OpenTabValue_Load_TopArtists = "MusicSearchTopArtists";
        private const string OpenTabValue_Wishes_Search = "MusicWishesSearch";
        private const string OpenTabValue_Wishes_TopSongs = "MusicWishesTopSongs";
        private const string OpenTabValue_Wishes_TopArtists = "MusicWishesTopArtists";

        /// <summary>
        /// Each of these checks accepts the constant or its upper-case spelling; a null tab matches
        /// neither.
        /// </summary>
        private bool isOpenTabValue_Load_Search(string tab)
        {
            return tab == MusicSearchItem.OpenTabValue_Load_Search || tab == "MUSIC_SEARCH_SEARCH";
        }

        private bool isOpenTabValue_Load_TopSongs(string tab)
        {
            return tab == MusicSearchItem.OpenTabValue_Load_TopSongs || tab == "MUSIC_SEARCH_TOP_SONGS";
        }

        private bool isOpenTabValue_Load_TopArtists(string tab)
        {
            return tab == MusicSearchItem.OpenTabValue_Load_TopArtists || tab == "MUSIC_SEARCH_TOP_ARTISTS";
        }

        private bool isOpenTabValue_Wishes_Search(string tab)
        {
            return tab == MusicSearchItem.OpenTabValue_Wishes_Search || tab == "MUSIC_WISHES_SEARCH";
        }

        private bool isOpenTabValue_Wishes_TopSongs(string tab)
        {
            return tab == MusicSearchItem.OpenTabValue_Wishes_TopSongs || tab == "MUSIC_WISHES_TOP_SONGS";
        }

        private bool isOpenTabValue_Wishes_TopArtists(string tab)
        {
            return tab == MusicSearchItem.OpenTabValue_Wishes_TopArtists || tab == "MUSIC_WISHES_TOP_ARTISTS";
        }

        /// <summary>
        /// Any Load value gives the Music tab, any Wishes value gives the Wishlist tab, and null or
        /// unknown values give Undefined.
        /// </summary>
        public TormeraTabViews getAudialTab()
        {
            if (isOpenTabValue_Load_Search(OpenTab) || isOpenTabValue_Load_TopSongs(OpenTab) || isOpenTabValue_Load_TopArtists(OpenTab))
            {
                return TormeraTabViews.Music;
            }
            else if (isOpenTabValue_Wishes_Search(OpenTab) || isOpenTabValue_Wishes_TopSongs(OpenTab) || isOpenTabValue_Wishes_TopArtists(OpenTab))
            {
                return TormeraTabViews.Wishlist;
            }
            return TormeraTabViews.Undefined;
        }

        /// <summary>
        /// Load and Wishes values map to the same sub-tabs, so the two groups differ only in which
        /// strings they match; null or unknown values fall back to Search.
        /// </summary>
        public SearchTabType getSubTab()
        {
            if (isOpenTabValue_Load_Search(OpenTab))
                return SearchTabType.Search;
            if (isOpenTabValue_Load_TopSongs(OpenTab))
                return SearchTabType.TopSongs;
            if (isOpenTabValue_Load_TopArtists(OpenTab))
                return SearchTabType.TopArtists;

            if (isOpenTabValue_Wishes_Search(OpenTab))
                return SearchTabType.Search;
            if (isOpenTabValue_Wishes_TopSongs(OpenTab))
                return SearchTabType.TopSongs;
            if (isOpenTabValue_Wishes_TopArtists(OpenTab))
                return SearchTabType.TopArtists;
            return SearchTabType.Search;
        }

        /// <summary>
        /// Inverse of the two getters, always producing the constant spelling; for example,
        /// Wishlist with TopSongs gives MusicWishesTopSongs. Any tab other than Music or Wishlist,
        /// or an unlisted sub-tab, gives an empty string, which getAudialTab reads back as
        /// Undefined.
        /// </summary>
        public static String getOpenTabValue(TormeraTabViews tab, SearchTabType subTab)
        {
            Boolean isWishlistSubTab = false;
            if (tab == TormeraTabViews.Music)
                isWishlistSubTab = false;
            else if (tab == TormeraTabViews.Wishlist)
                isWishlistSubTab = true;
            else return String.Empty;

            switch (subTab)
            {
                case SearchTabType.Search:
                    return isWishlistSubTab ? MusicSearchItem.OpenTabValue_Wishes_Search : MusicSearchItem.OpenTabValue_Load_Search;
                case SearchTabType.TopSongs:
                    return isWishlistSubTab ? MusicSearchItem.OpenTabValue_Wishes_TopSongs : MusicSearchItem.OpenTabValue_Load_TopSongs;
                case SearchTabType.TopArtists:
                    return isWishlistSubTab ? MusicSearchItem.OpenTabValue_Wishes_TopArtists : MusicSearchItem.OpenTabValue_Load_TopArtists;
            }

            return String.Empty;
        }
    }

    public class MusicSearchArtist : MusicSearchItem
    {
        public string ArtistUID = null;
        public string ArtistName = null;
    }

    public class MusicSearchArtistTrack : MusicSearchItem
    {
        public string ArtistTrackUID = null;
        public string ArtistUID = null;
        public string ArtistName = null;
        public string TrackName = null;
    }

    public class MusicSearchCompilation : MusicSearchItem
    {
        public string CompilationUID = null;
        public string CompilationName = null;
    }

    public class ActionSerialization
    {
        public static Boolean toRegistry(Object item)
        {
            // Clearing first keeps fields of an earlier action of another kind, such as a
            // compilation UID, from carrying over into this one.
            clearRegistryEntries();

            Boolean success = true;

            // A broadcast keeps only its tab and URL, and fromRegistry recovers the area from the
            // tab. Music payloads store tab and sub-tab as ints but not OpenTab itself, so an
            // upper-case spelling comes back in the constant spelling.
            if (item is BroadcastNavigation)
            {
                BroadcastNavigation obj = item as BroadcastNavigation;
                NotifierConfig.Instance.Action_TabType = (int)obj.getTormeraTab();
                NotifierConfig.Instance.Action_RadioNavigationUrl = obj.NavigationURL;
            }
            else if (item is MusicSearchArtist)
            {
                MusicSearchArtist obj = item as MusicSearchArtist;
                NotifierConfig.Instance.Action_TabType = (int)obj.getAudialTab();
                NotifierConfig.Instance.Action_SearchTabType = (int)obj.getSubTab();
                NotifierConfig.Instance.Action_Search_ArtistUID = obj.ArtistUID;
                NotifierConfig.Instance.Action_Search_ArtistName = obj.ArtistName;
            }
            else if (item is MusicSearchArtistTrack)
            {
                MusicSearchArtistTrack obj = item as MusicSearchArtistTrack;
                NotifierConfig.Instance.Action_TabType = (int)obj.getAudialTab();
                NotifierConfig.Instance.Action_SearchTabType = (int)obj.getSubTab();
                NotifierConfig.Instance.Action_Search_ArtistUID = obj.ArtistUID;
                NotifierConfig.Instance.Action_Search_ArtistName = obj.ArtistName;
                NotifierConfig.Instance.Action_Search_TrackUID = obj.ArtistTrackUID;
                NotifierConfig.Instance.Action_Search_TrackName = obj.TrackName;
            }
            else if (item is MusicSearchCompilation)
            {
                MusicSearchCompilation obj = item as MusicSearchCompilation;
                NotifierConfig.Instance.Action_TabType = (int)obj.getAudialTab();
                NotifierConfig.Instance.Action_SearchTabType = (int)obj.getSubTab();
                NotifierConfig.Instance.Action_Search_CompilationUID = obj.CompilationUID;
                NotifierConfig.Instance.Action_Search_CompilationName = obj.CompilationName;
            }
            else
            {
                // Any other type, including null, stores nothing and returns false, leaving the
                // fields cleared.
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Returns null when the stored tab is not a defined enum value, as after a clear to -1
        /// unless -1 is defined. It also returns null for any tab without a payload branch below.
        /// </summary>
        public static Object fromRegistry()
        {
            Object ret = null;
            NotifierConfig config = NotifierConfig.Instance;

            if (Enum.IsDefined(typeof(TormeraTabViews), config.Action_TabType))
            {
                TormeraTabViews tab = (TormeraTabViews)config.Action_TabType;
                switch (tab)
                {
                    case TormeraTabViews.Radio:
                        ret = new BroadcastNavigation() { NavigationTargetArea = BroadcastNavigation.Area_Radio, NavigationURL = config.Action_RadioNavigationUrl };
                        break;
                    case TormeraTabViews.Podcasts:
                        ret = new BroadcastNavigation() { NavigationTargetArea = BroadcastNavigation.Area_Podcast, NavigationURL = config.Action_RadioNavigationUrl };
                        break;
                    case TormeraTabViews.TV:
                        ret = new BroadcastNavigation() { NavigationTargetArea = BroadcastNavigation.Area_TV, NavigationURL = config.Action_RadioNavigationUrl };
                        break;
                    case TormeraTabViews.Music:
                    case TormeraTabViews.Wishlist:
                        // With a valid sub-tab, the payload kind follows which UID is set, checked
                        // in order: compilation, then track, then artist. For example, a stored
                        // track UID plus an artist UID give a MusicSearchArtistTrack carrying
                        // both. With no UID set, the result is null.
                        if (Enum.IsDefined(typeof(SearchTabType), config.Action_SearchTabType))
                        {
                            string openTab = MusicSearchItem.getOpenTabValue(tab, (SearchTabType)config.Action_SearchTabType);
                            if (!String.IsNullOrEmpty(config.Action_Search_CompilationUID))
                            {
                                ret = new MusicSearchCompilation() { OpenTab = openTab, CompilationUID = config.Action_Search_CompilationUID, CompilationName = config.Action_Search_CompilationName };
                            }
                            else if (!String.IsNullOrEmpty(config.Action_Search_TrackUID))
                            {
                                ret = new MusicSearchArtistTrack() { OpenTab = openTab, ArtistTrackUID = config.Action_Search_TrackUID, TrackName = config.Action_Search_TrackName, ArtistUID = config.Action_Search_ArtistUID, ArtistName = config.Action_Search_ArtistName };
                            }
                            else if (!String.IsNullOrEmpty(config.Action_Search_ArtistUID))
                            {
                                ret = new MusicSearchArtist() { OpenTab = openTab, ArtistUID = config.Action_Search_ArtistUID, ArtistName = config.Action_Search_ArtistName };
                            }
                        }
                        break;
                    case TormeraTabViews.Welcome:
                        break;
                    case TormeraTabViews.Unknown:
                        break;
                }
            }

            // Clearing after the read makes the action one-shot: a second call finds only the
            // cleared values.
            clearRegistryEntries();
            return ret;
        }

        /// <summary>
        /// -1 marks the enum fields as unset and empty strings mark the text fields; fromRegistry
        /// tests UIDs with IsNullOrEmpty, so the empty strings count as absent.
        /// </summary>
        private static void clearRegistryEntries()
        {
            NotifierConfig.Instance.Action_TabType = -1;
            NotifierConfig.Instance.Action_RadioNavigationUrl = String.Empty;
            NotifierConfig.Instance.Action_SearchTabType = -1;
            NotifierConfig.Instance.Action_Search_ArtistUID = String.Empty;
            NotifierConfig.Instance.Action_Search_ArtistName = String.Empty;
            NotifierConfig.Instance.Action_Search_TrackUID = String.Empty;
            NotifierConfig.Instance.Action_Search_TrackName = String.Empty;
            NotifierConfig.Instance.Action_Search_CompilationUID = String.Empty;
            NotifierConfig.Instance.Action_Search_CompilationName = String.Empty;
        }
    }

    class RestrictedFeatureData
    {
        public int feature;
        public string featurename;
        public CClientInfo ClientInfo;
    }

    class GetActionData
    {
        public ActionIDObject ActionID;
        public CClientInfo ClientInfo;
    }

    public class UpdateBlockUpdate
    {
        // update info
        public int UpdateButtonState = 0;
        public string UpdateButtonText = ""; // button text
        public string UpdateButtonTooltip = "";    // button tooltip text    

        // additional dialog description
        public CDialogDescription DialogDescription = null;
    }

    public class UpdateBlockBuynow
    {
        /// <summary>
        /// Both flags start at 0, while the button state starts at -1, unlike UpdateBlockUpdate's
        /// button state, which starts at 0.
        /// </summary>
        public int BuynowAtStartup = 0;
        public int BuynowAtEnd = 0;

        // buy now button
        public int BuynowButtonState = -1;
        public string BuynowButtonText = ""; // button text
        public string BuynowButtonTooltip = "";	// button tooltip text

        // additional dialog description
        public CDialogDescription DialogDescription = null;
    }

    public class UpdateBlockAdditional
    {
        public int AdditionalDlg = 0;
        public CDialogDescription DialogDescription = null;
    }

    /// <summary>
    /// closeDlgOnClick defaults to true; uid is the field WebCtrlDataModel.getActionIDObject
    /// matches on.
    /// </summary>
    public class ActionIDObject
    {
        public string source = null;
        public string uid = null;
        public bool closeDlgOnClick = true;
    }

    public class UpdateBlockContextMenu
    {
        public string MenuText1 = null;
        public bool IsBold;
        public ActionIDObject ActionID = null;
    }

    public class UpdateBlockWebCtrl
    {
        public CDialogDescription DialogDescription;
    }

    public class UpdateBlockMusicZoom
    {
        public CDialogDescription DialogDescription;
    }

    /// <summary>
    /// Every section stays null unless assigned; the one UpdateBlockWebCtrl shape serves the
    /// footer, app ad and dashboard areas.
    /// </summary>
    public class UpdateBlock
    {
        public UpdateBlockUpdate Update = null;
        public UpdateBlockBuynow Buynow = null;
        public UpdateBlockAdditional AdditionalDlg = null;
        public List<UpdateBlockContextMenu> ContextMenu = null;
        public UpdateBlockWebCtrl FooterInfo = null;
        public UpdateBlockWebCtrl AppAdInfo = null;
        public UpdateBlockWebCtrl DashboardInfo = null;
        public UpdateBlockMusicZoom MusicZoomInfo = null;
    }

    public class TormeraAppsTabWebCtrlDataModel : WebCtrlDataModel
    { }

    public class DashboardProposalsWebCtrlDataModel : WebCtrlDataModel
    { }

    public class MainWndFooterWebCtrlDataModel : WebCtrlDataModel
    { 
        /// <summary>
        /// The footer also depends on the MarketingTormeraFooter setting, on top of the data and
        /// enabled checks.
        /// </summary>
        protected override bool CanShow
        {
            get
            {
                return CommonConfig.Instance.MarketingTormeraFooter && base.CanShow;
            }
        }
    }

    /// <summary>
    /// View model for one embedded web area. IsVisible, Height and AddressUrl are computed from
    /// data and the two flags on every read, so a change to any input only needs the matching
    /// notifications raised.
    /// </summary>
    public class WebCtrlDataModel : ManagedInterfaces.BindableObject, IxroVex.InternetDependingTabData
    {
        protected UpdateBlockWebCtrl data;

        /// <summary>
        /// A data change can also change visibility and height, hence the chained state
        /// notification.
        /// </summary>
        public void notifyDataChanged()
        {
            this.Notify(nameof(AddressUrl));
            notifyStateChanged();
        }

        public void notifyStateChanged()
        {
            this.Notify(nameof(IsVisible));
            this.Notify(nameof(Height));
        }

        /// <summary>
        /// Write-only; assigning it raises AddressUrl, IsVisible and Height together.
        /// </summary>
        public UpdateBlockWebCtrl Data
        {
            set
            {
                data = value;
                notifyDataChanged();
            }
        }

        /// <summary>
        /// All four references must be non-null; a block without General or InAppPage counts as no
        /// data, which hides the control and makes its height 0.
        /// </summary>
        protected Boolean HasData
        {
            get
            {
                return null != data && null != data.DialogDescription && null != data.DialogDescription.General && null != data.DialogDescription.InAppPage;
            }
        }

        /// <summary>
        /// Subclasses add conditions by and-ing with base.CanShow, as the footer model does.
        /// </summary>
        protected virtual Boolean CanShow
        {
            get 
            { 
                return HasData && IsEnabled;
            }
        }

        private bool isVisible = true;
        /// <summary>
        /// Visible only when the local flag is set and CanShow holds, so setting true does not show
        /// a control that has no data. A real change also re-raises Height, which reads IsVisible.
        /// </summary>
        public Boolean IsVisible
        {
            get
            {
                return this.isVisible
                    && CanShow;
            }
            set
            {
                if (this.SetAndNotify(ref this.isVisible, value, nameof(IsVisible)))
                    this.notifyStateChanged();
            }
        }

        protected int ServerHeight
        {
            get
            {
                return HasData ? data.DialogDescription.InAppPage.height : 0;
            }
        }

        /// <summary>
        /// The server height when visible, else 0; for example, an InAppPage height of 120 with
        /// IsEnabled false gives 0.
        /// </summary>
        public int Height
        {
            get
            {
                return IsVisible ? ServerHeight : 0;
            }
        }

        public string AddressUrl
        {
            get
            {
                return HasData ? data.DialogDescription.General.content : null;
            }
        }

        private bool isEnabled = true;
        /// <summary>
        /// Disabling hides the control through CanShow and raises IsVisible and Height, while the
        /// local visibility flag keeps its value.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                if (this.SetAndNotify(ref this.isEnabled, value, nameof(IsEnabled)))
                    this.notifyStateChanged();
            }
        }

        /// <summary>
        /// Scans InAppPage.Actions in order and returns the first next-action ID whose uid equals
        /// actionID under ordinal string equality. Null entries and entries without a next ID are
        /// skipped. Returns null when nothing matches or there is no data.
        /// </summary>
        public ActionIDObject getActionIDObject(string actionID)
        {
            if (!HasData)
                return null;
            List<DialogAction> actions = data.DialogDescription.InAppPage.Actions;
            if (null == actions)
                return null;
            foreach (DialogAction action in actions)
            {
                if (null != action && null != action.Next_ActionID)
                {
                    if (action.Next_ActionID.uid.Equals(actionID))
                        return action.Next_ActionID;
                }
            }
            return null;
        }
    }
}
