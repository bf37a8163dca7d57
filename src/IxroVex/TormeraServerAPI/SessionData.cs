/*
 * Holds the server address, session id and server version of one session and turns them into
 * request URIs. PrepareRequest builds paths of the form 3.0/<sessionId>/<basePath><navigationUrl>,
 * leaving out the session id only for session/new. It also merges the functionality name, the
 * caller's parameters and any parameters inside the navigation URL into one query. The static
 * overload serves callers without a SessionData, such as createSession, while the instance
 * overload supplies its own server and id. CreateSecureHttpBuilder parses the server string into a
 * UriBuilder and logs before rethrowing on failure.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;

using BelsaTra.Utils;

namespace IxroVex.TormeraServerAPI
{
    public class SessionData
    {
        public readonly string TormeraServer;
        public readonly string TormeraSessionID;
        public readonly string ServerVersion;

        /// <summary>
        /// Only the server is checked here, and an empty session id is rejected later by
        /// PrepareRequest unless the path is session/new.
        /// </summary>
        public SessionData(string server, string sessionId, string serverVersion)
        {
            if(string.IsNullOrWhiteSpace(server))
                throw new ArgumentException("server must not be empty");

            this.TormeraServer = server;
            this.TormeraSessionID = sessionId;
            this.ServerVersion = serverVersion;
        }

        public override string ToString()
        {
            // Formats as '<sessionId>@<server>'.
            return TormeraSessionID + "@" + TormeraServer;
        }

        public UriBuilder PrepareRequest(string functionality, string basePath, string navigationUrl, NameValueCollection queryParams)
        {
            return PrepareRequest(this.TormeraServer, this.TormeraSessionID, functionality, basePath, navigationUrl, queryParams);
        }

        static bool useSessionIdInPrepareRequest(string basePath)
        {
            // Exact match only, so 'session/new/' or '/session/new' would still require a session
            // id.
            return basePath != "session/new";
        }

        public static UriBuilder PrepareRequest(string server, string sessionId, string functionality, string basePath, string navigationUrl, NameValueCollection queryParams)
        {
            // Nulls are normalized first. When a queryParams collection is passed, it is changed
            // in place, because functionality and navigation parameters are set on it.
            if(basePath == null)
                basePath = string.Empty;
            if(navigationUrl == null)
                navigationUrl = string.Empty;
            if(queryParams == null)
                queryParams = HttpUtility.ParseQueryString(string.Empty);
            if(!string.IsNullOrEmpty(functionality))
                queryParams.Set("functionality", functionality);

            // A leading '/' makes the navigation URL replace basePath, so it is then resolved
            // against 3.0/<sessionId>/ directly.
            if(navigationUrl.StartsWith("/"))
            {
                basePath = string.Empty;
                navigationUrl = navigationUrl.Substring(1);
            }

            UriBuilder retval = CreateSecureHttpBuilder(server);
            retval.Host = retval.Host;

            // prepare route path and query
            StringBuilder sb = new StringBuilder("3.0");

            sb.Append("/");

            // for non 'session/new' requests the session id has to be pushed to the path
            if(useSessionIdInPrepareRequest(basePath))
            {
                if(string.IsNullOrWhiteSpace(sessionId))
                    throw new ArgumentException("sessionId must not be empty");

                sb.Append(sessionId);
                sb.Append("/");
            }

            retval.Path = sb.ToString();

            // build the uri
            try
            {
                // Because the prefix ends in '/', a basePath of 'broadcast/radio/count' resolves
                // to 3.0/<id>/broadcast/radio/count. Leading slashes are trimmed so basePath
                // cannot replace the prefix.
                Uri requestUri = new Uri(new Uri(retval.Uri.AbsoluteUri), basePath.TrimStart('/'));

                if (!string.IsNullOrEmpty(navigationUrl))
                {
                    // NOTE: DOT NOT 'Uri.EscapeUriString()' navigationUrls. Otherwise this will disturb the '#' character.
                    //       Unfortunately the '#' character is needed in some cases.
                    //       So we will just do this in an intuitive way: replace it manually!!!
                    navigationUrl = navigationUrl.Replace("#", HttpUtility.UrlEncode("#"));

                    // Resolved against the full base. A base ending in '/' keeps its last segment,
                    // so 'HomeView/' plus './abc' gives HomeView/abc, while a base without the
                    // slash has its last segment replaced.
                    requestUri = new Uri(requestUri, navigationUrl);

                    // parse test query
                    NameValueCollection fromNavigationUrlParams = HttpUtility.ParseQueryString(requestUri.Query);

                    // Navigation query values win over same-named caller values. They are
                    // URL-encoded here because the assembled query is URL-decoded once before
                    // assignment.
                    foreach (string key in fromNavigationUrlParams.Keys)
                    {
                        queryParams.Set(key, HttpUtility.UrlEncode(fromNavigationUrlParams.Get(key)));
                    }//end foreach()
                }//end if()

                retval = new UriBuilder(requestUri);
                // Any query already in the resolved URI is replaced by the merged collection.
                retval.Query = HttpUtility.UrlDecode(queryParams.ToString());
            }
            catch (System.UriFormatException ex)
            {
                // Logs and rethrows, so malformed input reaches the caller as a
                // UriFormatException.
                Logger.Instance().WriteLog(LogLevels.CONNECTION, "PrepareRequest# FAILED!!! " + (ex.Message ?? string.Empty));

                throw;
            }

            return retval;
        }

        public UriBuilder CreateSecureHttpBuilder()
        {
            return CreateSecureHttpBuilder(this.TormeraServer);
        }

        static UriBuilder CreateSecureHttpBuilder(string server)
        {
            // An empty server throws InvalidOperationException, and unparsable text is logged and
            // rethrown as a UriFormatException.
            if (string.IsNullOrEmpty(server))
            {
                Logger.Instance().WriteLog(LogLevels.ERROR, "CreateSecureHttpBuilder# FAILED!!! TormeraServer is not set!");
                throw new InvalidOperationException("TormeraServer has been not initialized yet!");
            }

            UriBuilder retVal = null;
            try
            {
                retVal = new UriBuilder(server);
            }
            catch (System.UriFormatException ex)
            {
                Logger.Instance().WriteLog(LogLevels.CONNECTION, string.Format("CreateSecureHttpBuilder# FAILED!!! TormeraServer={0}", server));
                if (!string.IsNullOrEmpty(ex.Message))
                    Logger.Instance().WriteLog(LogLevels.CONNECTION, "CreateSecureHttpBuilder# " + ex.Message);

                throw;
            }

            return retVal;
        }

        public UriBuilder CreateHttpBuilder()
        {
            // Same checks and parsing as CreateSecureHttpBuilder, but reading the instance's
            // TormeraServer directly.
            if (string.IsNullOrEmpty(TormeraServer))
            {
                Logger.Instance().WriteLog(LogLevels.ERROR, "CreateHttpBuilder# FAILED!!! TormeraServer is not set!");
                throw new InvalidOperationException("TormeraServer has been not initialized yet!");
            }

            UriBuilder retVal = null;
            try
            {
                retVal = new UriBuilder(TormeraServer);
            }
            catch (System.UriFormatException ex)
            {
                Logger.Instance().WriteLog(LogLevels.CONNECTION, string.Format("CreateHttpBuilder# FAILED!!! TormeraServer={0}", TormeraServer));
                if (!string.IsNullOrEmpty(ex.Message))
                    Logger.Instance().WriteLog(LogLevels.CONNECTION, "CreateHttpBuilder# " + ex.Message);

                throw;
            }

            return retVal;
        }
    }
}
