/*
 * Represents one radio stream sent by the server, copying a server data object into settable
 * properties and converting between prefixed UID strings and numeric IDs. The constructor that
 * takes a stream runs initFromStream. That method first runs initFromStreamBase for the name, UID,
 * bitrate, type and tag flag, then fills the station, ranking, favorite, genre, logo and blacklist
 * data. initFromExtendedStreamBase also starts from initFromStreamBase, but fills
 * ExtendedStreamData instead of the station data. StreamID, and in initFromStream also StationID,
 * are derived from the UIDs, so they hold real IDs only when the UIDs carry the expected prefix.
 */
using IxroVex.Utils;
using System;
using System.Collections.Generic;


namespace IxroVex.AutoRipContext
{
    using AutoRip;

    public class RTStreamItem : IRTStreamItem
    {
        /// <summary>
        /// Members are matched case-insensitively against the server's favoriteType string in
        /// initFromStream, so renaming a member changes which server values parse and which throw.
        /// </summary>
        public enum FavoriteType
        {
            none,
            favored,
            siblingFavored,
            favoredElsewhere,
            siblingFavoredElsewhere
        }



        // public vars

        public ExtendedStreamData extendedStreamData;


        // protected vars

        protected static string STREAM_UID_PREFIX  = "radio_stream_";
        /// <summary>
        /// Used by the station UID helpers; a UID "radio_station_7" maps to StationID 7.
        /// </summary>
        protected static string STATION_UID_PREFIX = "radio_station_";
        /// <summary>
        /// Backing list for GenreNames; the getter hands out this same list, so callers can change
        /// its contents, and initFromStream appends to it rather than replacing it.
        /// </summary>
        protected List<string> genreNames          = new List<string>();



        /// <summary>
        /// Constructor.
        /// </summary>
        public RTStreamItem() { }


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="stream"></param>
        public RTStreamItem(jData.broadcast.radio.Stream stream)
        {
            initFromStream(stream);
        }


        /// <summary>
        /// Properties.
        /// </summary>
        public string           StreamName { get; set; }
        public string           StreamUID  { get; set; }
        public int              StreamID   { get; set; }
        public string           StationUID { get; set; }
        public int              StationID  { get; set; }
        public string           WebSite    { get; set; }
        public string           Country    { get; set; }
        public int              Bitrate    { get; set; }
        public eStreamType      StreamType { get; set; }
        public bool             MetaTags   { get; set; }
        public int              Ranking    { get; set; }
        public int              CutQuality { get; set; }
        public bool             PerfectCut { get; set; }
        public bool             IsBroadcastStation { get; set; }
        public string           DisplayedStreamType { get; set; }
        public string           Logo { get; set; }
        public FavoriteType     FavType { get; set; }
        public int              FavStatStreamActiveList { get; set; }
        public int              FavStatStreamOtherList { get; set; }
        public int              FavStatSiblingActiveList { get; set; }
        public int              FavStatSiblingOtherList { get; set; }
        public bool             IsFavorite { get; set; }
        public bool             IsBlackedListed { get; set; }
        public List<string>     GenreNames { get { return genreNames; } }



        // Implementation:

        public bool IsInvalidServerItem()
        {
            // An item is invalid when any one of these holds: zero bitrate, an UNSPECIFIED type,
            // or a null or empty UID. An item with bitrate 128, a set type and UID
            // "radio_stream_5" passes.
            if (Bitrate == 0 || StreamType == eStreamType.UNSPECIFIED || string.IsNullOrEmpty(StreamUID))
                return true;
            return false;
        }


        /// <summary>
        /// XML response has always the same String for StreamId: radio_stream_x (where x is the id) 
        /// ListTageDataModificationEvents however provides tormera_streamId (which is NOT our TormeraServerAPI StreamID, but something used to List, Tag, Modify )
        /// For this reason we have to convert StreamUID to StreamID with the current algorithm.     
        /// </summary>
        public static int StreamUIdToStreamId(string streamUID)
        {
            int res     = -1;
            // LastIndexOf lets the prefix appear after other text, so "tormera_radio_stream_42"
            // still yields 42.
            int stringStart = streamUID.LastIndexOf(STREAM_UID_PREFIX);
            if (stringStart >= 0)
            {
                string id_str = streamUID.Substring(stringStart + STREAM_UID_PREFIX.Length);
                // TryParse overwrites res with 0 when the remainder is not a number, so
                // "radio_stream_abc" or "radio_stream_" give 0, while a UID with no prefix keeps
                // -1; a null UID throws at LastIndexOf.
                Int32.TryParse(id_str, out res);
            }

            return res;
        }


        /// <summary>
        /// Inverse of StreamUIdToStreamId: 42 becomes "radio_stream_42", which parses back to 42.
        /// </summary>
        public static string StreamIdToStreamUId(int streamId)
        {
            return STREAM_UID_PREFIX + streamId;
        }


        /// <summary>
        /// Same parsing as StreamUIdToStreamId with the station prefix: -1 when the prefix is
        /// missing, 0 when the rest is not a number.
        /// </summary>
        public static int StationUIdToStstationId(string stationUID)
        {
            int res = -1;
            int stringStart = stationUID.LastIndexOf(STATION_UID_PREFIX);
            if (stringStart >= 0)
            {
                string id_str = stationUID.Substring(stringStart + STATION_UID_PREFIX.Length);
                Int32.TryParse(id_str, out res);
            }

            return res;
        }


        public static string StationIdToStationUId(int stationID)
        {
            return STATION_UID_PREFIX + stationID;
        }


        public void initFromExtendedStreamBase(jData.broadcaststream.radio.ExtendedStreambase exStreamBase)
        {
            initFromStreamBase(exStreamBase);

            // A new ExtendedStreamData replaces any previous one, so repeated calls do not pile up
            // mirrors; station and favorite properties are not touched on this path.
            extendedStreamData = new ExtendedStreamData();
            extendedStreamData.mirrorUrlList.AddRange(exStreamBase.mirrors);
            extendedStreamData.fingerprintSecret = exStreamBase.fingerprintSecret;
            extendedStreamData.fingerprintRecording = exStreamBase.fingerprintRecording;
            extendedStreamData.silenceLength = exStreamBase.silenceLength;
            extendedStreamData.offsetFromTagChange = exStreamBase.offsetFromTagChange;
            extendedStreamData.preSearchWindowSize = exStreamBase.preSearchWindowSize;
            extendedStreamData.postSearchWindowSize = exStreamBase.postSearchWindowSize;
            extendedStreamData.prePad = exStreamBase.prePad;
            extendedStreamData.postPad = exStreamBase.postPad;
        }


        public void initFromStreamBase(jData.broadcast.radio.StreamBase streamBase)
        {
            StreamUID   = streamBase.streamUID;
            StreamName  = streamBase.name;
            Bitrate     = streamBase.bitrate;
            StreamType  = (eStreamType)streamBase.streamType;
            StreamID    = StreamUIdToStreamId(StreamUID); 
            MetaTags    = Convert.ToBoolean(streamBase.tags);
        }


        public void initFromStream(jData.broadcast.radio.Stream stream)
        {
            initFromStreamBase(stream);

            Ranking         = stream.ranking;
            CutQuality      = stream.cutQuality;
            WebSite         = stream.web;
            StationUID      = stream.stationUID;
            DisplayedStreamType = stream.streamDisplayType;
            StationID = StationUIdToStstationId(StationUID); 

            // Country is set only when the server sends a value, so an empty country leaves the
            // previous value (null on a new item); stored values are lowercased, e.g. "DE" becomes
            // "de".
            if (!string.IsNullOrEmpty(stream.country))
            {
                Country = stream.country.ToLower();
            }

            PerfectCut          = stream.perfectCuts == 0 ? false : true;
            IsBroadcastStation  = stream.isSimulcast == 0 ? false : true;
            
            // Must come after the PerfectCut assignment: a simulcast station ends with PerfectCut
            // false even when perfectCuts is nonzero.
            if (IsBroadcastStation)
            {
                PerfectCut      = false;
            }

            FavStatStreamActiveList     = stream.favstatStreamActiveList;
            FavStatStreamOtherList      = stream.favstatStreamOtherList;
            FavStatSiblingActiveList    = stream.favstatSiblingActiveList;
            FavStatSiblingOtherList     = stream.favstatSiblingOtherList;

            FavType = FavoriteType.none;

            if (!string.IsNullOrEmpty(stream.favoriteType))
            {
                // Parsing ignores case, so "Favored" yields favored; a string matching no member
                // throws ArgumentException, while a null or empty string leaves none.
                FavType = (FavoriteType)Enum.Parse(typeof(FavoriteType), stream.favoriteType, true);
            }

            // Only favored and siblingFavored set IsFavorite; none and the two Elsewhere variants
            // leave it as it was, since nothing here sets it to false.
            if (FavType == FavoriteType.favored || FavType == FavoriteType.siblingFavored)
            {
                IsFavorite = true;
            }

            if (stream.genreNames != null)
            {
                genreNames.AddRange(stream.genreNames);
            }

            Logo = stream.logo; 

            IsBlackedListed = stream.isBlacklisted == 0 ? false : true; 
        }


        public string ToString()
        {
            string text = "StreamUID " + StreamUID + " Name:" + StreamName + " Bitrate:" + Bitrate + " StreamType:" + StreamType.ToString();
            return text;
        }


        public string LogoLocalFilePath
        {
            get
            {
                
                // Looked up synchronously through the shared ImageCache on every read, so callers
                // should read it once rather than in a loop.
                return ImageCache.Instance.GetLocalPathSync(Logo);
            }
        }



    }
}
