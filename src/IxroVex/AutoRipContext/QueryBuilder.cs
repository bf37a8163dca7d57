/*
 * Builds the query-string parameter sets sent to the server for station browsing, mass ripping,
 * wish hunting, suggestions, shows and single resources, each one as a NameValueCollection created
 * by HttpUtility.ParseQueryString. An instance reads browsing and ripping limits from the
 * restrictions model, the left side navigation selection, the ripping limit model and an optional
 * tile layout. Country, coordinates and sort order come from static properties that every instance
 * shares and that are set elsewhere. GetFilterParams adds mode-specific keys and then merges the
 * collections from GetLeftSideRestrictionParams and GetCommonParams, and GetCommonParams in turn
 * merges GetResourceAndTilesParams. Merging uses NameValueCollection.Add, so a key added twice
 * keeps both values joined by a comma.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Web;
using IxroVex.TormeraServerAPI;
using IxroVex.Managed;
using ManagedConfig;
using common;

namespace IxroVex.AutoRipContext
{
    public class QueryBuilder
    {
        public static string GENRE_LOGO_URL = "{0}";

        /// <summary>
        /// Query keys sent to the server; the trailing comments give the type of value each key
        /// carries.
        /// </summary>
        private static string keyStreamGrouping = "stream_grouping";  // int
        private static string keyMinMP3Bitrate  = "mp3_minq" ; // int
        private static string keyMinAACBitrate  = "aac_minq" ; // int
        private static string keyMinWMABitrate  = "wma_minq" ; // int
        private static string keyStreamFormat   = "stream_format" ; // string, csv
        private static string keyPerfectCut     = "perfect_cuts" ; // int
        private static string keyOrderBy        = "orderby" ; // string, can be rank, alpha, cut_quality or bitrate
        private static string keyOrderDirection = "orderdirection" ; // string, can be asc, desc
        private static string keyLatitude       = "latitude" ; // double
        private static string keyLongitude      = "longitude" ; // double
        private static string keyCountry        = "country" ; // string in kartContryCode ; //country code on 2 letters
        private static string keyRecordabilityMin = "recordability_min"; // int


        /// <summary>
        /// Sent only in mass ripping mode, and only when a station limit is selected and finite.
        /// </summary>
        private static string keyRippingStationsCount = "ripping_stations_count"; // int

        private static string keySearchQuery    = "query" ;
        private static string keyLeftSideRestrictionType  = "leftSideMode" ; // string
        private static string keyLeftSideRestrictionValue = "leftSideItems" ; // string, csv
        private static string keyLeftSideOwnItems         = "leftSideOwnItems" ; // string, csv
        private static string keyBlackListed              = "showBlacklistedStations"; // int
        private static string keyShowFavoriteProposals    = "showFavoriteProposals";
        private static string keyMassRippingGenreFilter   = "filters.massrippingTrackFilter_active";

        /// <summary>
        /// The resource, origin resource and sublist keys are shared by the single-station, common
        /// and tile builders.
        /// </summary>
        private static string keyResource               = "resource";
        private static string keyOriginalResource        = "originResource";
        private static string keyIncludeSublists        = "includeSublists";

        //Location information need to be set correctly by the service where this class is used!!!
        public static String Latitude  { get; set; }
        public static String Longitude { get; set; }
        /// <summary>
        /// Read by SortTypeStringValue and OrderDirectionStringValue; because it is static, a
        /// change affects every builder.
        /// </summary>
        public static eStationsSortType SortType { get; set; }
        public static String CountryCode { get; set; }

        /// <summary>
        /// Supplies the browsing and mass ripping bitrates, perfect-cut and recordability settings,
        /// enabled formats and blacklist flag read by GetFilterParams and by the shows and
        /// suggestion builders.
        /// </summary>
        protected RadioStationsRestrictionsDataModel _restrictions = null;
        protected LeftSideRestrictions _leftSideRestrictions = null;
        protected RippingLimitationDataModel _rippingLimitDataModel = null; // the rippers selected list length
        /// <summary>
        /// Optional; when it is null, no tile mode is added to the resource parameters.
        /// </summary>
        private BroadcastViewsTilesInfo _tilesInfo = null;

        public QueryBuilder(RadioStationsRestrictionsDataModel rst, LeftSideRestrictions lftSide, RippingLimitationDataModel rippingLimitDataModel, BroadcastViewsTilesInfo tilesInfo = null)
        {
            _restrictions = rst;
            _leftSideRestrictions = lftSide;
            _tilesInfo = tilesInfo;
            _rippingLimitDataModel = rippingLimitDataModel;
        }

        /// <summary>
        /// Used only by GetWishHuntingFilterParams. All model fields stay null there, so the left
        /// side parameters fall back to type none and the tile parameters are skipped.
        /// </summary>
        private QueryBuilder()
        {
        }

        #region Restrictions

        private string getLeftSideRestrictionType()
        {
            return _leftSideRestrictions.LeftSideRestrictionType.ToString();
        }

        private string getLeftSideRestrictionValues()
        {
            // Joins the selected integer IDs with commas, so [3, 7] gives "3,7"; an empty
            // selection gives an empty string, which the caller skips.
            return string.Join(",", _leftSideRestrictions.LeftSideRestrictionValues.Select<int, string>(i => i.ToString()).ToArray<string>());
        }

        private string getLeftSideOwnItemsValues()
        {
            // Own item values are joined as they are, with no conversion.
            return string.Join(",", _leftSideRestrictions.LeftSideOwnItemsValue.ToArray());

        }

        /// <summary>
        /// Each enabled format is appended with a leading comma: MP3 and AAC enabled gives
        /// ",mp3,aac", which becomes "mp3,aac" after trimming. All three enabled gives "all", and
        /// none enabled falls back to "mp3", so the result is never empty.
        /// </summary>
        private string getStreamsTypeValue(bool massRipping)
        {
            string res = string.Empty;
            if (!massRipping)
            {
                if (_restrictions.EnableMP3Browsing)
                {
                    res += ",mp3";
                }
                if (_restrictions.EnableWMABrowsing)
                {
                    res += ",wma";
                }
                if (_restrictions.EnableAACBrowsing)
                {
                    res += ",aac";
                }
                if (_restrictions.EnableMP3Browsing && _restrictions.EnableWMABrowsing && _restrictions.EnableAACBrowsing)
                {
                    res = "all";
                }
            }
            else
            {
                if (_restrictions.EnableMP3MassRipping)
                {
                    res += ",mp3";
                }
                if (_restrictions.EnableWMAMassRipping)
                {
                    res += ",wma";
                }
                if (_restrictions.EnableAACMassRipping)
                {
                    res += ",aac";
                } 
                
                if (_restrictions.EnableMP3MassRipping && _restrictions.EnableWMAMassRipping && _restrictions.EnableAACMassRipping)
                {
                    res = "all";
                }
                
            }

            if (string.IsNullOrEmpty(res))
            {
                res = "mp3";
            }
            // Strips the leading comma left by the first appended format.
            res = res.Trim(new[] { ',' });
            return res;
        }
        #endregion

        protected string SortTypeStringValue
        {
            get
            {
                // Enum values not listed fall back to "rank", the same as Ranking.
                switch (SortType)
                {
                    case eStationsSortType.Ranking:
                        return "rank";
                    case eStationsSortType.Alphabet:
                        return "alpha";
                    case eStationsSortType.CutQuality:
                        return "cut_quality";
                    case eStationsSortType.Bitrate:
                        return "bitrate";
                    case eStationsSortType.None:
                        return "none";
                    default:
                        return "rank";
                }
            }
        }

        protected string OrderDirectionStringValue
        {
            get
            {
                // Alphabetical order ascends; every other sort type, None included, descends.
                if (eStationsSortType.Alphabet == SortType)
                    return "asc";
                else
                    return "desc";
            }
        }

        public NameValueCollection GetSearchParam(string searchText)
        {
            NameValueCollection c = HttpUtility.ParseQueryString(string.Empty);
            // The search text is URL-encoded before it is stored.
            c.Add(keySearchQuery, HttpUtility.UrlEncode(searchText));
            return c;
        }

        /// <summary>
        /// Standard resource is 'radio', but may be overriden f.e. with 'suggestions' to demand fallbacks
        /// </summary>
        public NameValueCollection GetResourceAndTilesParams(string resourceName = "radio")
        {
            // A null or empty resource name leaves the resource key out entirely.
            NameValueCollection ret = HttpUtility.ParseQueryString(string.Empty);
            if (!string.IsNullOrEmpty(resourceName))
            {
                ret.Add(keyResource, resourceName);
            }

            if (_tilesInfo != null)
            {
                // The tile count per row depends on the left side panel: when it is visible the
                // count without the left side is sent, and when it is hidden the count including
                // it is sent.
                TormeraServerBaseAPI.addTilesModeToParams(ret, _leftSideRestrictions.IsLeftSideVisible() ? _tilesInfo.RowTilesCount_WithoutLeftSide : _tilesInfo.RowTilesCount_IncludingLeftSide);
            }
            return ret;
        }

        /// <summary>
        /// WishHunting-specific filter parameters
        /// </summary>
        /// <returns></returns>
        public static NameValueCollection GetWishHuntingFilterParams(WishesStationsQualityInfos _wishListSettings)
        {
            NameValueCollection col = HttpUtility.ParseQueryString(string.Empty);

            // Perfect cut is always sent, as 1 or 0.
            col.Add(keyPerfectCut, _wishListSettings.WishHuntPerfectCutOnly ? "1" : "0");

            if (_wishListSettings.EnableMP3WishHunting)
            {
                // A minimum of -1 means no minimum key is sent; a format that is not enabled sends
                // no minimum either.
                if (!(-1 == _wishListSettings.MinMP3Bitrate))
                {
                    col.Add(keyMinMP3Bitrate, _wishListSettings.MinMP3Bitrate.ToString());
                }
            }
            if (_wishListSettings.EnableAACWishHunting)
            {
                if (!(-1 == _wishListSettings.MinAACBitrate))
                {
                    col.Add(keyMinAACBitrate, _wishListSettings.MinAACBitrate.ToString());
                }
            }

            // AAC only gives "aac" and MP3 plus AAC gives "mp3,aac"; MP3 only, or neither enabled,
            // gives "mp3". WMA is never included.
            string streamFmtParam = _wishListSettings.EnableAACWishHunting ? (_wishListSettings.EnableMP3WishHunting ? "mp3,aac" : "aac") : "mp3";
            col.Add(keyStreamFormat, streamFmtParam);

            col.Add(keyStreamGrouping, "0"); // normally == 1, but we deactivated some special behaviors
            //WMA deactivated for Wish-Hunting
            QueryBuilder instance = new QueryBuilder();

            // The parameterless instance has no left side model, so this always adds
            // leftSideMode=none.
            col.Add(instance.GetLeftSideRestrictionParams(true, true));

            // Adds country, coordinates, resource=radio and includeSublists=false; tiles are
            // skipped because this instance has no tiles info.
            col.Add(instance.GetCommonParams("radio"));

            return col;
        }

        /// <summary>
        /// Filter parameters for the artists resource
        /// </summary>
        public NameValueCollection GetFilterParamsForFrequentlyPlayingArtists()
        {
            NameValueCollection col = HttpUtility.ParseQueryString(string.Empty);
            // Only the resource key is sent, and no restriction settings apply.
            col.Add(keyResource, "artist");
            return col;
        }

        /// <summary>
        /// Copy of GetFilterParams, but with some Browsing specific parameters which are saved  in RadioStationsRestrictionsDataModel
        /// </summary>
        public NameValueCollection GetFilterParamsForShowsAndPodcasts()
        {
            NameValueCollection col = HttpUtility.ParseQueryString(string.Empty);

            // Browsing values are used throughout; no mass ripping settings appear in this
            // builder.
            col.Add(keyMinMP3Bitrate, string.Format("{0}", _restrictions.MinMP3BrowsingBitrate));
            col.Add(keyMinAACBitrate, string.Format("{0}", _restrictions.MinAACBrowsingBitrate));
            col.Add(keyMinWMABitrate, string.Format("{0}", _restrictions.MinWMABrowsingBitrate));
            col.Add(keyPerfectCut, string.Format("{0}", _restrictions.PerfectCut_Browsing ? 1 : 0));
            col.Add(keyRecordabilityMin, string.Format("{0}", _restrictions.SongDetectionRate_Browsing));
            col.Add(keyBlackListed, string.Format("{0}", _restrictions.ShowBlackStations ? 1 : 0));// browsing

            col.Add(keyCountry, string.Format("{0}", CountryCode));
            // The stream format uses the browsing flags, not the mass ripping ones.
            col.Add(keyStreamFormat, string.Format("{0}", getStreamsTypeValue(false)));

            col.Add(keyOrderBy, string.Format("{0}", SortTypeStringValue));
            col.Add(keyOrderDirection, string.Format("{0}", OrderDirectionStringValue));


            col.Add(keyStreamGrouping, string.Format("{0}", (int)_restrictions.MultiStreamsFilterDisplay));
            col.Add(keyRecordabilityMin, string.Format("{0}", _restrictions.SongDetectionRate_Browsing));

            // Also adds the tile mode when tiles info was passed to the constructor.
            col.Add(GetResourceAndTilesParams("showsAndPodcats"));
            return col;
        }

        /// <summary>
        /// Copy of GetFilterParams, but with some Browsing and Ripping specific parameters which are saved  in RadioStationsRestrictionsDataModel
        /// </summary>
        public NameValueCollection GetFilterParamsForSuggestionStations()
        {
            NameValueCollection col = HttpUtility.ParseQueryString(string.Empty);

            col.Add(keyMinMP3Bitrate, string.Format("{0}", _restrictions.MinMP3BrowsingBitrate));
            col.Add(keyMinAACBitrate, string.Format("{0}", _restrictions.MinAACBrowsingBitrate));
            col.Add(keyMinWMABitrate, string.Format("{0}", _restrictions.MinWMABrowsingBitrate));
            col.Add(keyPerfectCut, string.Format("{0}", _restrictions.PerfectCut_Browsing ? 1 : 0));
            col.Add( keyRecordabilityMin, string.Format("{0}", _restrictions.SongDetectionRate_Browsing)); 
            col.Add(keyBlackListed, string.Format("{0}", _restrictions.ShowBlackStations ? 1 : 0));// browsing

            col.Add(keyCountry, string.Format("{0}", CountryCode));
            col.Add( keyStreamFormat, string.Format("{0}", getStreamsTypeValue(false))); 

            // Unlike the shows builder, this one adds no order, grouping or location keys.
            col.Add(GetResourceAndTilesParams("suggestion"));
            return col;
        }


        /// <summary>
        /// SingleResource Filter-Build Variant for Fetching Routines
        /// </summary>
        public NameValueCollection GetFilterParamsForSingleStation(string resource, string originResource = null, bool? includeSublists = null)
        {
            NameValueCollection col = HttpUtility.ParseQueryString(string.Empty);

            // The resource is added even when it is null or empty, while the other two keys are
            // optional.
            col.Add(keyResource, resource);

            // Only null leaves originResource out; an empty string is still sent.
            if (originResource != null)
            {
                col.Add(keyOriginalResource, originResource);
            }

            if (includeSublists.HasValue)
            {
                    // Written as lowercase true or false; null leaves the key out.
                    col.Add(keyIncludeSublists, includeSublists == false ? "false" : "true");
            }

            return col;
        }

        /// <summary>
        /// defines the URL-Parameter list to access UIApp/Broadcast response, pls Use settings from RadioStationsRestrictionsDataModel 
        /// including all browsing AND ripping specific column selections (settings save also into this object)
        /// </summary>
        /// <returns>the Qurey Parameters</returns>
        public NameValueCollection GetFilterParams(bool massRipping, bool addOwnItems, bool isMassRippingGenreFilterActive = false, string resource = "radio", string origResource = null)
        {
            NameValueCollection col = HttpUtility.ParseQueryString(string.Empty);

            // Browsing sends the grouping, sort order and blacklist keys. Mass ripping sends no
            // sort order or blacklist keys; instead it may add a station count and always adds the
            // genre filter flag.
            if (!massRipping)
            {
                col.Add( keyStreamGrouping, string.Format("{0}", (int)_restrictions.MultiStreamsFilterDisplay));
                col.Add( keyMinMP3Bitrate, string.Format("{0}", _restrictions.MinMP3BrowsingBitrate));
                col.Add( keyMinAACBitrate, string.Format("{0}", _restrictions.MinAACBrowsingBitrate));
                col.Add( keyMinWMABitrate, string.Format("{0}", _restrictions.MinWMABrowsingBitrate));
                col.Add( keyPerfectCut, string.Format("{0}", _restrictions.PerfectCut_Browsing ? 1 : 0));
                col.Add( keyOrderBy, string.Format("{0}", SortTypeStringValue));
                col.Add( keyOrderDirection, string.Format("{0}", OrderDirectionStringValue));
                col.Add( keyRecordabilityMin, string.Format("{0}", _restrictions.SongDetectionRate_Browsing));
                col.Add( keyBlackListed, string.Format("{0}", _restrictions.ShowBlackStations ? 1 : 0)); // browsing

            }
            else //MassRippingMode
            {
                col.Add( keyStreamGrouping, string.Format("{0}", (int)_restrictions.MultiStreamsFilterMassRipping));
                col.Add( keyMinMP3Bitrate, string.Format("{0}", _restrictions.MinMP3MassRippingBitrate));
                col.Add( keyMinAACBitrate, string.Format("{0}", _restrictions.MinAACMassRippingBitrate));
                col.Add( keyMinWMABitrate, string.Format("{0}", _restrictions.MinWMAMassRippingBitrate));
                col.Add( keyPerfectCut, string.Format("{0}", _restrictions.PerfectCut_Ripping ? 1 : 0));
                col.Add( keyRecordabilityMin, string.Format("{0}", _restrictions.SongDetectionRate_Ripping));
                
                if (null != _rippingLimitDataModel && null != _rippingLimitDataModel.StationLimitation)
                {
                    // int.MaxValue is treated as no limit, so the key is left out; a selected
                    // limit of 50 sends ripping_stations_count=50.
                    if (_rippingLimitDataModel.StationLimitation.IsSelected && !(int.MaxValue == _rippingLimitDataModel.StationLimitation.CurrentLimit))
                    {
                            col.Add(keyRippingStationsCount, string.Format("{0}", _rippingLimitDataModel.StationLimitation.CurrentLimit));
                    }
                }

                col.Add(keyMassRippingGenreFilter, isMassRippingGenreFilterActive ? "1" : "0");

            }

            col.Add( keyStreamFormat, string.Format("{0}", getStreamsTypeValue(massRipping)));    // just browsing

            // The selected left side values are always requested here; own items are added only
            // when addOwnItems is set.
            col.Add(GetLeftSideRestrictionParams(addOwnItems));
            // Adds country, coordinates, resource with tiles and includeSublists=false after the
            // filter keys.
            col.Add(GetCommonParams(resource, origResource));
            // The favorite proposals flag is sent in both modes.
            col.Add(keyShowFavoriteProposals, _restrictions.ShowProposalsInStyle ? "1" : "0");

            return col;
        }

       
        public NameValueCollection GetLeftSideRestrictionParams(bool addOwnItems, bool addLeftSideSelectedRestriction = true)
        {
            NameValueCollection col = HttpUtility.ParseQueryString(string.Empty);
            // Sends the actual restriction only when a left side model exists, its type is not
            // none and some restriction is set; otherwise the type "none" is sent so the server
            // does not fall back to a default.
            if (_leftSideRestrictions != null && _leftSideRestrictions.LeftSideRestrictionType != eLeftSideNavigationType.none
                && _leftSideRestrictions.IsNoRestriction() == false)
            {
                col.Add(keyLeftSideRestrictionType, string.Format("{0}", getLeftSideRestrictionType()));
                var vals = getLeftSideRestrictionValues();
                // Selected values are sent only when requested and non-empty.
                if (addLeftSideSelectedRestriction && !string.IsNullOrEmpty(vals))
                {
                    col.Add(keyLeftSideRestrictionValue, string.Format("{0}", vals));
                }
                var own = getLeftSideOwnItemsValues();
                if (addOwnItems && !string.IsNullOrEmpty(own))
                {
                    col.Add(keyLeftSideOwnItems, string.Format("{0}", own));
                }

            }
            else
            {
                col.Add(keyLeftSideRestrictionType, eLeftSideNavigationType.none.ToString());
            }
            return col;
        }

        private NameValueCollection GetCommonParams(string resourceName, string originalResoure = null)
        {
            NameValueCollection col = HttpUtility.ParseQueryString(string.Empty);
            
            
                // add the common params
                col.Add(keyCountry, string.Format("{0}", CountryCode));
                // Unset static coordinates format as empty strings, so these keys are still sent,
                // with no value.
                col.Add(keyLatitude, string.Format("{0}", Latitude)); 
                col.Add(keyLongitude, string.Format("{0}", Longitude)); 
                
                // Merges the resource and tile mode; an empty resource name leaves the resource
                // key out.
                col.Add(GetResourceAndTilesParams(resourceName));

                // Always false here, although GetFilterParamsForSingleStation can send true.
                col.Add(keyIncludeSublists, "false");

                // Only a non-empty original resource is added.
                if (!string.IsNullOrEmpty(originalResoure))
                { col.Add(keyOriginalResource, string.Format("{0}", originalResoure));
                }
            return col;
        }
    }
}
