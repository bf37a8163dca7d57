namespace Wishlist
{
    /// <summary>
    /// Wish for a single track of an artist. Artist and title are never null.
    /// </summary>
    public class TrackWish : BaseWish
    {
        public TrackWish(string wishUid, string artist, string title)
            : base(wishUid)
        {
            Artist = artist ?? string.Empty;
            Title = title ?? string.Empty;
        }

        public string Title { get; private set; }

        protected override bool compareArtistAndTitle(BaseWish otherWish)
        {
            if (otherWish is TrackWish trackWish)
            {
                // Both artist and title must match, ignoring case.
                return Artist.ToLowerInvariant() == trackWish.Artist.ToLowerInvariant() &&
                       Title.ToLowerInvariant() == trackWish.Title.ToLowerInvariant();
            }
            else
            {
                return false;
            }
        }

        public override string toLog()
        {
            return $"track wish [artist = '{Artist}'][track = '{Title}']" + base.toLog();
        }

        public override string getNameForNewWishlistCreatedFromThisWish()
        {
            return Title;
        }
    }
}
