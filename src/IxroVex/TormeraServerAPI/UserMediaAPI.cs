/*
 * Uploads a partial change set of a device's local track index as one POST. partialIndexUpload
 * puts the time, resource, functionality and purpose into the parameters, adds the optional
 * request id and each non-empty insert, change and delete list under its own key, and posts to the
 * device's partial index path. The outcome of Request is not handed back to the caller.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using jData;
using jData.event_log;

namespace IxroVex.TormeraServerAPI
{
    public class UserMediaAPI : TormeraServerBaseAPI
    {
        private UserMediaAPI(TormeraServerBaseAPI apiBase) : base(apiBase) 
        {
        }

        public static void partialIndexUpload(DateTime timeInfo, string functionality, string resource, string purpose, string requestId, string deviceID, 
                                              List<jData.media.LocalTrackForUpload> insItems, 
                                              List<jData.media.LocalTrackForUpload> chgItems,
                                              List<jData.media.LocalTrackForUpload> delItems)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The time is passed through the base class formatter before being sent.
            parameters.Add(@"timeInfo", TormeraServerBaseAPI.getExpectedFormatUTC(timeInfo));
            parameters.Add(@"resource", resource);
            parameters.Add(@"functionality", functionality);
            parameters.Add(@"purpose", purpose);
            // requestId must not be null because Length is read on it; an empty id is left out.
            if (requestId.Length > 0)
                parameters.Add(@"requestId", requestId);
            
            // Null and empty lists are both omitted, so a call with no changes sends only the
            // fixed fields.
            if (insItems != null && insItems.Count > 0)
            {
                parameters.Add(@"insTracks", insItems);
            }
            if (chgItems != null && chgItems.Count > 0)
            {
                parameters.Add(@"chgTracks", chgItems);
            }
            if (delItems != null && delItems.Count > 0)
            {
                parameters.Add(@"delTracks", delItems);
            }

            string uri = string.Format(@"usermedia/device/{0}/upload.index/partial", deviceID);
            TormeraServerBaseAPI api = POST(string.Empty, uri, parameters, true);
            api.Request();            
        }
    }
}
