/*
 * View-model state for the TV programs page: selection, left-panel filter and items, ordering,
 * program-details panel fields, available countries and a capture data model. Most of it raises
 * property-changed notifications through the base class so the view can bind to it. The
 * two-columns flag is stored in the TV programs config instead of a field. TVProgramsLeftViewItem
 * turns a channel, date or genre list item from the server into a bindable left-panel row with
 * text and count, an optional logo and the id string sent back to the server.
 */
using System.Collections.Generic;
using SolneTor;
using IxroVex;
using jData;
using jData.broadcast.tv;

using jData.jRapidObjects;
using ManagedInterfaces;
using System.Collections.ObjectModel;

namespace TVPrograms
{
    public class TVProgramsDataModel : BroadcastViewDataModel
    {
        #region experimental
        private Capture.ICaptureVideoDataModel videoCaptureDataModel = null;

        public Capture.ICaptureVideoDataModel VideoCaptureDataModel
        {
            get
            {
                return videoCaptureDataModel;
            }
            set
            {
                SetAndNotify(ref videoCaptureDataModel, value, nameof(VideoCaptureDataModel));
            }
        }
        #endregion experimental

        #region TwoColumnsView
        /// <summary>
        /// Reads and writes the config singleton directly, so the value lives in the config and is
        /// not held by this model. The property is virtual, so a subclass can override it.
        /// </summary>
        public virtual bool IsTwoColumnsViewOn
        {
            get
            {
                return ManagedConfig.TVProgramsConfig.Instance.ShowTwoColumnsView;
            }
            set
            {
                // Writes and notifies only on a real change, so assigning the current value leaves
                // the config untouched.
                if (ManagedConfig.TVProgramsConfig.Instance.ShowTwoColumnsView != value)
                {
                    ManagedConfig.TVProgramsConfig.Instance.ShowTwoColumnsView = value;
                    Notify("IsTwoColumnsViewOn");
                }
            }
        }
        #endregion TwoColumnsView

        #region IsProgramDetailsView
        private bool isProgramDetailsView = false;
        public bool IsProgramDetailsView
        {
            get
            {
                return isProgramDetailsView;
            }
            set
            {
                SetAndNotify(ref isProgramDetailsView, value, nameof(IsProgramDetailsView));
            }
        }
        #endregion IsProgramDetailsView

        #region PreviewPanel_Headline
        private string programDetailsViewHeadline = string.Empty;
        public string ProgramDetailsView_Headline
        {
            get
            {
                return programDetailsViewHeadline;
            }
            set
            {
                SetAndNotify(ref programDetailsViewHeadline, value, nameof(ProgramDetailsView_Headline));
            }
        }
        #endregion PreviewPanel_Headline

        #region PreviewPanel_IsFavorite
        private bool programDetailsView_IsFavorite = true;
        public bool ProgramDetailsView_IsFavorite
        {
            get
            {
                return programDetailsView_IsFavorite;
            }
            set
            {
                SetAndNotify(ref programDetailsView_IsFavorite, value, nameof(ProgramDetailsView_IsFavorite));
            }
        }
        #endregion PreviewPanel_IsFavorite

        #region PreviewPanel_ItemId
        /// <summary>
        /// Plain auto-property with no notification; bindings do not see later changes to it or to
        /// ProgramDetailsView_ProgramUID.
        /// </summary>
        public int ProgramDetailsView_ItemId { get; set; }
        #endregion PreviewPanel_ItemId

        #region PreviewPanel_ProgramUID
        public string ProgramDetailsView_ProgramUID { get; set; }
        #endregion PreviewPanel_ProgramUID


        #region SelectedTVItem
        private object selectedTVItem = null;
        public object SelectedTVItem
        {
            get
            {
                return selectedTVItem;
            }
            set
            {
                // Compared by reference, so assigning the same object again raises nothing.
                if (selectedTVItem != value)
                {
                    selectedTVItem = value;
                    Notify(nameof(SelectedTVItem));

                    // Only a TVProgramItem that is not a single episode is remembered. Selecting
                    // null, another type or a single episode keeps the previous
                    // LastProgramSelectedByUser.
                    if (selectedTVItem is TVProgramItem && !(selectedTVItem as TVProgramItem).IsSingleEpisode)
                    {
                        lastProgramSelectedByUser = selectedTVItem as TVProgramItem;
                    }
                }
            }
        }


        private TVProgramItem lastProgramSelectedByUser = null;
        /// <summary>
        /// Read-only and without a notification of its own; it changes only through the
        /// SelectedTVItem setter.
        /// </summary>
        public TVProgramItem LastProgramSelectedByUser
        {
            get { return lastProgramSelectedByUser; }
        }
        #endregion SelectedTVItem

        #region CurrentLeftViewFilter
        private LeftViewFilterType currentLeftViewFilter = LeftViewFilterType.Channels;
        public LeftViewFilterType CurrentLeftViewFilter
        {
            get
            {
                return currentLeftViewFilter;
            }
            set
            {
                // Also names IsFavoritesSelected so bindings re-read it, although that flag has
                // its own field and setter and is not derived from the filter.
                SetAndNotify(ref currentLeftViewFilter, value, nameof(CurrentLeftViewFilter), nameof(IsFavoritesSelected));
            }
        }

        /// <summary>
        /// Starts at -1 until a caller assigns an id.
        /// </summary>
        public int FavoriteItemId { get; set; } = -1;

        private bool isFavoritesSelected = false;
        public bool IsFavoritesSelected
        {
            get
            {
                return isFavoritesSelected;
            }
            set
            {
                SetAndNotify(ref isFavoritesSelected, value, nameof(IsFavoritesSelected));
            }
        }
        #endregion CurrentLeftViewFilter

        #region LeftViewItems
        private List<TVProgramsLeftViewItem> leftViewItems = new List<TVProgramsLeftViewItem>();
        public List<TVProgramsLeftViewItem> LeftViewItems
        {
            get
            {
                return leftViewItems;
            }
            set
            {
                // Always notifies, even for the same list. List<T> raises no change events, so
                // assigning a new list is how the view learns of new items.
                leftViewItems = value;
                Notify(nameof(LeftViewItems));
            }
        }
        #endregion LeftViewItems

        #region IsLeftViewSelectionChangeHandlingAllowed
        /// <summary>
        /// Plain flag without change notification; it defaults to false.
        /// </summary>
        public bool IsLeftViewSelectionChangeHandlingAllowed { get; set; }
        #endregion IsLeftViewSelectionChangeHandlingAllowed

        #region CurrentOrderType
        private ItemsOrderType currentItemOrderType = ItemsOrderType.ranking;
        public ItemsOrderType CurrentItemOrderType
        {
            get
            {
                return currentItemOrderType;
            }
            set
            {
                SetAndNotify(ref currentItemOrderType, value, nameof(CurrentItemOrderType));
            }
        }
        #endregion CurrentOrderType


        #region TvCountries
        /// <summary>
        /// Get-only, so the same collection lives as long as the model; updates go through Add,
        /// Remove or Clear, which ObservableCollection reports to the view.
        /// </summary>
        public ObservableCollection<TvCountryItem> TvCountries { get; } = new ObservableCollection<TvCountryItem>();
        #endregion TvCountries


        #region CurrentTvCountryCode
        private string currentTvCountryCode;

        public string CurrentTvCountryCode
        {
            get
            {
                return currentTvCountryCode;
            }
            set
            {
                SetAndNotify(ref currentTvCountryCode, value, nameof(CurrentTvCountryCode));
            }
        }
        #endregion CurrentTvCountryCode
    }

    /// <summary>
    /// Left-panel row built once from a server list item; afterwards only IsSelected can change,
    /// and it raises no notification.
    /// </summary>
    public class TVProgramsLeftViewItem : BindableObject
    {
        public TVProgramsLeftViewItem(ListItem item, bool isSelected)
        {
            Logo = null;
            LogoHeight = 0;
            LogoWidth = 0;
            DisplayText = string.Empty;

            // The cast runs before the type checks, so every item must be a CommonDataListItem or
            // the constructor throws InvalidCastException; for example, itemID 42 becomes "42".
            ValueForServer = ((CommonDataListItem)item).itemID.ToString();
            IsSelected = isSelected;

            // Channel and Genre rows get a cached logo and a size with negative dimensions clamped
            // to 0. A Date row gets only text, and any other type keeps the empty text and null
            // logo set above.
            if (item is jData.broadcast.tv.Channel)
            {
                jData.broadcast.tv.Channel channel = item as jData.broadcast.tv.Channel;
                DisplayText = formatTextWithCount(channel.text, channel.count);
                Logo = new IxroVex.Utils.CachedServerImage(channel.logo);
                LogoHeight = channel.h >= 0 ? channel.h : 0;
                LogoWidth = channel.w >= 0 ? channel.w : 0;
            }
            else if (item is jData.broadcast.tv.Date)
            {
                DisplayText = formatTextWithCount((item as jData.broadcast.tv.Date).text, (item as jData.broadcast.tv.Date).count);
                //do nothing else on the Date item     
            }
            else if (item is jData.broadcast.tv.Genre)
            {
                jData.broadcast.tv.Genre genre = item as jData.broadcast.tv.Genre;
                DisplayText = formatTextWithCount(genre.text, genre.count);
                Logo = new IxroVex.Utils.CachedServerImage(genre.logo);
                LogoHeight = genre.h >= 0 ? genre.h : 0;
                LogoWidth = genre.w >= 0 ? genre.w : 0;
            }
        }

        public string DisplayText { get; private set; }
        public CachedImageBase Logo { get; private set; }
        public double LogoHeight { get; private set; }
        public double LogoWidth { get; private set; }
        public string ValueForServer { get; private set; }
        public bool IsSelected { get; set; }

        /// <summary>
        /// Appends the count in brackets only when it is positive: ("News", 12) gives "News (12)",
        /// while a count of 0 or less returns the text unchanged.
        /// </summary>
        private string formatTextWithCount(string text, int count)
        {
            return count > 0 ? string.Format("{0} ({1})", text, count) : text;
        }
    }

}
