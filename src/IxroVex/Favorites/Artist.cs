/*
 * Wraps a jData.media.Artist record as a bindable favorite item whose id, UID and name are read
 * straight from the current record. SetArtist swaps in a new record and raises notifications so
 * bound views refresh.
 */
using IxroVex.Utils;
using ManagedInterfaces;

namespace IxroVex.Favorites
{
    /// <summary>
    /// Represents a base view model for an artist item.
    /// </summary>
    public class Artist : BindableObject, IFavoriteItem
    {
        jData.media.Artist artist;

        CachedServerImage image;

        public Artist(jData.media.Artist artist)
        {
            this.artist = artist;

            // The cover image is built once here from coverUrl and is rebuilt only by SetArtist.
            this.image = new CachedServerImage(artist.coverUrl);
        }

        public int ItemId
        {
            get { return artist.itemID; }
        }

        public string Uid
        {
            get { return artist.artistUID; }
        }

        public string Name
        {
            get { return artist.artist; }
        }

        public CachedServerImage Image
        {
            get { return image; }
            set { SetAndNotify(ref image, value, "Image"); }
        }

        internal void SetArtist(jData.media.Artist artist)
        {
            this.artist = artist;
            // Name is computed from the record and has no backing field, so its change must be
            // announced by hand. Image then announces itself through its own setter.
            Notify("Name");
            this.Image = new CachedServerImage(artist.coverUrl);
        }
    }
}
