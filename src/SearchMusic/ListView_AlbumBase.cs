/*
 * Shared base for album rows in the extended search-music list. It wraps an Album, an optional
 * cached cover and a wish entry, and answers the rich-panel and wish-list interfaces from them.
 * Subclasses set AlbumDisplayName in their constructors.
 */
using IxroVex.Utils;
using jData;
using jData.media;
using MOP;
using Wishlist;

namespace SearchMusic
{
    /// <summary>
    /// Base type for Top Hits and Albums items of the extended list.
    /// </summary>
    public abstract class ListView_AlbumBase : SearchMusicItemBase, IRichPanelItem, IWishableItem
    {
        #region *** constructors ***
        protected ListView_AlbumBase(Album albumData, bool isImage, bool isTopHits, BaseWish wishItem)
            : base(albumData, false)
        {
            this.isImage = isImage;
            this.wishItem = wishItem;

            // The cover is loaded only for image rows, so header rows keep AlbumCover null and
            // bindings must cope with a null image.
            AlbumCover = isImage ? new CachedImage(albumData.coverUrl) : null;
            IsTopHits = isTopHits;
        }
        #endregion

        #region *** public fields, properties and methods ***
        public string AlbumDisplayName { get; protected set; }
        public CachedImage AlbumCover { get; protected set; }
        public bool IsTopHits { get; protected set; }

        #region IRichPanelItem implementation
        /// <summary>
        /// Every item is either a header or an image row, never both, and isNormalItem is always
        /// false.
        /// </summary>
        public bool isHeaderItem()
        {
            return !isImage;
        }
        public bool isImageItem()
        {
            return isImage;
        }
        public bool isNormalItem()
        {
            return false;
        }
        public bool displayOnTwoLines()
        {
            return false;
        }
        #endregion IRichPanelItem implementation

        #region IWishableItem implementation
        /// <summary>
        /// The wish state lives in IsWished from the base class; these explicit members are
        /// reachable only through an IWishableItem reference.
        /// </summary>
        bool IWishableItem.isWished()
        {
            return this.IsWished;
        }
        void IWishableItem.setWished(bool wished)
        {
            this.IsWished = wished;
        }
        BaseWish IWishableItem.getWishItem()
        {
            return wishItem;
        }
        #endregion IWishableItem implementation
        #endregion

        #region *** private fields, properties and methods ***
        private bool isImage = false;
        private BaseWish wishItem = null;
        #endregion
    }
}
