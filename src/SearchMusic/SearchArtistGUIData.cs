/*
 * Presents one artist from an artist search, reading name, weight and UID from the wrapped
 * ArtistData. The picture is loaded on demand: the first read of SearchArtistImage asks ImageCache
 * for it with a callback that assigns the result through the setter.
 */
using NewArtistBrowser;
using System.Windows.Media.Imaging;
using ManagedInterfaces;
using IxroVex.Utils;
using Wishlist;

namespace SearchMusic
{
    public class SearchArtistGUIData : SearchItemBase, IWishableItem
    {
        BitmapImage _image;
        ArtistData artistData = null;
        bool requestedImage = false;
        ArtistWish artistWish = null;

        private SearchArtistGUIData() { }

        public SearchArtistGUIData(ArtistData artistData)
        {
            this.artistData = artistData;
        }


        public double ArtistStrength { get { return artistData.OriginalWeight; } }
        public string SearchArtistName { get { return artistData.ArtistName; } }
        public ArtistData getArtistData() { return artistData; }

        public BitmapImage SearchArtistImage
        {
            get
            {
                // requestedImage stops later reads from sending a second request while the first
                // is pending, or after it delivered null.
                if (_image != null || requestedImage) return _image;

                requestedImage = true;
                ImageCache.Instance.RequestImage(artistData.ImageUriString, (BitmapImage img) => SearchArtistImage = img );
                return _image;
            }
            set
            {
                SetAndNotify(ref _image, value, "SearchArtistImage");
            }
        }

        bool IWishableItem.isWished() {
            return IsWished;
        }

        void IWishableItem.setWished(bool wished) {
            IsWished = wished;
        }

        BaseWish IWishableItem.getWishItem() {
            if (artistWish == null) {
                artistWish = new ArtistWish(artistData.ArtistUID, SearchArtistName);
            }
            return artistWish;
        }
    }
}
