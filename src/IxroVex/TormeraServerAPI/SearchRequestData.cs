/*
 * Mutable parameter set for a track-search request, turned into a POST body by ToJsonDictionary
 * for the SearchResultsAPI factories. Callers adjust properties, optionally call setTarget or
 * updateDataForListViewRequest, then build the dictionary. Because filter and searchSources are
 * stored in it by reference, later changes to those objects still show in a dictionary built
 * earlier.
 */
using System;
using System.Collections.Generic;

using IxroVex.TrackSearch;


namespace IxroVex.TormeraServerAPI
{
    public class SearchRequestData
    {
        public string resource { get; set; }
        public string searchKind { get; set; }
        public readonly SearchFilter filter;
        public string target { get; set; }
        public string order { get; set; }
        public int limitPerSource { get; set; }
        public readonly List<String> searchSources;
        public int limit { get; set; }
        public bool WithTopHits { get; set; }

        public bool letsearchasneeded { get; set; }
        public bool dosearch { get; set; }

        public string targetSessionId { get; set; }

        public SearchRequestData()
        {
            resource = String.Empty;
            searchKind = String.Empty;
            filter = new SearchFilter();
            target = String.Empty;
            order = String.Empty;
            // Defaults are four results per source, no overall cap (int.MaxValue), searching
            // allowed and top hits requested.
            limitPerSource = 4;
            searchSources = new List<String>();
            letsearchasneeded = true;
            dosearch = true;
            // Null keeps targetSessionId out of the body, as ToJsonDictionary skips it when it is
            // null or empty.
            targetSessionId = null;

            limit = int.MaxValue;
            WithTopHits = true;

        }

        public void setTarget(MediaTypes mediaType)
        {
            switch (mediaType)
            {
                case MediaTypes.Audio:
                    target = "audio";
                    break;
                case MediaTypes.Video:
                    target = "video";
                    break;
                // The combined type maps to "audio", the same as Audio, and a value not listed
                // leaves target unchanged.
                case MediaTypes.AudioAndVideo:
                    target = "audio";
                    break;
                case MediaTypes.Karaoke:
                    target = "karaoke";
                    break;
            }
        }

        public void updateDataForListViewRequest()
        {
            // Caps the result at a single item with top hits kept on, overriding any earlier
            // limit.
            WithTopHits = true;
            limit = 1;
        }

        public Dictionary<string, Object> ToJsonDictionary()
        {
            Dictionary<string, Object> dict = new Dictionary<string, object>();
            dict["resource"] = resource;
            dict["searchKind"] = searchKind;
            dict["filter"] = filter;
            dict["target"] = target;
            dict["order"] = order;
            dict["limitPerSource"] = limitPerSource;
            dict["limit"] = limit;
            dict["searchSources"] = searchSources;
            dict["letsearchasneeded"] = letsearchasneeded;
            dict["dosearch"] = dosearch;
            // The key is lowercase "withTopHits" even though the property is WithTopHits.
            dict["withTopHits"] = WithTopHits;

            if (!string.IsNullOrEmpty(targetSessionId))
            {
                dict["targetSessionId"] = targetSessionId;
            }

            return dict;
        }
    }
}
