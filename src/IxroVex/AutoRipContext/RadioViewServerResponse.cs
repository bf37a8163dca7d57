/*
 * Holds one radio-view response as plain settable properties: station lists for the left side, the
 * user's own items and the breadcrumb, station counts, filters, restriction values,
 * favourites-list names and the current station details. The constructor creates only the
 * DropTargetTypes dictionary and the Filters list, so every other list property stays null until a
 * caller assigns it.
 */
using System.Collections.Generic;

namespace IxroVex.AutoRipContext
{
    public class RadioViewServerResponse
    {
        public bool IsSimpleListViewResponse { get; set; }

        public string Resource { get; set; }
        public List<object> Data { get; set; }
        public List<RTListItem> LeftSideList { get; set; }
        public List<RTListItem> LeftSideOwnList { get; set; }
        public List<RTListItem> BreadcrumbList { get; set; }
        public string MassRecordingTitle { get; set; }
        public string MassRecordingUrl { get; set; }
        public int TotalStationsCount { get; set; }
        public int FilterStationsCount { get; set; }
        public string BasePath { get; set; }

        public string RestrictionType { get; set; }
        public List<int> RestrictionValues { get; set; }
        public List<string> OwnItemsRestrictionValues { get; set; }
        public string Genre { get; set; }
        public string SearchQuery { get; set; }
        public string ActiveFavoritesList { get; set; }
        public string CurrentFavoritesList { get; set; }
        public bool IsDeleteFavListEnabled { get; set; }
        public bool? IsCurrentViewPinned { get; set; }

        public int Revision { get; set; }

        public bool IsBackEnabled { get; set; }

        public eRadioViewNavigationType RadioNavType { get; set; }

        public RTListServerItem StationDetails { get; set; }

        public string RecordingStationsNavigationURL { get; set; }

        public bool SuitableForMassripping { get; set; }
        public List<ServerSide_Filter> Filters { get; set; }
        public Dictionary<string, List<string>> DropTargetTypes { get; set; }

        /// <summary>
        /// After construction, DropTargetTypes and Filters are empty and non-null, so callers can
        /// add to them directly. Data, LeftSideList, LeftSideOwnList, BreadcrumbList,
        /// RestrictionValues and OwnItemsRestrictionValues are still null, and IsCurrentViewPinned
        /// stays null rather than false.
        /// </summary>
        public RadioViewServerResponse()
        {
            IsDeleteFavListEnabled = false;
            ActiveFavoritesList = null;
            CurrentFavoritesList = null;
            SearchQuery = null;
            IsBackEnabled = false;
            StationDetails = null;
            DropTargetTypes = new Dictionary<string, List<string>>();
            Filters = new List<ServerSide_Filter>();
            IsSimpleListViewResponse = false;
        }
    }
}
