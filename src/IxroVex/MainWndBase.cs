/*
 * Abstract base for the main WPF window: it declares the window operations a concrete window must
 * supply and implements activation and cross-tab navigation on top of them. The constructor stores
 * the music organizer in MOP.MoTabHolder, seeds the per-tab default views (which reads that
 * organizer, so the order matters) and hooks DialogAPI navigation. Navigation items, whether
 * pushed by the dialog API or read from the registry after a notifier activation, are resolved to
 * a tab view and forwarded to the static NavigateToItemFromOtherTab delegate.
 */
using Dialog_API;
using ManagedInterfaces;
using BelsaTra.RSControls;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Windows;

namespace IxroVex
{
    public abstract class MainWndBase : WPFWindow
    {
        public abstract void ApplyNullChrome();
        public abstract void ApplyChrome();
        public abstract void StartThreadMonitor();
        public abstract void StopThreadMonitor();
        public abstract void AddDataModel(object dataModel);
        public abstract void AddBusinessLogic(object bussinessLogic);
        public abstract void MinimizeOrRestoreMainWndAsync(bool bMinimize);
        public abstract void MoveMainWndToBottomRightAsync();
        public abstract bool switchTab(TormeraTabViews newTab, bool sendStatistics, bool forceAllowTabSwitch, bool useDispatcher);
        public abstract void PauseRotatingBackgrounds();
        public abstract void UnPauseRotatingBackgrounds();
        public abstract void initWindowState();
        public abstract void afterGuiIsDisplayed();
        protected abstract void correctlyPositionMainWindowAtStartup();
        public abstract void RepositionMainWindow(Rect? rRegistry, bool wantFullScreen);
        public abstract void updateGuiOnLicenseChanged();
        public abstract void stopBeforeClosing();
        public abstract void LoadWpfSkin();
        public abstract void ZoomHasChangeInOptions(int newPercent);
        public abstract void reinitTabButtons(IEnumerable<TabButtonSelectionData> tabSelectionModel);
        public abstract List<ZoomFactorStrings> getZoomFactorList();
        public abstract void showStationsRestrictionsDialog();
        public abstract void showFilterSettingsAdvancedDialog();

        /// <summary>
        /// Not assigned in this class; a derived window must set it before the first
        /// activateMainWnd call, which reads isWindowsStartup from it.
        /// </summary>
        protected TormeraKernelBase tormeraKernel = null;
        /// <summary>
        /// Holds, for each top-level tab, the view that tab opens on; initLastActiveViewsMap seeds
        /// one entry per listed tab.
        /// </summary>
        protected Dictionary<TormeraTabs, TormeraTabViews> lastActiveViewsMap = new Dictionary<TormeraTabs, TormeraTabViews>();

        protected MainWndBase(ITormeraInterfaces tormeraInterfaces)
        {
            // Has to come before initLastActiveViewsMap, which calls isOwnCollectionEmpty on this
            // holder.
            MOP.MoTabHolder.MusicOrganizerManaged = tormeraInterfaces.getMusicOrganizerManaged();

            initLastActiveViewsMap();

            // DialogAPI.NavigateToItem is a single static slot, so each window constructed
            // replaces the handler of the one before.
            DialogAPI.NavigateToItem = new Action<object>(onNavigateToItemFromDialogAPI);
        }

        private void initLastActiveViewsMap()
        {
            lastActiveViewsMap[TormeraTabs.RadioTab] = TormeraTabViews.BroadcastViewsTab;
            lastActiveViewsMap[TormeraTabs.MyStuffTab] = TormeraTabViews.MyMusicTab;
            lastActiveViewsMap[TormeraTabs.TopLinksTab] = TormeraTabViews.TopLinksTab_TopSongs;

            // With an empty own collection the TopSongs default is replaced by search results when
            // HasSearch is set, else by the wish list when HasWishes is set; with neither it stays
            // TopSongs.
            if (MOP.MoTabHolder.MusicOrganizerManaged.isOwnCollectionEmpty()) // no songs in own collection
            {
                if (TormeraInfo.Instance.HasSearch)
                    lastActiveViewsMap[TormeraTabs.TopLinksTab] = TormeraTabViews.SearchResultsTab;
                else if (TormeraInfo.Instance.HasWishes)
                    lastActiveViewsMap[TormeraTabs.TopLinksTab] = TormeraTabViews.WishListTab;
            }

            lastActiveViewsMap[TormeraTabs.OnTheGoTab] = TormeraTabViews.OnTheGoRemoteRadioTab;
            lastActiveViewsMap[TormeraTabs.TormeraClubTab] = TormeraTabViews.TormeraClubTab;
            lastActiveViewsMap[TormeraTabs.MyJukeboxTab] = TormeraTabViews.JukeboxTab_Jukebox;
            lastActiveViewsMap[TormeraTabs.SoundCutterTab] = TormeraTabViews.SoundCutterTab_TabView;
            lastActiveViewsMap[TormeraTabs.ImportExportTab] = TormeraTabViews.Importer_HomeView;
            lastActiveViewsMap[TormeraTabs.TvCompanionTab] = TormeraTabViews.TvCompanion_Home;
            lastActiveViewsMap[TormeraTabs.TormeraRoomTab] = TormeraTabViews.TormeraRoom_DownloadView;
            lastActiveViewsMap[TormeraTabs.StreamingTab] = TormeraTabViews.StreamingTab_Home;
            lastActiveViewsMap[TormeraTabs.WizardView] = TormeraTabViews.WizardView;
        }

        public void activateMainWnd()
        {
            // firstGUIActivation is static, so the startup repositioning can happen at most once
            // per process and only when the kernel reports a Windows startup launch; the flag is
            // cleared on the first call either way.
            if (firstGUIActivation && tormeraKernel.isWindowsStartup)
            {
                correctlyPositionMainWindowAtStartup();
            }

            firstGUIActivation = false;

            // Undoes the ShowInTaskbar = false that MainWndCommands sets when minimizing to the
            // tray.
            ShowInTaskbar = true;
            Activate();
        }

        public void activateMainWnd_FromNotifier()
        {
            activateMainWnd();

            WindowState = WindowState.Normal;

            // FOLLOWING LINES HELPS GUARANTEES WINDOW SHOWING ON FRONT
            Topmost = true;
            Topmost = false;

            // this part is because of the Notifier jump actions
            executeNavigationFromNotifierIfAny();
        }

        public bool executeNavigationFromNotifierIfAny()
        {
            // Returns true only when a pending action was found and navigated to; a null item
            // means nothing is pending.
            Object actionItem = ActionSerialization.fromRegistry();
            if (actionItem != null)
            {
                onNavigateToItemFromDialogAPI(actionItem);
                return true;
            }

            return false;
        }

        private void onNavigateToItemFromDialogAPI(Object actionItem)
        {
            // For an item of any other type the method logs and returns early, so this default
            // value is never forwarded.
            TormeraTabViews viewTab = default(TormeraTabViews);
            if (actionItem is BroadcastNavigation)
            {
                viewTab = (actionItem as BroadcastNavigation).getTormeraTab();
            }
            else if (actionItem is MusicSearchItem)
            {
                viewTab = (actionItem as MusicSearchItem).getAudialTab();
            }
            else
            {
                BelsaTra.Utils.Logger.Instance().DialogAPILog(LogLevels.l_ERROR, "onNavigateToItemFromDialogAPI: UNKNOWN item type!");
                return;
            }

            // The static delegate has no null check here, so it must be assigned before any
            // navigation item arrives.
            NavigateToItemFromOtherTab(viewTab, actionItem);
        }

        // wpf skin
        public static event Action SkinChangedEvent = null;
        protected static void OnSkinChanged()
        {
            // With no subscribers the event is null and raising it does nothing.
            if (null != SkinChangedEvent)
            {
                SkinChangedEvent();
            }
        }

        /// <summary>
        /// Receives the resolved tab view and the original item; it starts null and is not assigned
        /// in this class.
        /// </summary>
        public static Action<TormeraTabViews, object /*NavigationType*/> NavigateToItemFromOtherTab = null;

        private static bool firstGUIActivation = true;
    }
}
