/*
 * Holds the view state shared by broadcast list screens and refreshes it from each server list
 * response. updateCommonViewData copies the navigation flags, pin state, base path and accepted
 * drop types, resets the search text for browse lists and re-enables item-size computation on the
 * current tiles panel. Breadcrumbs, list data and search text are bindable and raise change
 * notifications. A search text change between empty and non-empty arms a one-shot flag, so the
 * next isSearchAllowed call returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;

using BelsaTra.RSControls;
using IxroVex.Utils;
using jData.broadcast;
using BelsaTra.Utils;
using jData;

namespace IxroVex
{
    /// <summary>
    /// Basisklasse für ViewModels von Views, die Listen mit BroadcastItems/BroadcastLabelItems darstellen.
    /// Enthält allgemeine Models für BroadcastListen.
    /// </summary>
    public class BroadcastViewDataModel : BindableObject
    {
        public BroadcastViewDataModel()
        {
            CurrentBasePath = string.Empty;
        }

        public string CurrentBasePath { get; protected set; }
        /// <summary>
        /// soll das back-Symbol in der Titelzeile der Ansicht eingeblendet werden?
        /// </summary>
        bool isBackNavigationAllowed = false;
        public bool IsBackNavigationAllowed { get { return isBackNavigationAllowed; } private set { SetAndNotify(ref isBackNavigationAllowed, value, "IsBackNavigationAllowed"); } }

        /// <summary>
        /// soll das home-Symbol in der Titelzeile der Ansicht eingeblendet werden?
        /// </summary>
        bool isHomeNavigationAllowed = false;
        public bool IsHomeNavigationAllowed { get { return isHomeNavigationAllowed; } private set { SetAndNotify(ref isHomeNavigationAllowed, value, "IsHomeNavigationAllowed"); } }
        
        bool isPinButtonEnabled = false;
        public bool IsPinButtonEnabled { get { return isPinButtonEnabled; } private set { SetAndNotify(ref isPinButtonEnabled, value, "IsPinButtonEnabled"); } }
        int pinnedButtonState = 0;
        public int PinnedButtonState { get { return pinnedButtonState; } private set { SetAndNotify(ref pinnedButtonState, value, "PinnedButtonState"); } }

        private List<string> dropTargetForTypes = new List<string>();
        /// <summary>
        /// Returns false when no drop-type list is set, for example after a response whose
        /// data_dropTargetForTypes was null.
        /// </summary>
        public bool isDropTargetForType(string type)
        {
            return null != dropTargetForTypes && dropTargetForTypes.Contains(type);
        }

        public void updateCommonViewData(jData.broadcast.ListView response)
        {
            // Episode list responses skip this block, keeping the base path, navigation flags, pin
            // state and drop types of the previous response.
            if (!(response is jData.broadcast.podcast.EpisodeListView))
            {
                CurrentBasePath = response.basePath;

                IsBackNavigationAllowed = response.isBackEnabled;
                // The home icon is shown on every list except the home list itself.
                IsHomeNavigationAllowed = !response.isHome;
                // isPinned is nullable: null hides the pin button, any value enables it and
                // becomes PinnedButtonState, so isPinned = 1 gives an enabled button with state 1.
                IsPinButtonEnabled = response.isPinned != null;
                PinnedButtonState = response.isPinned.GetValueOrDefault(0);
                dropTargetForTypes = response.data_dropTargetForTypes;
            }
            if (response is jData.broadcast.BrowseListView)
            {
                resetSearchTextTo((response as jData.broadcast.BrowseListView).query);
            }

            // Passes false so that, after new data from the server, the panel no longer suppresses
            // computing its item sizes.
            if (null != CurrentTilesItemsPanel)
            {
                CurrentTilesItemsPanel.setDoNOTcomputeSizeOfItems(false, "response from server");
            }
        }

        #region Breadcrumbs
        List<BreadcrumbItem> breadcrumbs = null;
        public List<BreadcrumbItem> Breadcrumbs
        {
            get { return breadcrumbs; }
            set
            {
                breadcrumbs = value;
                // The first breadcrumb never shows a trailing arrow; Notify is raised even when
                // the list is null or empty.
                if (null != breadcrumbs && breadcrumbs.Count > 0)
                {
                    breadcrumbs[0].ShowArrowAfterBreadcrumb = false;
                }
                Notify("Breadcrumbs");
            }
        }

        public void setBreadcrumbs(List<jData.broadcast.Label> breadcrumbs, Action<BreadcrumbItem> actionOnClicked)
        {
            if (null == breadcrumbs)
            {
                Breadcrumbs = null;
            }
            else
            {
                // The server's label order is inverted, so labels [A, B, C] become breadcrumbs [C,
                // B, A] and C, now first, loses its arrow; every item shares the same click
                // action.
                Breadcrumbs = breadcrumbs.Select(label => new BreadcrumbItem(label, actionOnClicked)).Reverse().ToList();
            }
        }
        #endregion

        #region ItemList
        List<object> currentListData = new List<object>();
        public List<object> CurrentListData { get { return currentListData; } set { SetAndNotify(ref currentListData, value, "CurrentListData"); } }

        /// <summary>
        /// Misc. Params
        /// </summary>
        BelsaTra.RSControls.ListBoxBehaviors.Autoscroll listBoxAutoscrollType = BelsaTra.RSControls.ListBoxBehaviors.Autoscroll.ToBottom;
        public BelsaTra.RSControls.ListBoxBehaviors.Autoscroll ListBoxAutoscrollType { get { return listBoxAutoscrollType; } set { SetAndNotify(ref listBoxAutoscrollType, value, "ListBoxAutoscrollType"); } }
        #endregion

        #region SearchText
        string searchText = string.Empty;
        public string SearchText { get { return searchText; } set { SetAndNotify(ref searchText, value, "SearchText"); } }

        bool ignoreSearchTextChange = false;
        public virtual void resetSearchTextTo(string newText)
        {
            if (SearchText != newText)
            {
                // Only a transition between empty and non-empty arms the flag; changing "abc" to
                // "abd" does not, and equal text changes nothing at all.
                if (String.IsNullOrEmpty(SearchText) || String.IsNullOrEmpty(newText))
                {
                    ignoreSearchTextChange = true;
                    // Beim Anzeigen des HintText in der TextBox wird automatisch die TextBinding Source geupdatet,
                    // auch mit UpdateSourceTrigger=Explicit gibt es keine Möglichkeit abzufragen, warum die Source geupdatet wird.
                    // Deshalb wird die nächste Änderung ignoriert, wenn der Text von leer ~> !leer oder !leer ~> leer wechselt.
                    // http://msdn.microsoft.com/en-us/library/system.windows.data.binding.updatesourcetrigger.aspx
                }
                SearchText = newText;
            }
        }

        public virtual bool isSearchAllowed()
        {
            // The first check consumes the flag, so each armed transition suppresses exactly one
            // search, however late that check comes.
            if (ignoreSearchTextChange)
            {
                ignoreSearchTextChange = false; // ignore only one change!
                return false;
            }
            return true;
        }
        #endregion

        #region TilesPanel and Tiles size tools
        public BroadcastViewsTilesInfo TilesInfo { get; } = new BroadcastViewsTilesInfo();

        BelsaTra.RSControls.VirtualWrapPanelWithTilesAndLines currentTilesItemsPanel = null;
        public BelsaTra.RSControls.VirtualWrapPanelWithTilesAndLines CurrentTilesItemsPanel
        {
            get { return currentTilesItemsPanel; }
            set
            {
                currentTilesItemsPanel = value;
                // Every assignment, including null, calls the overridable hook, so subclasses can
                // set the extra-large tile width for each newly assigned panel.
                setUseExtraLargeTileWidthInCurrentPanel();
            }
        }
        protected virtual void setUseExtraLargeTileWidthInCurrentPanel()
        {
        }

        public bool DisableComputeItemsSizeOnResize = true;
        #endregion
    }
}
