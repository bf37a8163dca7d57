/*
 * Fetches the Twitter and Facebook widget URLs of a stream or an artist from the static-info
 * endpoint. Each public method builds a GET for staticinfo/getobject/{uid} with extended=1, tags
 * the instance with the kind of object it asked for, runs Request and reads Response as the
 * matching extended type. ProcessJSON switches on that tag to choose the type the JSON becomes, so
 * the tag is set before Request runs.
 */
using IxroVex.TormeraServerAPI;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

using fastJSON;

using jData.broadcast.radio;
using jData.media;

namespace IxroVex.TormeraServerAPI
{
    public class StaticInfoAPI : TormeraServerBaseAPI
    {
        protected enum eRequestType
        {
            undefined, // unknown type
            stream,
            artist
        }
        /// <summary>
        /// Starts as undefined, which makes ProcessJSON fall back to the base parser; only the two
        /// static methods set it.
        /// </summary>
        private eRequestType requestType = eRequestType.undefined;

        private StaticInfoAPI(TormeraServerBaseAPI apiBase)
            : base(apiBase)
        { }

        public static KeyValuePair<string, string> GetStreamTwitterAndFacebook(string streamUID)
        {
            // Parsing this fixed string gives a one-entry collection holding extended=1.
            NameValueCollection queryParams = HttpUtility.ParseQueryString(@"extended=1");
            // The UID is URL-encoded into the path, so a value such as a/b becomes a%2fb and stays
            // one path segment.
            StaticInfoAPI api = new StaticInfoAPI(GET(
                string.Empty,
                string.Format("staticinfo/getobject/{0}", HttpUtility.UrlEncode(streamUID)),
                null,
                queryParams
            ));
            api.requestType = eRequestType.stream;
            api.Request(null, null);
            StreamExtended response = api.Response as StreamExtended;
            // A missing or wrongly typed Response turns into null through the as cast; that and a
            // missing webContent both give a pair of nulls instead of an exception.
            if (response == null || response.webContent == null)
            {
                return new KeyValuePair<string, string>(null, null);
            }
            else
            {
                return new KeyValuePair<string, string>(response.webContent.twitterWidgetUrl, response.webContent.facebookWidgetUrl);
            }
        }


        public static KeyValuePair<string, string> GetArtistTwitterAndFacebook(string artistUID)
        {
            NameValueCollection queryParams = HttpUtility.ParseQueryString(@"extended=1");
            StaticInfoAPI api = new StaticInfoAPI(GET(
                string.Empty,
                string.Format("staticinfo/getobject/{0}", HttpUtility.UrlEncode(artistUID)),
                null,
                queryParams
            ));
            api.requestType = eRequestType.artist;
            api.Request(null, null);
            ArtistExtended response = api.Response as ArtistExtended;
            if (response == null || response.webContent == null)
            {
                return new KeyValuePair<string, string>(null, null);
            }
            else
            {
                return new KeyValuePair<string, string>(response.webContent.twitterWidgetUrl, response.webContent.facebookWidgetUrl);
            }
        }

        protected override object ProcessJSON(string jsonString)
        {
            switch (requestType)
            {
                case eRequestType.stream: return JSON.Instance.ToObject<StreamExtended>(jsonString);
                case eRequestType.artist: return JSON.Instance.ToObject<ArtistExtended>(jsonString);
            }
            return base.ProcessJSON(jsonString);
        }
    }
}
