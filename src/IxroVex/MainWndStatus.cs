/*
 * Holds the main window's presentation state as one bindable object that views reach through
 * Instance, which the static constructor creates once. Two stored values drive most of it: the GUI
 * layout state and the selected tab view. Each of their setters raises change notifications for
 * the computed flags that read them, because those flags have no fields of their own. Several
 * getters also fold in feature flags from TormeraInfo.Instance, so the TV player build forces a
 * tabs-only layout and hides some buttons whatever was stored. A registry of available and hidden
 * tabs, filled through addAvailableTab and addHiddenTab, decides which tab views count as valid,
 * using a view-to-tab mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using System.Windows;
using Utils;

namespace IxroVex
{
    public class MainWndStatus : BindableObject
    {
        /// <summary>
        /// The one shared object, assigned only by the static constructor, so bindings and callers
        /// all see the same state.
        /// </summary>
        public static MainWndStatus Instance { get; private set; }

        /// <summary>
        /// Fixed design size handed out by MainWndStartupSize; nothing in this class assigns it
        /// after initialization.
        /// </summary>
        static private Size startupSize = new Size(1480, 900);

        static MainWndStatus()
        {
            // create instance of GUI singleton to be able to set initial state
            Instance = new MainWndStatus();
        }

        /// <summary>
        /// Private so Instance stays the only object; because it runs during type initialization,
        /// the installed-version check happens once, on first use of the class.
        /// </summary>
        private MainWndStatus()
        {
            IsThereAnyOlderVersion = PreviousVersionHelper.IsThere_Any_TormeraVersionInstalled();
        }

        /// <summary>
        /// Positions an item display can take; in this class the value is only stored through
        /// ItemDisplayPosition, starting at Miniplayer.
        /// </summary>
        public enum eItemDisplayPosition
        {
            Miniplayer,
            Tab,
            ItemDisplayOnly,
            MainPage
        }

        #region Miniplayer/tabs/item display window area
        public string AppNameForGui { get; set; } = "Tormera";

        /// <summary>
        /// Stored layout choice, defaulting to tabs plus miniplayer; the CurrentGuiState getter can
        /// report a different value than this field.
        /// </summary>
        private EGuiState currentGuiState = EGuiState.mvsTabsAndMP;
        public bool ShowAudioOnlyControls { get; set; } = true;
        public bool ShowOnlyVideoPodcasts { get; set; } = false;

        public bool IsChangeProfilesEnabled { get; set; } = true;

        // start with default tab or last selection
        public TormeraTabViews DefaultStartingTab { get; set; } = TormeraTabViews.Miniplayer;

        public EGuiState CurrentGuiState
        {
            get
            {
                // The TV player build always reports tabs-only, so every flag derived from this
                // property behaves as tabs-only there, even though the setter still records the
                // requested state.
                if (TormeraInfo.Instance.IsTormeraTVPlayer)
                    return EGuiState.mvsTabsOnly;
                else
                    return currentGuiState;
            }
            set
            {
                // Only when the stored value changes, raise every computed visibility flag that
                // reads CurrentGuiState, since those properties have no setters of their own to
                // notify bindings.
                if (SetAndNotify(ref currentGuiState, value, "CurrentGuiState"))
                {
                    Notify("CurrentGuiState_AreTabsVisible");
                    Notify("IsTabsAreaVisible");
                    Notify("IsMPAreaVisible");
                    Notify("AreHideMPAndHideTabsButtonsVisible");
                    Notify("IsMPTabsSplitterVisible");
                    Notify("IsMiniplayerOnly");
                    Notify("IsItemDisplayInTabArea");
                    Notify("IsButtonShowLeftPanelVisible");
                    Notify("CurrentGuiState_AreTabsVisible");
                    Notify("IsButtonShowTabsVisible");
                    Notify("IsButtonShowMPVisible");
                }
            }
        }

        /// <summary>
        /// True for the two states that show tabs: tabs with miniplayer, or tabs alone.
        /// </summary>
        public bool CurrentGuiState_AreTabsVisible
        {
            get
            {
                return (CurrentGuiState == EGuiState.mvsTabsAndMP) || (CurrentGuiState == EGuiState.mvsTabsOnly);
            }
        }
        #endregion

        #region Main window
        private bool isMaximized = false;
        public bool IsMaximized
        {
            get
            {
                return isMaximized;
            }

            set
            {
                SetAndNotify(ref isMaximized, value, "IsMaximized");
            }
        }

        #region tabs and miniplayer visibility
        /// <summary>
        /// Hide buttons for each area only make sense while both areas are shown, so they appear
        /// only in the tabs-plus-miniplayer state; the splitter below uses the same test.
        /// </summary>
        public bool AreHideMPAndHideTabsButtonsVisible
        {
            get
            {
                return (CurrentGuiState == EGuiState.mvsTabsAndMP);
            }
        }

        public bool IsMiniplayerOnly
        {
            get
            {
                return (CurrentGuiState == EGuiState.mvsMPOnly);
            }
        }

        /// <summary>
        /// Backing values for the left-panel button logic; both start true, so the show-left-panel
        /// button starts hidden.
        /// </summary>
        private bool userSelected_LeftPanelWide = true;
        private bool isLeftPanelVisible = true;
        /// <summary>
        /// The show-left-panel button appears only when the panel is hidden and the user has not
        /// chosen the wide panel, and never in miniplayer-only state or when left-side tab buttons
        /// are disabled. Example: tabs-only state, buttons enabled, wide false and panel hidden
        /// gives true; setting wide to true then gives false.
        /// </summary>
        public bool IsButtonShowLeftPanelVisible
        {
            get
            {
                if ((CurrentGuiState == EGuiState.mvsMPOnly) || TormeraInfo.Instance.AreLeftSideTabButtonsDisabled)
                    return false;
                else
                    return (!userSelected_LeftPanelWide && !isLeftPanelVisible);
            }
        }

        public bool IsButtonShowTabsVisible
        {
            get
            {
                return (CurrentGuiState == EGuiState.mvsMPOnly);
            }
        }

        /// <summary>
        /// The CurrentGuiState override already makes the TV player report tabs-only, so the
        /// explicit TV player test is what keeps this false there; IsItemDisplayInTabArea below
        /// works the same way.
        /// </summary>
        public bool IsButtonShowMPVisible
        {
            get
            {
                return ((CurrentGuiState == EGuiState.mvsTabsOnly) && !TormeraInfo.Instance.IsTormeraTVPlayer);
            }
        }

        public bool IsItemDisplayInTabArea
        {
            get
            {
                return ((CurrentGuiState == EGuiState.mvsTabsOnly) && !TormeraInfo.Instance.IsTormeraTVPlayer);
            }
        }

        public bool UserSelected_LeftPanelWide
        {
            get
            {
                return userSelected_LeftPanelWide;
            }

            set
            {
                // The setter raises only IsButtonShowLeftPanelVisible, the computed flag whose
                // result this value changes.
                SetAndNotify(ref userSelected_LeftPanelWide, value, "IsButtonShowLeftPanelVisible");
            }
        }

        public bool IsLeftPanelVisible
        {
            get
            {
                // Reports hidden whenever left-side tab buttons are disabled, regardless of the
                // stored value.
                return this.isLeftPanelVisible && !TormeraInfo.Instance.AreLeftSideTabButtonsDisabled;
            }

            set
            {
                // Compares and writes the raw field, not the getter's combined result, then raises
                // this property and the show-button flag that also reads the field.
                if (this.isLeftPanelVisible != value)
                {
                    this.isLeftPanelVisible = value;
                    Notify("IsLeftPanelVisible");
                    Notify("IsButtonShowLeftPanelVisible");
                }
            }
        }

        /// <summary>
        /// The tabs area is visible in every state except miniplayer-only.
        /// </summary>
        public bool IsTabsAreaVisible
        {
            get
            {
                return (CurrentGuiState != EGuiState.mvsMPOnly);
            }
        }

        /// <summary>
        /// The miniplayer area shows when the state includes it: tabs plus miniplayer, or
        /// miniplayer alone.
        /// </summary>
        public bool IsMPAreaVisible
        {
            get
            {
                return (CurrentGuiState == EGuiState.mvsTabsAndMP) || (CurrentGuiState == EGuiState.mvsMPOnly);
            }
        }

        public bool IsMPTabsSplitterVisible
        {
            get
            {
                return (CurrentGuiState == EGuiState.mvsTabsAndMP);
            }
        }

        public double HeightOfTabItemDisplay { get; set; }
        public double HeightOfMPItemDisplay { get; set; }
        public int MiniplayerGridDesiredWidth { get; set; }
        #endregion /// tabs and miniplayer state

        #region ItemDisplay button visibility
        public Rect MainWndRect { get; set; }
        public Rect MainWndItemDisplayOnlyRect { get; set; }
        #endregion
        #endregion

        #region   Tab selection and tab-view flags
        #region Tab Selection

        /// <summary>
        /// In order to avoid one extra level of indirection in XAML binding, 
        /// use getCurrentTormeraTab() in XAML code instead
        /// </summary>
        /// <returns></returns>
        public static TormeraTabs getCurrentTormeraTab()
        {
            // Maps the shared object's current view to the tab that owns it; a view that maps to
            // nothing gives TormeraTabs.Unknown.
            return getTabTypeFromValidViewType(Instance.CurrentTabSelection);
        }

        /// <summary>
        /// Holds the enum's zero value until a view is selected.
        /// </summary>
        private TormeraTabViews currentTabSelection = default(TormeraTabViews);

        public TormeraTabViews CurrentTabSelection
        {
            get
            {
                return currentTabSelection;
            }

            set
            {
                // On an actual change, raise every per-view flag derived from the selection, then
                // let the encoding-profile flags recompute for the new view; nothing runs when the
                // same view is set again.
                if (SetAndNotify(ref currentTabSelection, value, "CurrentTabSelection"))
                {
                    Notify("IsCurrentTabView_Capture");
                    Notify("IsCurrentTabView_Music");
                    Notify("IsCurrentTabView_Music_Search");
                    Notify("IsCurrentTabView_Music_Wishes");
                    Notify("IsCurrentTabView_Music_MyMusic");
                    Notify("IsCurrentTabView_Music_Auto");
                    Notify("IsCurrentTabView_Convert");
                    Notify("IsCurrentTabView_RadioOrWish");
                    Notify("UsePluginsInCurrentMusicTab");
                    Notify("IsSearchUserControlVisibleInCurrentMusicTab");

                    EncodingProfilesViewDependantFlags.Instance.updateEncodingProfilesFlags();
                }
            }
        }
        #endregion Tab Selection

        #region CaptureTab
        /// <summary>
        /// Both capture views, single and all, count as the capture tab.
        /// </summary>
        public bool IsCurrentTabView_Capture
        {
            get
            {
                return (CurrentTabSelection == TormeraTabViews.Capture) || (CurrentTabSelection == TormeraTabViews.CaptureAll);
            }
        }
        #endregion


        #region ConvertTab
        public bool IsCurrentTabView_Convert
        {
            get => CurrentTabSelection == TormeraTabViews.Convert;
        }
        #endregion

        #region RadioAndWishesTab
        /// <summary>
        /// Music_Wishes satisfies both this flag and the music flags, so one selection can make
        /// several flags true at once.
        /// </summary>
        public bool IsCurrentTabView_RadioOrWish
        {
            get => (CurrentTabSelection == TormeraTabViews.Radio) || (CurrentTabSelection == TormeraTabViews.Music_Wishes);
        }
        #endregion

        #region MusicTabs
        /// <summary>
        /// True for any of the four music views; Music_Wishes is also one of the radio-or-wish
        /// views.
        /// </summary>
        public bool IsCurrentTabView_Music
        {
            get => (IsCurrentTabView_Music_Search || IsCurrentTabView_Music_Wishes || IsCurrentTabView_Music_MyMusic) || IsCurrentTabView_Music_Auto;
        }

        public bool IsCurrentTabView_Music_Search
        {
            get
            {
                return (CurrentTabSelection == TormeraTabViews.Music_Search);
            }
            // The setter ignores the value and only re-raises the notification, because the result
            // always follows CurrentTabSelection.
            set { Notify("IsCurrentTabView_Music_Search"); }
        }

        public bool IsCurrentTabView_Music_Wishes
        {
            get
            {
                return (CurrentTabSelection == TormeraTabViews.Music_Wishes);
            }
            set { Notify("IsCurrentTabView_Music_Wishes"); }

        }
        public bool IsCurrentTabView_Music_MyMusic
        {
            get
            {
                return (CurrentTabSelection == TormeraTabViews.Music_MyContent);
            }
            set { Notify("IsCurrentTabView_Music_MyMusic"); }
        }

        public bool IsCurrentTabView_Music_Auto
        {
            get
            {
                return (CurrentTabSelection == TormeraTabViews.Music_Auto);
            }
            set { Notify("IsCurrentTabView_Music_Auto"); }
        }

        private bool usePluginsInWishesTab = false;

        public bool UsePluginsInWishesTab
        {
            get
            {
                // Plugins in the wishes tab count only when the search feature is present;
                // otherwise the stored choice is kept but reported as false.
                return this.usePluginsInWishesTab && TormeraInfo.Instance.HasSearch;
            }

            set
            {
                // Both names are raised because UsePluginsInCurrentMusicTab is computed from this
                // value.
                SetAndNotify(ref usePluginsInWishesTab, value, "UsePluginsInWishesTab", "UsePluginsInCurrentMusicTab");
            }
        }

        /// <summary>
        /// The search view always uses plugins. The wishes view does so only when
        /// UsePluginsInWishesTab is true, which itself needs the search feature. Every other view
        /// gives false.
        /// </summary>
        public bool UsePluginsInCurrentMusicTab
        {
            get => IsCurrentTabView_Music_Search || (IsCurrentTabView_Music_Wishes && UsePluginsInWishesTab);
        }

        private bool showUserControlInWishesTab = true;
        public bool ShowUserControlInWishesTab
        {
            get
            {
                return this.showUserControlInWishesTab;
            }

            set
            {
                SetAndNotify(ref showUserControlInWishesTab, value, "ShowUserControlInWishesTab", "IsSearchUserControlVisibleInCurrentMusicTab");
            }
        }

        /// <summary>
        /// Same pattern as UsePluginsInCurrentMusicTab: always shown in the search view, shown in
        /// the wishes view only when ShowUserControlInWishesTab is set, and hidden elsewhere.
        /// </summary>
        public bool IsSearchUserControlVisibleInCurrentMusicTab
        {
            get => IsCurrentTabView_Music_Search || (IsCurrentTabView_Music_Wishes && ShowUserControlInWishesTab);
        }
        #endregion MusicTabs

        #region MyContentTabs
        public bool IsMOTabsPanelVisible
        {
            get
            {
                // Reads the backing field directly; the panel shows for the music and video
                // my-content views and for Video_Auto.
                switch (this.currentTabSelection)
                {
                    case TormeraTabViews.Music_MyContent:
                    case TormeraTabViews.Video_MyContent:
                    case TormeraTabViews.Video_Auto:
                        return true;
                    default:
                        return false;
                }
            }
        }
        #endregion
        #endregion         Tab selection and tab-view flags

        #region CannotRecordOnLiveDevice message box
        private bool cannotRecordAnything = false;

        public bool CannotRecordAnything
        {
            get { return cannotRecordAnything; }
            set { SetAndNotify(ref cannotRecordAnything, value, "CannotRecordAnything"); }
        }
        private string unavailableDeviceName = string.Empty;
        public string UnavailableDeviceName
        {
            get { return unavailableDeviceName; }
            set { SetAndNotify(ref unavailableDeviceName, value, "UnavailableDeviceName"); }
        }
        #endregion CannotRecordOnLiveDevice message box

        #region Embedded item display support
        private string iconSetName = "Dark";
        public string IconSetName
        {
            get
            {
                return iconSetName;
            }

            set
            {
                SetAndNotify(ref iconSetName, value, "IconSetName");
            }
        }

        private eItemDisplayPosition itemDisplayPosition = eItemDisplayPosition.Miniplayer;
        public eItemDisplayPosition ItemDisplayPosition
        {
            get
            {
                return itemDisplayPosition;
            }
            set
            {
                itemDisplayPosition = value;
            }
        }

        public double MaxHeightAvailableForEmbeddedItemDisplay { get; set; }
        #endregion

        #region Win 8 integration
        private bool isWin8TouchMode = false;

        public bool IsWin8TouchMode
        {
            get
            {
                return isWin8TouchMode;
            }

            set
            {
                SetAndNotify(ref isWin8TouchMode, value, "IsWin8TouchMode");
            }
        }

        private bool tormeraGUIWasDisplayed = false;
        public bool TormeraGUIWasDisplayed
        {
            get
            {
                return tormeraGUIWasDisplayed;
            }

            set
            {
                // A one-way latch: the first true sets the flag and raises
                // TormeraGUIWasDisplayedEvent once. Later true values, and any false, are ignored,
                // so the flag never returns to false.
                if (value && !tormeraGUIWasDisplayed)
                {
                    tormeraGUIWasDisplayed = true;
                    if (TormeraGUIWasDisplayedEvent != null)
                    {
                        TormeraGUIWasDisplayedEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Raised at most once, from the TormeraGUIWasDisplayed setter; handlers attached after
        /// that first true never run.
        /// </summary>
        public event Action TormeraGUIWasDisplayedEvent = null;
        #endregion

        /// <summary>
        /// This size will recalculate percentual design values (e.g. minwidth)
        /// to App chrome absolute size (percentage of available window width);
        /// It should never change;
        /// 
        /// Careful!!! some density correction seems to be needed from XAML!
        /// </summary>
        public Size MainWndStartupSize
        {
            // Always returns the fixed 1480 by 900 size from startupSize.
            get
            {
                return startupSize;
            }
        }

        #region profiles

        private bool isConvertTabInDvdRippingMode = false;

        // valid at startup
        public bool IsConvertTabInDvdRippingMode
        {
            get
            {
                return isConvertTabInDvdRippingMode;
            }

            set
            {
                SetAndNotify(ref isConvertTabInDvdRippingMode, value, "IsConvertTabInDvdRippingMode");
            }
        }

        #region Item Display performance monitor
        // PausePerformanceMonitorMessageBox
        private bool captureSessionWindows_ShowPerformanceMonitor = true;

        public bool CaptureSessionWindows_ShowPerformanceMonitor
        {
            get
            {
                return captureSessionWindows_ShowPerformanceMonitor;
            }
            set
            {
                // Raises both names because the button state below is derived from this flag.
                SetAndNotify(ref captureSessionWindows_ShowPerformanceMonitor, value, "CaptureSessionWindows_ShowPerformanceMonitor", "CaptureSessionWindows_PerformanceMonitorButtonState");
            }
        }

        public int CaptureSessionWindows_PerformanceMonitorButtonState
        {
            get
            {
                // Maps the flag to an index: 0 while the monitor is shown, 1 while it is hidden.
                return this.CaptureSessionWindows_ShowPerformanceMonitor ? 0 : 1;
            }
        }
        // performace monitor, resolution = video quality
        private bool captureSession_PerformanceIssue = false;
        public bool CaptureSession_PerformanceIssue
        {
            get
            {
                return captureSession_PerformanceIssue;
            }

            set
            {
                SetAndNotify(ref captureSession_PerformanceIssue, value, "CaptureSession_PerformanceIssue");
            }
        }
        public int CaptureSession_ResolutionWhenVideoFailed { get; set; }

        private bool captureSession_EncodingError = false;
        public bool CaptureSession_EncodingError
        {
            get
            {
                return captureSession_EncodingError;
            }

            set
            {
                SetAndNotify(ref captureSession_EncodingError, value, "CaptureSession_EncodingError");
            }
        }
        #endregion /// performance monitor and pop from/to tabs

        private bool isDemoLinkVisible = false;
        public bool IsDemoLinkVisible
        {
            get
            {
                // The demo link stays hidden whenever TormeraInfo reports IsDvdNextVersion or
                // IsTormeraTVPlayer, whatever the stored flag says.
                return isDemoLinkVisible && (!TormeraInfo.Instance.IsDvdNextVersion && !TormeraInfo.Instance.IsTormeraTVPlayer);
            }

            set
            {
                SetAndNotify(ref isDemoLinkVisible, value, "IsDemoLinkVisible");
            }
        }

        private string demoLinkTabName;
        public string DemoLinkTabName
        {
            get
            {
                return demoLinkTabName;
            }

            set
            {
                SetAndNotify(ref demoLinkTabName, value, "DemoLinkTabName");
            }
        }
        #endregion profiles

        #region Buy now button - properties for all SKUs with buy now topbar button
        private bool isUpgradeButtonVisible = false;
        public bool IsUpgradeButtonVisible
        {
            get
            {
                // The stored choice is overridden to hidden when IsTormeraTVPlayer is set.
                return isUpgradeButtonVisible && (!TormeraInfo.Instance.IsTormeraTVPlayer);
            }

            set
            {
                SetAndNotify(ref isUpgradeButtonVisible, value, "IsUpgradeButtonVisible");
            }
        }

        private bool isUpgradeButtonEnabled = true;
        public bool IsUpgradeButtonEnabled
        {
            get
            {
                return isUpgradeButtonEnabled;
            }

            set
            {
                SetAndNotify(ref isUpgradeButtonEnabled, value, "IsUpgradeButtonEnabled");
            }
        }

        private string buttonUpgradeCaption = "Buy now!";
        public string ButtonUpgradeCaption
        {
            get
            {
                return buttonUpgradeCaption;
            }

            set
            {
                SetAndNotify(ref buttonUpgradeCaption, value, "ButtonUpgradeCaption");
            }
        }

        private string buttonUpgradeTooltip = string.Empty;
        public string ButtonUpgradeTooltip
        {
            get
            {
                return buttonUpgradeTooltip;
            }

            set
            {
                SetAndNotify(ref buttonUpgradeTooltip, value, "ButtonUpgradeTooltip");
            }
        }

        private EnumBuyNowButtonStateType buttonUpgradeState = EnumBuyNowButtonStateType.AD_ONLY;
        public EnumBuyNowButtonStateType ButtonUpgradeState
        {
            get
            {
                return buttonUpgradeState;
            }

            set
            {
                SetAndNotify(ref buttonUpgradeState, value, "ButtonUpgradeState");
            }
        }

        #endregion

        #region Available Tabs - single point for checking (registering) available app features

        // older version of app installed - shown in Help Menu
        public bool IsThereAnyOlderVersion { get; set; }

        /// <summary>
        /// Registry of tabs: available ones pass isTabAllowed, while hidden ones count only for
        /// isValidComponent. Because these are sets, adding the same tab twice has no effect.
        /// </summary>
        private HashSet<TormeraTabs> availableTabs = new HashSet<TormeraTabs>();
        private HashSet<TormeraTabs> hiddenTabs = new HashSet<TormeraTabs>();

        /// <summary>
        /// Only tabs registered through addAvailableTab pass; hidden tabs do not.
        /// </summary>
        public bool isTabAllowed(TormeraTabs tab)
        {
            return availableTabs.Contains(tab);
        }

        public void addAvailableTab(TormeraTabs tab)
        {
            this.availableTabs.Add(tab);
        }

        public void addHiddenTab(TormeraTabs tab)
        {
            this.hiddenTabs.Add(tab);
        }

        /// <summary>
        /// See Tormera version of function for more details
        /// </summary>
        /// <param name="tab"></param>
        /// <returns></returns>
        public bool isValidComponent(TormeraTabs tab)
        {
            // A tab counts if it was registered in either set.
            return availableTabs.Contains(tab) || hiddenTabs.Contains(tab);
        }

        public bool isValidTabViewSelection(TormeraTabViews tabView)
        {
            switch (tabView)
            {
                // special Miniplayer check to fix late binding in XAML (index out of range due to empty tab list)
                // TormeraTVPlayer.Miniplayer to be checked again later when app is restarted
                case TormeraTabViews.Miniplayer:
                case TormeraTabViews.EPG:
                    {
                        // These two views are decided by the TV player flag alone; the registry is
                        // not consulted for them.
                        return !TormeraInfo.Instance.IsTormeraTVPlayer;
                    }
            }

            // Every other view is valid only if its owning tab was registered as available.
            // Example: Music_Search without the search feature maps to Unknown, so it is valid
            // only if Unknown itself was registered.
            return availableTabs.Contains(getTabTypeFromValidViewType(tabView));
        }

        // Maps a view to the tab it belongs to
        public static TormeraTabs getTabTypeFromValidViewType(TormeraTabViews view)
        {
            // Music views share the Music tab, but some depend on feature flags and fall back to
            // Unknown; views not listed here also give Unknown.
            switch (view)
            {
                case TormeraTabViews.Miniplayer:
                    {
                        return TormeraTabs.MiniPlayer;
                    }
                    
                case TormeraTabViews.Radio:
                    {
                        return TormeraTabs.Radio;
                    }
                    
                case TormeraTabViews.Music_Search:
                    {
                        return TormeraInfo.Instance.HasSearch ? TormeraTabs.Music : TormeraTabs.Unknown;
                    }

                case TormeraTabViews.Music_Wishes:
                    {
                        return TormeraInfo.Instance.HasWishes ? TormeraTabs.Music : TormeraTabs.Unknown;
                    }

                case TormeraTabViews.Music_MyContent:
                    {
                        // Inverted test: the my-content music view drops to Unknown when
                        // IsTormeraUniverse is set.
                        return TormeraInfo.Instance.IsTormeraUniverse ? TormeraTabs.Unknown : TormeraTabs.Music; 
                    }

                case TormeraTabViews.Music_Auto:
                    {
                        return TormeraTabs.Music;
                    }

                case TormeraTabViews.Video_Search:
                    {
                        return TormeraTabs.Video;
                    }

                case TormeraTabViews.Video_MyContent:
                    {
                        return TormeraTabs.VideoMyContent;
                    }

                case TormeraTabViews.Video_Auto:
                    {
                        return TormeraTabs.VideoAuto;
                    }

                case TormeraTabViews.Capture:
                    {
                        return TormeraTabs.Capture;
                    }

                case TormeraTabViews.CaptureAll:
                    {
                        return TormeraTabs.CaptureAll;
                    }

                case TormeraTabViews.Convert:
                    {
                        return TormeraTabs.Convert;
                    }

                case TormeraTabViews.LiveMusic:
                    {
                        return TormeraTabs.LiveMusic;
                    }

                case TormeraTabViews.EPG:
                    {
                        return TormeraTabs.EPG;
                    }

                case TormeraTabViews.Help:
                    {
                        return TormeraTabs.Help;
                    }
            }

            return TormeraTabs.Unknown;
        }
        #endregion AvailableTabs


        #region BL		- Tivo-Slider: Sender selection, that shows/hides stuff 
        // presentation support for overriding TormeraTVPlayer video placeholder show/hide status
        // it is overriden in TormeraTVPlayerStreamingService when pending channel change has fatal errors
        private bool overrideShowVideoPlaceHolderInTormeraTVPlayer = false;
        public bool OverrideShowVideoPlaceHolderInTormeraTVPlayer
        {
            get
            {
                return overrideShowVideoPlaceHolderInTormeraTVPlayer;
            }

            set
            {
                SetAndNotify(ref overrideShowVideoPlaceHolderInTormeraTVPlayer, value, "OverrideShowVideoPlaceHolderInTormeraTVPlayer");
            }
        }
        #endregion
    }
}
