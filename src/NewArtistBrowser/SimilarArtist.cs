/*
 * Wraps one similar artist's data as a bindable row that the wish list can mark as wished and turn
 * into an artist wish. The explicit IWishableItem members go through the IsWished property, so
 * marks made by the wish list also notify bindings.
 */
using ManagedInterfaces;
using Wishlist;

namespace NewArtistBrowser
{
    /// <summary>
    /// An artist similar to the browsed one; can be wished as an artist wish.
    /// </summary>
    public class SimilarArtist : BindableObject, IWishableItem
    {
        private ArtistWish artistWish = null;

        public SimilarArtist(ArtistData data)
        {
            Data = data;
        }

        public ArtistData Data { get; private set; }

        private bool isWished = false;
        public bool IsWished
        {
            get
            {
                return isWished;
            }
            set
            {
                SetAndNotify(ref isWished, value, "IsWished");
            }
        }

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
            // The wish is created on the first call from the artist's UID and name and then
            // reused, so every call returns the same ArtistWish for this row.
            if (artistWish == null)
            {
                artistWish = new ArtistWish(Data.ArtistUID, Data.ArtistName);
            }
            return artistWish;
        }
    }
}
