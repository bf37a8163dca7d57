/*
 * Defines three search proposal kinds. Artist and artist-track proposals derive from
 * WishableSearchProposalItem and can produce a wish and a TormeraConcept, while the track proposal
 * carries only its uid and title. Each constructor passes its SearchProposals kind to the base and
 * sets the display text itself. getMainItemUid and hasSameProposalData both rely on the same
 * single uid.
 */
namespace BelsaTra.ArtistBrowser
{
    /// <summary>
    /// Proposal for an artist.
    /// </summary>
    public class ArtistProposal : WishableSearchProposalItem
    {
        public ArtistProposal(string artistUid, string artistName, string coverUrl) : base(SearchProposals.Artist)
        {
            ArtistUid = artistUid;
            ArtistName = artistName;
            CoverUrl = coverUrl;
            SearchProposal_DisplayText = artistName;
            // The 'as' cast leaves the placeholder null if the resource is not an ImageSource.
            SearchProposal_PlaceholderImageSource = BelsaTra.Utils.GUIUtils.GetResource("ic_image_artist_none") as System.Windows.Media.ImageSource;
            SearchProposal_DisplayImageSource = EvaluateAndSetImage(coverUrl);
        }

        /// <summary>
        /// Artist browser data supplies the cover URI string.
        /// </summary>
        public ArtistProposal(NewArtistBrowser.ArtistData artist) : this(artist.ArtistUID, artist.ArtistName, artist.ImageUriString)
        {
        }

        /// <summary>
        /// Music search artists come without a cover URL, so EvaluateAndSetImage receives null.
        /// </summary>
        public ArtistProposal(Dialog_API.MusicSearchArtist artist) : this(artist.ArtistUID, artist.ArtistName, null)
        {
        }

        public string ArtistUid { get; private set; }
        public string ArtistName { get; private set; }
        public string CoverUrl { get; private set; }

        public override string getMainItemUid()
        {
            return ArtistUid;
        }

        public override SearchMusic.CompilationGuiItemData getTopPicksItem()
        {
            // Of the three classes only the artist proposal builds a top-picks item, of the
            // TopPicks_similarTo type, from its uid and name.
            return new SearchMusic.CompilationGuiItemData(CompilationProposal.eItemType.TopPicks_similarTo, ArtistUid, ArtistName);
        }

        protected override bool hasSameProposalData(SearchProposalItem other)
        {
            // other must be an ArtistProposal, or the cast throws InvalidCastException.
            // string.Equals compares ordinally and treats two null uids as equal.
            return string.Equals(ArtistUid, ((ArtistProposal)other).ArtistUid);
        }

        protected override Wishlist.BaseWish createWishItem()
        {
            return new Wishlist.ArtistWish(ArtistUid, ArtistName);
        }

        protected override IxroVex.TormeraConcept createTormeraConcept()
        {
            // The concept constructor takes the name before the uid, the reverse of this class's
            // constructor.
            return new IxroVex.TormeraConcept_Artist(ArtistName, ArtistUid);
        }
    }

    /// <summary>
    /// Proposal for a track of a given artist.
    /// </summary>
    public class ArtistTrackProposal : WishableSearchProposalItem
    {
        public ArtistTrackProposal(string artistUid, string artistName, string trackUid, string trackName) : base(SearchProposals.ArtistTrack)
        {
            ArtistUid = artistUid;
            ArtistName = artistName;
            TrackUid = trackUid;
            TrackName = trackName;
            // For example, artist "A" and track "B" give "A - B". A null track name leaves "A - ".
            SearchProposal_DisplayText = string.Format("{0} - {1}", artistName, trackName);
        }

        /// <summary>
        /// The search result's ArtistTrackUID becomes TrackUid.
        /// </summary>
        public ArtistTrackProposal(Dialog_API.MusicSearchArtistTrack track) : this(track.ArtistUID, track.ArtistName, track.ArtistTrackUID, track.TrackName)
        {
        }

        public string ArtistUid { get; private set; }
        public string ArtistName { get; private set; }
        public string TrackUid { get; private set; }
        public string TrackName { get; private set; }

        public override string getMainItemUid()
        {
            return TrackUid;
        }

        protected override bool hasSameProposalData(SearchProposalItem other)
        {
            // Identity is the track uid alone, so the artist uid and the names do not affect
            // equality.
            return string.Equals(TrackUid, ((ArtistTrackProposal)other).TrackUid);
        }

        protected override Wishlist.BaseWish createWishItem()
        {
            // The track wish is built from the track uid and both names, without the artist uid.
            return new Wishlist.TrackWish(TrackUid, ArtistName, TrackName);
        }

        protected override IxroVex.TormeraConcept createTormeraConcept()
        {
            // The concept is the track's artist, built the same way as for ArtistProposal.
            return new IxroVex.TormeraConcept_Artist(ArtistName, ArtistUid);
        }
    }

    /// <summary>
    /// Proposal for a track found for any artist.
    /// </summary>
    public class TrackProposal : SearchProposalItem
    {
        /// <summary>
        /// Unlike the artist proposal, no placeholder or display image is set here.
        /// </summary>
        public TrackProposal(string trackUid, string title) : base(SearchProposals.Track)
        {
            TrackUid = trackUid;
            SearchProposal_DisplayText = title;
        }

        public string TrackUid { get; private set; }

        public override string getMainItemUid()
        {
            return TrackUid;
        }

        protected override bool hasSameProposalData(SearchProposalItem other)
        {
            return string.Equals(TrackUid, ((TrackProposal)other).TrackUid);
        }
    }
}
