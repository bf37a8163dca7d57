/*
 * Base classes for rows in the search result list. SearchItemBase adds a notifying wished flag.
 * SearchMusicItemBase wraps a ListItem, defines equality by concrete type plus itemID, offers an
 * identity-based comparer and forwards ShowAll to an optional handler. SearchMusicGroupBase adds a
 * collection of child SearchResultData together with expanded, empty-style and show-less state.
 * The data model's HashSet de-duplication relies on this equality.
 */
using IxroVex.TormeraServerAPI;
using BelsaTra.Utils;
using jData.media;
using RS.UI;
using RS.Utils.Execution;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using SolneTor;
using System.Runtime.CompilerServices;
using IxroVex.TormeraEvents;
using BelsaTra.Localization;
using BelsaTra.Renderers;
using BelsaTra.UI.Controls;
using jData;
using jData.Holders;
using Wishlist;

namespace SearchMusic
{
    public abstract class SearchMusicGroupBase : SearchMusicItemBase
    {
        public ObservableCollection<SearchResultData> SearchResults { get; private set; }

        public bool IsWishableAsTrack { get; private set; }

        private bool _isEmptyGroup = false;      // if group has no valid results
        private bool showLessBtnOnSameListItem = false;

        /// <summary>
        /// Groups start collapsed, are not playable themselves and start with an empty
        /// SearchResults collection.
        /// </summary>
        protected SearchMusicGroupBase(ListItem listItem, bool  isWishableAsTrack, bool canBeDisplayedOnTwoLines) : base(listItem, canBeDisplayedOnTwoLines)
        {
            this.SearchResults = new ObservableCollection<SearchResultData>();
            this.IsWishableAsTrack = isWishableAsTrack;
            this.IsPlayable = false;
            this.WasExpanded = false;
        }

        public bool WasExpanded
        {
            get;set;
        }

        public int GroupID
        {
            // Requires ListItemData to be a CommonDataListItem; the cast throws otherwise.
            get { return ((CommonDataListItem)ListItemData).itemID; }
        }

        public bool HasMoreAvailable
        {
            get 
            { 
                // Only Track and Artist data carry the flag; any other data reads false.
                if (ListItemData is Track)
                {
                    return (ListItemData as Track).moreAvailable;
                }

                if (ListItemData is Artist)
                {
                    return (ListItemData as Artist).moreAvailable;
                }

                return false;
            }
        }


        public bool UseDisabledEmptyGroupStyle
        {
            get { return _isEmptyGroup; }
            set
            {
                SetAndNotify(ref _isEmptyGroup, value, "UseDisabledEmptyGroupStyle");
            }
        }

        public bool ShowLessBtnOnSameListItem
        {
            get
            {
                return showLessBtnOnSameListItem;
            }
            set
            {
                // Compared by hand so that Notify fires only on a real change.
                if (value != showLessBtnOnSameListItem)
                {
                    showLessBtnOnSameListItem = value;
                    Notify("ShowLessBtnOnSameListItem");
                }
            }
        }

    }   // end of class: SearchMusicGroupBase


    public class SearchItemBase : ItemDisplayData
    {
        public virtual bool IsWished
        {
            get { return isWished; }
            set
            {
                this.SetAndNotify(ref isWished,value, "IsWished");
            }
        }

        protected bool isWished = false;
    }   // end of class: SearchItemBase


    public abstract class SearchMusicItemBase : SearchItemBase, IEquatable<SearchMusicItemBase>, MOP.IRichPanelItem
    {
        /// <summary>
        /// Called by ShowAll; while it is unset, ShowAll does nothing.
        /// </summary>
        public ShowAllHandler showAllHandler = null;

        public ListItem ListItemData
        {
            get;
            private set;
        }

        public SearchMusicItemBase(ListItem listItem, bool canBeDisplayedOnTwoLines)
        {
            this.ListItemData = listItem;
            this.CanBeDisplayedOnTwoLines = canBeDisplayedOnTwoLines;
        }

        public bool CanBeDisplayedOnTwoLines
        {
            get;
            private set;
        }
    
        /// <summary>
        /// Compares by identity, for collections that must keep distinct rows with equal ids apart,
        /// which the Equals override below would merge.
        /// </summary>
        public static EqualityComparer<SearchMusicItemBase> ReferenceComparer { get; } = new ReferenceEqualityComparer();

        public bool Equals(SearchMusicItemBase other)
        {
            // Equal means the same runtime type and the same itemID, so a track row and a group
            // row with one id differ. Both ListItemData values must be CommonDataListItem, or the
            // cast throws.
            return (other != null
               && other.GetType().Equals(this.GetType())
               && ((CommonDataListItem)this.ListItemData).itemID == ((CommonDataListItem)other.ListItemData).itemID);
        }
        public override bool Equals(object obj)
        {
            return (obj is SearchMusicItemBase && this.Equals(obj as SearchMusicItemBase));
        }
        private class ReferenceEqualityComparer : EqualityComparer<SearchMusicItemBase>
        {
            public override bool Equals(SearchMusicItemBase x, SearchMusicItemBase y) => (ReferenceEquals(x, y));

            /// <summary>
            /// RuntimeHelpers.GetHashCode gives the identity hash and ignores the itemID-based
            /// override.
            /// </summary>
            public override int GetHashCode(SearchMusicItemBase obj) => RuntimeHelpers.GetHashCode(obj);
        }

        /// <summary>
        /// Hashes by itemID, consistent with Equals; a null ListItemData hashes to 0.
        /// </summary>
        public override int GetHashCode() => ((CommonDataListItem)this.ListItemData)?.itemID ?? 0;


        #region   control methods



        public virtual void ShowAll(int groupID)
        {
            if (showAllHandler != null)
            {
                showAllHandler(groupID);
            }
        }
        #endregion

        #region things to implement by next if search view flattens rows into columns

        /// <summary>
        /// Identifies header items
        /// </summary>
        public virtual bool isHeaderItem()
        {
            // Defaults describe a normal one-line row that is neither header nor image; subclasses
            // override them.
            return false;
        }

        /// <summary>
        /// Identifies items displaying an image
        /// </summary>
        public virtual bool isImageItem()
        {
            return false;
        }

        /// <summary>
        /// Identifies normal items
        /// </summary>
        public virtual bool isNormalItem()
        {
            return true;
        }

        /// <summary>
        /// Two-line-items must have their own column
        /// </summary>
        public virtual bool displayOnTwoLines()
        {
            return false;
        }


        #endregion

    } // end of class: SearchMusicItemBase


}
