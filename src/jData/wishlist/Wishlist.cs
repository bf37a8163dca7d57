/*
 * Data types for wishlists and how clients fulfil them, with no logic. A WishlistResultSet lists
 * Wishlist objects, each naming the ClientForDisplay entries that fulfil it, and each such client
 * carries a FulfillmentState (progress) and a FulfillmentJob (settings). A WishesResultSet holds
 * the wished artists, albums, compilations and tracks, each pairing a ClientState (what the client
 * holds) with its own FulfillmentState.
 */
using System.Collections.Generic;

namespace jData.wishlist
{
    /// <summary>
    /// Wishlist of the user with the clients fulfilling it.
    /// </summary>
    public class Wishlist : jData.CommonDataListItem
    {
        public string wishlistUID { get; set; }
        public string name { get; set; }
        public int numWishes { get; set; }
        /// <summary>
        /// Holds the ClientForDisplay declared below in this namespace, not jData.ClientForDisplay,
        /// because the unqualified name resolves to the nearer type; so each entry has
        /// fulfillmentState and fulfillmentJob.
        /// </summary>
        public List<ClientForDisplay> fulfillingClients { get; set; }
    }

    /// <summary>
    /// Client that fulfils a wishlist, with its job and state.
    /// </summary>
    public class ClientForDisplay : jData.ClientForDisplay
    {
        public FulfillmentState fulfillmentState { get; set; }
        public FulfillmentJob fulfillmentJob { get; set; }
    }

    public class ClientResultSet
    {
        public List<ClientForDisplay> data { get; set; }
    }

    public class WishlistResultSet
    {
        public string resource { get; set; }
        public int revision { get; set; }
        public List<Wishlist> data { get; set; }
    }

    /// <summary>
    /// Wishes of a wishlist: the groups (artists, albums, compilations) and the tracks.
    /// </summary>
    public class WishesResultSet
    {
        public string resource { get; set; }
        public int revision { get; set; }
        /// <summary>
        /// Typed as the common base so one list can mix kinds, such as Artist, Album and
        /// Compilation from this namespace; a reader must test each item's runtime type before
        /// using kind-specific fields.
        /// </summary>
        public List<jData.CommonDataListItem> groups { get; set; }
        public List<jData.CommonDataListItem> data { get; set; }
    }

    /// <summary>
    /// What the client holds of a wish.
    /// </summary>
    public class ClientState
    {
        public int numLocallyAvailable { get; set; }
        public bool isReviewedTrackVersionExisting { get; set; }
    }

    /// <summary>
    /// Progress of the fulfilment of a wishlist or wish.
    /// </summary>
    public class FulfillmentState
    {
        /// <summary>
        /// C# names are case-sensitive, so Idle (0) and idle (5) are different members; a State
        /// that is never set reads as Idle, the first member.
        /// </summary>
        public enum State
        {
            Idle,
            IdleNotWished,
            FullfillingAwaitingResult,
            FullfillingReachedLimit,
            FullfilledAndExhausted,
            idle,
            waitingForClient,
            shallStop,
            fulfilled,
            exhausted,
            stopped,
        }

        public enum FulfilledReason
        {
            allWishesFulfilled,
        }

        public State state { get; set; }
        /// <summary>
        /// FulfilledReason has a single member, which is also its default, so an unset value reads
        /// as allWishesFulfilled; read it together with state.
        /// </summary>
        public FulfilledReason fulfilledReason { get; set; }
        public int numFulfilledInJob { get; set; }
        public int numFulfilledBecauseLocallyAvailable { get; set; }
        public int numCurrentlyRecordingInJob { get; set; }
        public int numNotFulfilledBecauseExhausted { get; set; }
        public int sizeFulfilledInJob { get; set; }
        /// <summary>
        /// "unlimited" or a number.
        /// </summary>
        public string numToBefulfilledInJob { get; set; }
        /// <summary>
        /// Both are kept as plain strings and are not parsed or checked here.
        /// </summary>
        public string runningRefinement { get; set; }
        public string lastFulfillmentStart { get; set; }
    }

    /// <summary>
    /// How a client shall fulfil a wishlist.
    /// </summary>
    public class FulfillmentJob
    {
        public class PerWishedConceptTargetLimits
        {
            public string limitTargetType { get; set; }
            /// <summary>
            /// These limits are strings rather than numbers, so a caller must parse them before
            /// comparing.
            /// </summary>
            public string maxVersionsPerTrack { get; set; }
            public string maxTracksPerArtist { get; set; }
            public string strategyArtistWishes { get; set; }
            public bool downloadAlsoTracksForWhichAReviewedVersionIsExisting { get; set; }
        }

        public class PerFulfillmentSessionLimits
        {
            public string limitType { get; set; }
            public string time { get; set; }
            /// <summary>
            /// Nullable, unlike numFilesAdded, so a missing size stays null where a missing count
            /// becomes 0.
            /// </summary>
            public int? sizeOfFilesAdded { get; set; }
            public int numFilesAdded { get; set; }
        }

        public class RecordRadio
        {
            public string limitStrategy { get; set; }
            public string stationQuality { get; set; }
            /// <summary>
            /// Typed as object, so it holds whatever value is assigned; a reader must check its
            /// runtime type before use.
            /// </summary>
            public object formatToMinumumBitrate { get; set; }
        }

        public class DownloadPortal
        {
            public string limitStrategy { get; set; }
            public string avHandling { get; set; }
            public int minimumStarRating { get; set; }
            public float resultQuality { get; set; }
        }

        public class DownloadPortalAndRecordRadio
        {
            public string limitStrategy { get; set; }
        }

        /// <summary>
        /// kind is a free string, and the three sub-objects below are separate properties that may
        /// each be null; each has its own limitStrategy.
        /// </summary>
        public string av { get; set; }
        public string kind { get; set; }
        public bool keepRunningEvenIfAllWishesAreFulfilled { get; set; }
        /// <summary>
        /// An unset value is 0, so a caller must decide how 0 parallel obtainings is treated.
        /// </summary>
        public int maxObtainingsInParallel { get; set; }
        public bool removeFulfilledWishesFromWishlist { get; set; }
        public PerWishedConceptTargetLimits perWishedConceptTargetLimits { get; set; }
        public PerFulfillmentSessionLimits perFulfillmentSessionLimits { get; set; }
        public RecordRadio recordRadio { get; set; }
        public DownloadPortal downloadPortal { get; set; }
        public DownloadPortalAndRecordRadio downloadPortalAndRecordRadio { get; set; }
    }

    /// <summary>
    /// Wished artist.
    /// </summary>
    public class Artist : jData.CommonDataListItem
    {
        public string artistUID { get; set; }
        public string artist { get; set; }
        public string coverUrl { get; set; }
        /// <summary>
        /// Unlike jData.media.Artist, the wished types add importance, clientState and
        /// fulfillmentState; inside this namespace the unqualified names Artist, Album, Compilation
        /// and Track mean these wished types.
        /// </summary>
        public double importance { get; set; }
        public ClientState clientState { get; set; }
        public FulfillmentState fulfillmentState { get; set; }
    }

    /// <summary>
    /// Wished album.
    /// </summary>
    public class Album : jData.CommonDataListItem
    {
        public string albumUID { get; set; }
        public string albumArtist { get; set; }
        public string name { get; set; }
        public string year { get; set; }
        public string coverUrl { get; set; }
        public double importance { get; set; }
        public ClientState clientState { get; set; }
        public FulfillmentState fulfillmentState { get; set; }
    }

    /// <summary>
    /// Wished compilation.
    /// </summary>
    public class Compilation : jData.CommonDataListItem
    {
        public string compilationUID { get; set; }
        public string compilation { get; set; }
        public string coverUrl { get; set; }
        public double importance { get; set; }
        public ClientState clientState { get; set; }
        public FulfillmentState fulfillmentState { get; set; }
    }

    /// <summary>
    /// Wished track.
    /// </summary>
    public class Track : jData.CommonDataListItem
    {
        public string trackUID { get; set; }
        public string artist { get; set; }
        public string title { get; set; }
        public string album { get; set; }
        /// <summary>
        /// Spelled coverURL, as in jData.media.Track, unlike coverUrl on Artist, Album and
        /// Compilation; code that reads covers from mixed items must use both names.
        /// </summary>
        public string coverURL { get; set; }
        public double importance { get; set; }
        public ClientState clientState { get; set; }
        public FulfillmentState fulfillmentState { get; set; }
    }

    /// <summary>
    /// Track a client obtained for a wish.
    /// </summary>
    public class ResultingTrack : jData.CommonDataListItem
    {
        public string trackUID { get; set; }
        public string artist { get; set; }
        public string title { get; set; }
        public string album { get; set; }
        public string coverURL { get; set; }
        /// <summary>
        /// A string, so it may hold a value that is not a plain number; parse before sorting
        /// numerically.
        /// </summary>
        public string trackNr { get; set; }
        public ClientState clientState { get; set; }
        public FulfillmentState fulfillmentState { get; set; }
    }
}
