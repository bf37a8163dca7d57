/*
 * Filter object for a track search, placed as is into the request body by SearchRequestData. Only
 * this class can set audiovideo, and it does so only in the constructor, to "all".
 */
using System;
using System.Collections.Generic;

namespace IxroVex.TormeraServerAPI
{
    public class SearchFilter
    {
        public readonly List<String> sources;
        public string text { get; set; }
        public string audiovideo { get; private set; }
        public readonly SearchFilterFlags flags;
        public int minimumStarRating;

        public SearchFilter()
        {
            sources = new List<String>();
            text = String.Empty;
            audiovideo = "all";
            flags = new SearchFilterFlags();
            minimumStarRating = 0;
        }
    }
}
