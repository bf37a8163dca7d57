using IxroVex.TormeraServerAPI; 
using System;
using System.Collections.Generic;
using System.Linq;



namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Tracks the last accepted revision and base path for each response resource so older
    /// responses can be rejected.
    /// </summary>
    public class ServerRequestResurceRevisionHelper
    {
        public const string RadioResource = "radio";
        public const string SuggestionStationsResource = "suggestion";
        public const string ArtistResource = "artist";
        public const string HistoryResource = "songHistory";
        /// <summary>
        /// This string is the value compared with resource names; changing it breaks matching with
        /// what QueryBuilder and the server use.
        /// </summary>
        public const string ShowAndPodcastsResource = "showsAndPodcats";

        private Dictionary<string, ServerResponse>          _resourceRevsionMap = null;


        /// <summary>
        /// Constructor.
        /// </summary>
        public ServerRequestResurceRevisionHelper(bool buildDefaultResourceList)
        {
            _resourceRevsionMap = new Dictionary<string, ServerResponse>();
            if (buildDefaultResourceList)
            {
                _resourceRevsionMap.Add(RadioResource, new ServerResponse(RadioResource));
                _resourceRevsionMap.Add(SuggestionStationsResource, new ServerResponse(SuggestionStationsResource));
                _resourceRevsionMap.Add(ArtistResource, new ServerResponse(ArtistResource));
                _resourceRevsionMap.Add(ShowAndPodcastsResource, new ServerResponse(ShowAndPodcastsResource));
                _resourceRevsionMap.Add(HistoryResource, new ServerResponse(HistoryResource));
            }
        }



        /// <summary>
        /// 
        /// </summary>
        /// <param name="resource"></param>
        public void AddResource(string resource)
        {
            // Throws if the resource is already registered.
            _resourceRevsionMap.Add(resource, new ServerResponse(resource));
        }


        /// <summary>
        /// To eliminate strange radioview jumps in thwe UI, there is a current like a common user sees in the
        /// radio stream list. Therefore, a revision number exists relevant to refresh a view if a new revision 
        /// is provided. 
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="responseRevisionNumber"></param>
        /// <param name="isRefresh"></param>
        /// <returns></returns>
        public bool IsRevisionValid(string resourceName, int? responseRevisionNumber, bool isRefresh = false)
        {
            var storedRevision              = int.MinValue;
            ServerResponse serverResponse   = null; 

            // An unknown resource, empty name or missing revision is always rejected.
            if (!string.IsNullOrEmpty(resourceName) && _resourceRevsionMap.TryGetValue(resourceName, out serverResponse) && responseRevisionNumber.HasValue)
            {
                // Example: with a stored revision of 5, a response of 6 is accepted; 5 is accepted
                // only on refresh; 4 never.
                storedRevision = serverResponse.Revision;
                //
                // Refresh requests may carry the same revision as the last accepted response,
                // so for a refresh an equal revision is accepted as well.
                return (  responseRevisionNumber > storedRevision || (isRefresh && responseRevisionNumber >= storedRevision));
            }

            return false;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public int GetRevision(string resource)
        {
            // int.MinValue marks an unknown resource; a null resource throws.
            var rev                         = int.MinValue;
            ServerResponse serverResponse   = null;

            if (_resourceRevsionMap.TryGetValue(resource, out serverResponse))
            {
                rev = serverResponse.Revision;
            }

            return rev;
        }


        public void ResetRevisions()
        {
            // The keys are copied first so the map is not enumerated while entries are being
            // touched.
            _resourceRevsionMap.Keys.ToList().ForEach(i => _resourceRevsionMap[i].ResetRevsion());
        }




        /// <summary>
        /// 
        /// </summary>
        /// <param name="res"></param>
        /// <param name="rev"></param>
        /// <param name="basePath"></param>
        public void UpdateRevision(string res, int rev, string basePath)
        {
            if (!String.IsNullOrEmpty(res))
            {
                // Replacing the entry also clears any pause state, because the new ServerResponse
                // starts unpaused.
                _resourceRevsionMap[res] = new ServerResponse(res, rev, basePath, false);
            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="srv"></param>
        /// <param name="isRefresh"></param>
        public void UpdateRevision(RadioViewServerResponse srv, bool isRefresh)
        {
            if (!String.IsNullOrEmpty(srv.Resource))
            {
                _resourceRevsionMap[srv.Resource] = new ServerResponse(srv, isRefresh); 
            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public bool ResumeResource(string resource)
        {
            // Returns true only if the state actually changed from paused to running; resources at
            // revision 0 or below count as absent and cannot be paused or resumed.
            if (IsResourceExist(resource))
            {
                ServerResponse serverResponse = null;

                if (_resourceRevsionMap.TryGetValue(resource, out serverResponse))
                {
                    if(serverResponse.IsResourcePaused)
                    {
                        serverResponse.IsResourcePaused = false;
                        return true;
                    }
                }
            }

            return false;
        }



        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool PauseResource(string resource)
        {
            // Returns true only on a running to paused change.
            if(IsResourceExist(resource))
            {
                ServerResponse serverResponse = null;

                if (_resourceRevsionMap.TryGetValue(resource, out serverResponse))
                {
                    if (!serverResponse.IsResourcePaused)
                    {
                        serverResponse.IsResourcePaused = true;
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// A resource exists once it has a positive revision.
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public bool IsResourceExist(string resource)
        {
            // A resource registered by default starts at revision 0 and so does not exist until a
            // positive revision is stored.
            int rev         = GetRevision(resource);
            return rev > 0;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public string GetBasePath(string resource)
        {
            ServerResponse serverResponse   = null;

            // A null resource throws; an unknown one returns null.
            if (_resourceRevsionMap.TryGetValue(resource, out serverResponse))
            {
                return serverResponse.BasePath;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// ServerResponse values resource, version and position combined with a valid RadioViewModel resource value.
        /// (Trimming away pagination information - here, resource is the fragment of the ResponseServer that eventually helps to combine multiple requests to one ResponseHandling.)
        /// </summary>
        private class ServerResponse
        {  
            public ServerResponse(string resource, int revision, string basePath, bool refreshResponse)
            {
                Resource                    = resource;
                Revision                    = revision;
                BasePath                    = basePath;
                IsRefresh                   = refreshResponse;
                IsResourcePaused            = false;
            }


            public ServerResponse(RadioViewServerResponse srv, bool refreshResponse)
            {
                Resource                    = srv.Resource;
                Revision                    = srv.Revision;
                BasePath                    = srv.BasePath; 
                IsRefresh                   = refreshResponse;
                IsResourcePaused            = false;
            }

            public ServerResponse(string resource)
            {
                Resource                    = resource;
                Revision                    = 0;
                BasePath                    = null; 
                IsRefresh                   = false;
                IsResourcePaused            = false; 
            }


            public int Revision { get; private set; }
            public string Resource { get; private set; }
            public string BasePath { get; private set; }

            public bool IsRefresh { get; set; }

            public bool IsResourcePaused { get; set; }

            public void ResetRevsion()
            {
                // Only the revision resets; base path and pause state are kept.
                Revision = 0;
            }
        }
    }
}
