/*
 * Holds one search result row, built either from a plugin's server result or from a track of the
 * own collection, with display flags the list binds to through change notifications. Both
 * constructors pass into initFromServerData, which fills the texts, marks the row playable,
 * requests the cover and links the parent group. The parent group drives the mixed row's "more"
 * button through ParentGroup_WasExtendedChanged. The wishlist reads the row through the explicit
 * IWishableItem members, which create the track wish lazily from the parent track's wish.
 */
using System.Windows.Media.Imaging;
using jData.media;
using IxroVex.Utils;
using SolneTor;
using Wishlist;

namespace SearchMusic
{
    /// <summary>
    /// One found version of a track (from a search plugin or from the own music collection),
    /// shown below its group.
    /// In best-only mode a group with one result is shown as this row alone ("mixed item"),
    /// taking over the group title and its "show more" button. The search operation adds the row
    /// to its group.
    /// </summary>
    public class SearchResultData : SearchMusicItemBase, IWishableItem
    {
        /// <summary>
        /// Created on the first getWishItem call and reused after that, so the wish keeps the
        /// Artist and Title the row had at that moment.
        /// </summary>
        private TrackWish trackWish = null;

        /// <summary>
        /// Plugin is set before the shared initialisation, so it is already known when the texts
        /// and cover are filled.
        /// </summary>
        public SearchResultData(TrackSearchResult searchResult, SearchMusicGroupBase parentGroup, SearchPluginInfo plugin, bool canBeDisplayedOnTwoLines, bool isBestOnlyMode)
            : base(searchResult, canBeDisplayedOnTwoLines)
        {
            Plugin = plugin;
            initFromServerData(searchResult.title, searchResult.artist, searchResult.album, searchResult.coverUrl, parentGroup);
        }

        /// <summary>
        /// A result from the own collection has no plugin; a null Plugin is what marks it as such.
        /// </summary>
        public SearchResultData(LocalTrack localTrack, SearchMusicGroupBase parentGroup, bool canBeDisplayedOnTwoLines)
            : base(localTrack, canBeDisplayedOnTwoLines)
        {
            Plugin = null;
            initFromServerData(localTrack.title, localTrack.artist, localTrack.album, localTrack.coverUrl, parentGroup);
        }

        /// <summary>
        /// A null title or artist becomes an empty string, so ToString and the wish never see null,
        /// while a null album is kept as null. ParentGroup is set last, after the cover request has
        /// been started.
        /// </summary>
        private void initFromServerData(string title, string artist, string album, string coverUrl, SearchMusicGroupBase parentGroup)
        {
            Title = title ?? string.Empty;
            Artist = artist ?? string.Empty;
            Album = album;
            IsPlayable = true;
            setCoverUrl(coverUrl);

            ParentGroup = parentGroup;
        }

        /// <summary>
        /// Plugin that found the result; null for own tracks or an unknown plugin.
        /// </summary>
        public SearchPluginInfo Plugin { get; private set; }

        public SearchMusicGroupBase ParentGroup { get; private set; }

        /// <summary>
        /// Kernel item of the recording/download started for this result; null until then.
        /// </summary>
        private ManagedSolneTortate tormeraItem = null;
        public ManagedSolneTortate TormeraItem
        {
            get
            {
                return tormeraItem;
            }
            set
            {
                SetAndNotify(ref tormeraItem, value, "TormeraItem");
            }
        }

        private bool isMixedItem = false;
        /// <summary>
        /// True when the row stands alone for a one-result group in best-only mode; only then does
        /// ParentGroup_WasExtendedChanged change the "more" button.
        /// </summary>
        public bool IsMixedItem
        {
            get
            {
                return isMixedItem;
            }
            set
            {
                SetAndNotify(ref isMixedItem, value, "IsMixedItem");
            }
        }

        private bool isIndentedToLeft = false;
        public bool IsIndentedToLeft
        {
            get
            {
                return isIndentedToLeft;
            }
            set
            {
                SetAndNotify(ref isIndentedToLeft, value, "IsIndentedToLeft");
            }
        }

        private bool isTrackNumberVisible = false;
        public bool IsTrackNumberVisible
        {
            get
            {
                return isTrackNumberVisible;
            }
            set
            {
                SetAndNotify(ref isTrackNumberVisible, value, "IsTrackNumberVisible");
            }
        }

        private bool showMoreBtnOnSameListItem = false;
        public bool ShowMoreBtnOnSameListItem
        {
            get
            {
                return showMoreBtnOnSameListItem;
            }
            set
            {
                SetAndNotify(ref showMoreBtnOnSameListItem, value, "ShowMoreBtnOnSameListItem");
            }
        }

        private bool canHaveWishIcon = false;
        public bool CanHaveWishIcon
        {
            get
            {
                return canHaveWishIcon;
            }
            set
            {
                SetAndNotify(ref canHaveWishIcon, value, "CanHaveWishIcon");
            }
        }

        private bool hasExtraInfoLoaded = false;
        public bool HasExtraInfoLoaded
        {
            get
            {
                return hasExtraInfoLoaded;
            }
            set
            {
                SetAndNotify(ref hasExtraInfoLoaded, value, "HasExtraInfoLoaded");
            }
        }

        private bool isExtraInfoLoading = false;
        public bool IsExtraInfoLoading
        {
            get
            {
                return isExtraInfoLoading;
            }
            set
            {
                SetAndNotify(ref isExtraInfoLoading, value, "IsExtraInfoLoading");
            }
        }

        private int bitrate = 0;
        public int Bitrate
        {
            get
            {
                return bitrate;
            }
            set
            {
                SetAndNotify(ref bitrate, value, "Bitrate");
            }
        }

        /// <summary>
        /// A combined (mixed) row shows "less" instead of "more" once its group was expanded.
        /// </summary>
        public void ParentGroup_WasExtendedChanged(bool wasExpanded)
        {
            if (IsMixedItem)
            {
                // Example: a collapsed group (wasExpanded false) whose HasMoreAvailable is true
                // gives true; an expanded group gives false. A null ParentGroup counts as nothing
                // more available, which also gives false.
                ShowMoreBtnOnSameListItem = !wasExpanded && (ParentGroup?.HasMoreAvailable ?? false);
            }
        }

        /// <summary>
        /// Loads the cover asynchronously; an empty url keeps the current picture.
        /// </summary>
        public void setCoverUrl(string coverUrl)
        {
            if (!string.IsNullOrEmpty(coverUrl))
            {
                // The callback sets PrimaryPicture when the cache delivers the image, so the row
                // keeps its current picture until then.
                ImageCache.Instance.RequestImage(coverUrl, (BitmapImage img) => PrimaryPicture = img);
            }
        }

        public override string ToString()
        {
            // For Artist "A" and Title "B" this gives "SearchResult[A - B]".
            return "SearchResult[" + Artist + " - " + Title + "]";
        }

        /// <summary>
        /// The interface members map onto the base's IsWished flag.
        /// </summary>
        bool IWishableItem.isWished()
        {
            return IsWished;
        }

        void IWishableItem.setWished(bool wished)
        {
            IsWished = wished;
        }

        BaseWish IWishableItem.getWishItem()
        {
            if (trackWish == null)
            {
                // Only a SearchTrackData parent supplies a uid, the WishUid of that parent's own
                // wish; any other parent, or a null one, gives null.
                trackWish = new TrackWish(ParentGroup is SearchTrackData ? ((IWishableItem)ParentGroup).getWishItem().WishUid : null, Artist, Title);
            }
            return trackWish;
        }
    }
}
