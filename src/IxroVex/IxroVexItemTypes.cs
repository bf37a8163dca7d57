/*
 * Defines the list item wrappers built from server jData list items. BroadcastItem carries a
 * broadcast's display fields and drag-and-drop settings. It also keeps a flags value for
 * subscribed and favorite state, from which bindable booleans and icon state numbers are derived,
 * and updateFromListItem refreshes the id, favorite flag, navigation URL and drag settings from a
 * list item. BroadcastLabelItem is created only through tryCreateBroadcastLabelItem, which reads
 * fields per concrete item type (label, genre, date, channel), appends a positive count to the
 * text and clamps negative logo sizes to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jData;
using BelsaTra.Utils;
using IxroVex.Utils;
using IxroVex.BaseServices;
using SolneTor;

namespace IxroVex
{
    /// <summary>
    /// Sendung
    /// </summary>
    public class BroadcastItem : ListItemBase
    {
        /// <summary>
        /// Starts as a state built from two empty strings; subclasses can replace it through the
        /// protected setter.
        /// </summary>
        public SolneTor.BroadcastItemState SolneTortate { get; protected set; } = new SolneTor.BroadcastItemState(string.Empty, string.Empty);

        public BroadcastItem(jData.ListItem listItem)
            : base(listItem)
        {
            // The constructor only sets defaults and hands listItem to the base; ids, favorite and
            // drag values are filled by updateFromListItem.
            this.ItemId = 0;
            this.Is_TVProgram = false;
            DisplayDate = String.Empty;
            TilesLowerBandText_FirstLine_Big = null;
            TilesLowerBandText_FirstLine_Small = null;
            TilesLowerBandText_SecondLine_Big = null;
            TilesLowerBandText_SecondLine_Small = null;
            IsDragable = false; // falsche PropertyChanged-Messages beim Festlegen des truen Wertes vermeiden..
            DragTargetType = string.Empty;

            BroadcastItemLogo = null;
        }
        
        public void updateFromListItem(jData.ListItem listItem)
        {
            if (null != listItem)
            {
                ItemId = listItem.itemID;
                // isFavorite is numeric and only the value 1 marks a favorite; setting IsFavorite
                // changes only the Favorite bit, leaving Subscribed as it is.
                IsFavorite = 1 == listItem.isFavorite;

                NavigationURL = listItem.navigationURL;
                IsDragable = listItem.isDragSource;
                // The drag target type is the runtime type name of this item, so subclasses report
                // their own type rather than BroadcastItem.
                DragTargetType = GetType().ToString();
                // A null or empty list from the server keeps the previously stored drop types
                // instead of clearing them.
                if (null != listItem.dropTargetForTypes && listItem.dropTargetForTypes.Count > 0)
                {
                    dropTargetForTypes = listItem.dropTargetForTypes;
                }
                
            }
        }
        private List<string> dropTargetForTypes = null;
        public bool isDropTargetForType(string type)
        {
            return null != dropTargetForTypes && dropTargetForTypes.Contains(type);
        }
        
        public bool Is_TVProgram { get; protected set; }

        public string DisplayDate { get; protected set; }
        public int DurationMins { get; protected set; }

        public string TilesLowerBandText_FirstLine_Big { get; protected set; }
        public string TilesLowerBandText_FirstLine_Small { get; protected set; }

        public string TilesLowerBandText_SecondLine_Big { get; protected set; }
        public string TilesLowerBandText_SecondLine_Small { get; protected set; }
        
        public int ItemId { get; protected set; }
        public bool IsDragable { get; protected set; }
        public string DragTargetType { get; private set; }

        /// <summary>
        /// The values combine bitwise, so Both equals 3, meaning subscribed and favorite at once.
        /// </summary>
        [Flags]
        public enum SubFavStates { None=0, Subscribed = 1, Favorite = 2, Both = Subscribed+Favorite };

        SubFavStates subFavState = SubFavStates.None;
        public SubFavStates SubFavState
        {
            get { return subFavState; }
            // A change also notifies the three derived properties, since each is computed from
            // this value.
            set { SetAndNotify(ref subFavState, value, "SubFavState", "IsFavorite", "IsSubscribed", "PodcastIconState"); }
        }
        public virtual bool IsFavorite { get { return SubFavState.HasFlag(SubFavStates.Favorite); }  set { if (value) SubFavState |= SubFavStates.Favorite; else SubFavState &= ~SubFavStates.Favorite; } }
        public bool IsSubscribed { get { return SubFavState.HasFlag(SubFavStates.Subscribed); }  set { if (value) SubFavState |= SubFavStates.Subscribed; else SubFavState &= ~SubFavStates.Subscribed; } }
        public int PodcastIconState
        {
            get
            {
                // Subscribed counts only together with Favorite: favorite alone gives 3, favorite
                // and subscribed give 7, and subscribed alone gives 0. A video that is not a TV
                // program adds 0x10, so a favorite video gives 3 + 16 = 19.
                int retVal = 0;
                if (IsFavorite)
                {
                    retVal = 0x02 | 0x01;
                    if (IsSubscribed)
                    {
                        retVal = 0x04 | 0x02 | 0x01;
                    }
                }
                if (IsVideo && !Is_TVProgram)
                {
                    retVal = retVal + 0x10;
                }
                return retVal;
            }
        }
        public int VideoIconState
        {
            get
            {
                // Unlike PodcastIconState, this sets 0x10 for any video, TV programs included.
                return IsVideo ? 0x10 : 0;
            }
        }
        
        public SolneTor.CachedImageBase BroadcastItemLogo { get; protected set; }

        string navigationURL = string.Empty;
        public string NavigationURL
        {
            get { return navigationURL; }
            // ShowFolgenButton is notified too, because it is computed from the URL.
            protected set { SetAndNotify(ref navigationURL, value, "NavigationURL", "ShowFolgenButton"); }
        }

        /// <summary>
        /// True only with more than one episode and a non-empty URL; a single episode or a null URL
        /// hides the button.
        /// </summary>
        public bool ShowFolgenButton { get { return EpisodesCount > 1 && !String.IsNullOrEmpty(NavigationURL); } }
        int episodesCount = 0;
        public int EpisodesCount { get { return episodesCount; } protected set { SetAndNotify(ref episodesCount, value, "EpisodesCountDisplayText"); } }

        public virtual string EpisodesCountDisplayText { get { return episodesCount.ToString(); } }

        /// <summary>
        /// Returns null here; subclasses may override it to supply a concept.
        /// </summary>
        public virtual TormeraConcept getTormeraConcept() { return null; }
    }

    public class BroadcastLabelItem : ListItemBase
    {
        /// <summary>
        /// Private, so instances come only from tryCreateBroadcastLabelItem. It sets the fields
        /// common to all list items and classifies the navigation target by checking radio, then
        /// podcast, then TV, so the first match wins.
        /// </summary>
        private BroadcastLabelItem(jData.ListItem listItem) : base(listItem)
        {
            ItemID = listItem.itemID;
            IsNavigable = !String.IsNullOrEmpty(listItem.navigationURL);
            NavigationURL = listItem.navigationURL;
            // These defaults stay in place for item types that never set them, such as dates and
            // channels for pinning and button style.
            Is_Pinnable = Is_Pinned = false;
            ShowAsButtonInTileModes = false;
            Logo = null;
            LogoHeight = 0;
            LogoWidth = 0;

            if (listItem.isNavigationTargetAreaRadio())
                Type = LabelType.Radio;
            else if (listItem.isNavigationTargetAreaPodcast())
                Type = LabelType.Podcast;
            else if (listItem.isNavigationTargetAreaTV())
                Type = LabelType.TV;
            else Type = LabelType.Unknown;
        }

        public enum LabelType { Unknown, Radio, Podcast, TV }
        public LabelType Type { get; private set; }
        public static BroadcastLabelItem tryCreateBroadcastLabelItem(object obj)
        {
            BroadcastLabelItem retVal = null;
            // Any object that is not a jData.ListItem, null included, yields null.
            jData.ListItem listItem = obj as jData.ListItem;
            if (null != listItem)
            {
                retVal = new BroadcastLabelItem(listItem);
                if (listItem is jData.broadcast.Label)
                {
                    jData.broadcast.Label bLabel = listItem as jData.broadcast.Label;
                    // A label whose navigation target type fails validation is discarded and null
                    // is returned; genres, dates, channels and other list items go through no such
                    // check.
                    if (ValidateJsonHelper.IsNavigationTargetTypeValid(bLabel.navigationTargetType))
                    {
                        retVal.Text = formatTextWithCount(bLabel.text, bLabel.count);
                        retVal.Logo = new Utils.CachedServerImage(bLabel.logo);
                        // A negative size from the server becomes 0, so h = -1 gives LogoHeight 0.
                        retVal.LogoHeight = bLabel.h >= 0 ? bLabel.h : 0;
                        retVal.LogoWidth = bLabel.w >= 0 ? bLabel.w : 0;
                        retVal.ShowAsButtonInTileModes = !string.IsNullOrEmpty(bLabel.customStyle);
                        // Any isPinned value makes the label pinnable, but only 1 marks it pinned,
                        // so isPinned = 0 gives pinnable but not pinned.
                        retVal.Is_Pinnable = bLabel.isPinned.HasValue;
                        retVal.Is_Pinned = 1 == bLabel.isPinned.GetValueOrDefault(0);
                    }
                    else
                    {
                        retVal = null;
                    }
                }
                else if (listItem is jData.broadcast.tv.Genre)
                {
                    jData.broadcast.tv.Genre genre = listItem as jData.broadcast.tv.Genre;
                    retVal.Text = formatTextWithCount(genre.text, genre.count);
                    retVal.Logo = new Utils.CachedServerImage(genre.logo);
                    retVal.LogoHeight = genre.h >= 0 ? genre.h : 0;
                    retVal.LogoWidth = genre.w >= 0 ? genre.w : 0;
                }
                else if (listItem is jData.broadcast.tv.Date)
                {
                    jData.broadcast.tv.Date date = listItem as jData.broadcast.tv.Date;
                    retVal.Text = formatTextWithCount(date.text, date.count);
                }
                else if (listItem is jData.broadcast.tv.Channel)
                {
                    jData.broadcast.tv.Channel chan = listItem as jData.broadcast.tv.Channel;
                    retVal.Text = formatTextWithCount(chan.text, chan.count);
                    retVal.Logo = new Utils.CachedServerImage(chan.logo);
                    retVal.LogoHeight = chan.h >= 0 ? chan.h : 0;
                    retVal.LogoWidth = chan.w >= 0 ? chan.w : 0;
                }
            }
            // Any other ListItem type still returns an item, with Text and Logo left unset.
            return retVal;
        }
        public bool isRadioLabel() { return Type == LabelType.Radio; }
        public bool isPodcastLabel() { return Type == LabelType.Podcast; }
        public bool isTVLabel() { return Type == LabelType.TV; }
        public int ItemID { get; private set; }
        public string Text { get; private set; }
        public SolneTor.CachedImageBase Logo { get; private set; }
        public double LogoHeight { get; private set; }
        public double LogoWidth { get; private set; }
        public bool IsNavigable { get; private set; }
        public string NavigationURL { get; private set; }
        public bool ShowAsButtonInTileModes { get; private set; }
        public bool Is_Pinnable { get; private set; }
        public bool Is_Pinned { get; private set; }

        private static string formatTextWithCount(string text, int count)
        {
            // A count of 0 or less leaves the text unchanged; "News" with count 12 becomes "News
            // (12)".
            return count > 0 ? String.Format("{0} ({1})", text, count) : text;
        }
    }
}
