/*
 * Finds the servers the client should talk to. Initialize must run once before DiscoverServers; it
 * builds the discovery URL from the country code and configured discovery servers, along with the
 * fixed request body. DiscoverServers runs under a lock. It first takes a list from a registry
 * debug value, then a configured or test server, and only otherwise posts to the discovery service
 * and parses its "server" list. HandleError retries failed requests, first against resolved IP
 * addresses of the host and then against numbered variants of the host name. Entries are turned
 * into absolute URIs, and an empty result marks the internet as unavailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ManagedConfig;
using log4net;
using ManagedInterfaces;
using Microsoft.Win32;

namespace IxroVex.TormeraServerAPI
{
    public class DiscoveryAPI : TormeraServerBaseAPI
    {
		/// <summary>
		/// Attempt limit while resolving the host to IP addresses; the next constant limits the
		/// numbered-domain attempts.
		/// </summary>
		private const int MAX_RETRY_WITH_HOST_RESOLVING = 5;
		private const int MAX_RETRY_WITH_DIFFERENT_DOMAINS = 5;
        private static ILog logger = LogManager.GetLogger(typeof(DiscoveryAPI).Name);
        /// <summary>
        /// Serializes DiscoverServersInternal, which writes the current username into the shared
        /// commonRequestData before each request.
        /// </summary>
        private static object syncObj = new object();
        private static string mainRequestUrl = string.Empty;
        private static Dictionary<string, object> commonRequestData = null;
        private static ITormeraLoginAccountProvider accountProvider = null;
        /// <summary>
        /// When non-empty, discovery is skipped and this single server is returned. Initialize sets
        /// it from configuration, and setTestServer can set it later.
        /// </summary>
        private static string tormeraServerToBeReturnedInsteadOfDiscovery = null;

        /// <summary>
        /// mainRequestUrl is never empty after this runs, so a second call throws.
        /// </summary>
        public static void Initialize(ITormeraLoginAccountProvider tormeraLoginAccountProvider)
        {
            if(!string.IsNullOrEmpty(mainRequestUrl))
            {
                throw new InvalidOperationException("DiscoveryAPI has been already initialized!");
            }

            accountProvider = tormeraLoginAccountProvider;
            mainRequestUrl = createMainRequestUrl();
            commonRequestData = createCommonRequestData();
            tormeraServerToBeReturnedInsteadOfDiscovery = CommonConfig.Instance.ViewServerInsteadOfDiscovery;
        }

        public static void setTestServer(string url)
        {
            tormeraServerToBeReturnedInsteadOfDiscovery = url;
        }

        private static string createMainRequestUrl()
        {
            string countryCode = CommonConfig.Instance.CountryCodeFromServer;
            string discoveryServers = CommonConfig.Instance.TormeraDiscoveryServers;
            // A missing country code falls back to "xx". A code of "de" gives a host of "de."
            // followed by the discovery servers setting, with the path
            // "/{API_VERSION}/discovery/".
            var mainRequestUriBuilder = new UriBuilder("http", string.Format("{0}.{1}", (string.IsNullOrEmpty(countryCode) ? "xx" : countryCode), discoveryServers));
            mainRequestUriBuilder.Path =string.Format("/{0}/discovery/", API_VERSION);
            
            return mainRequestUriBuilder.Uri.AbsoluteUri;
        }

        private static Dictionary<string, object> createCommonRequestData()
        {
            var mainRequestData = new Dictionary<string, object>();
            mainRequestData.Add("tormera_kind", TormeraInfo.Instance.TormeraKind);
            mainRequestData.Add("tormera_version", TormeraInfo.Instance.AppVersion);
            mainRequestData.Add("user_uuid", CommonConfig.Instance.AnonymousLoginUsername);
            mainRequestData.Add("machine_uuid", TormeraInfo.Instance.GetUUID());
            mainRequestData.Add("location", string.Empty);
            mainRequestData.Add("username", string.Empty);
                        
            return mainRequestData;
        }
            
        /// <summary>
        /// Per-instance retry state: getRequestUrl reads it and HandleError advances it.
        /// </summary>
        private bool useHostResolving = true;
        private int retryCount = 0;

        /// <summary>
        /// The body is commonRequestData, which Initialize builds, so construction needs Initialize
        /// first. Response starts as an empty list.
        /// </summary>
        private DiscoveryAPI() : base(POST(string.Empty, string.Empty, commonRequestData, false))
        {
            Response = new List<string>();
        }

        /// <summary>
        /// While resolving is on, the host is replaced by a resolved IP. If resolution fails, the
        /// object switches to numbered domains for good and restarts the count. The digit goes at
        /// index 2, right after a two-letter country code: with retryCount 0, "xx.&lt;servers&gt;"
        /// becomes "xx1.&lt;servers&gt;", then xx2 on the next retry.
        /// </summary>
        protected override Uri getRequestUrl()
        {
            Uri resolved = useHostResolving ? ResolveHostname(mainRequestUrl) : null;
            if (resolved != null)
            {
                return resolved;
            }
            else
            {
                if (useHostResolving)
                {
                    useHostResolving = false;
                    retryCount = 0;
                }
                var builder = new UriBuilder(mainRequestUrl);
                builder.Host = builder.Host.Insert(2, (retryCount + 1).ToString());
                return builder.Uri;                    
            }
        }

        /// <summary>
        /// Picks a random address of the host on each call. A lookup failure lands in the catch and
        /// yields null. So does an empty address list, because Next(0) gives 0 and index 0 is then
        /// out of range.
        /// </summary>
        private static Uri ResolveHostname(string requestUrl)
        {
            try
            {
                var builder = new UriBuilder(requestUrl);
                var hostEntry = Dns.GetHostEntry(builder.Host);
                var randomIndex = new Random().Next(hostEntry.AddressList.Length);
                builder.Host = hostEntry.AddressList[randomIndex].ToString();
                return new Uri(builder.Uri.AbsoluteUri);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Expects a top-level "server" array of strings and returns it as a List&lt;string&gt;.
        /// </summary>
        protected override object ProcessJSON(string jsonString)
        {
            var responseData = fastJSON.JSON.Instance.Parse(jsonString) as Dictionary<string, object>;
            return (responseData["server"] as System.Collections.ArrayList).Cast<string>().ToList();
        }

        /// <summary>
        /// Only a WebException retries, calling Request again from inside the handler. Resolving
        /// attempts run at counts 0 to 4. The fifth failure raises the count to 5, resets it and
        /// switches to numbered domains, which run xx1 to xx5 until the count reaches 5 again and
        /// retries stop.
        /// </summary>
        protected override void HandleError(Uri requestUri)
        {
            if (Error.Exception is WebException)
            {
                retryCount++;
                if (useHostResolving)
                {
                    if (retryCount < MAX_RETRY_WITH_HOST_RESOLVING)
                    {
                        Request();                  
                    }
                    else
                    {
                        retryCount = 0;
                        useHostResolving = false;
                        Request();                
                    }
                }
                else
                {
					if (retryCount < MAX_RETRY_WITH_DIFFERENT_DOMAINS)
					{
						Request();					
					}
				}
            }
        }

        /// <summary>
        /// Entries that FixUri cannot parse are dropped. Only an empty list touches the internet
        /// status, and it sets it to unavailable.
        /// </summary>
        public static List<string> DiscoverServers()
        {
            var servers = DiscoverServersInternal().Select(u => new { u, uri = FixUri(u) }).Where(a => a.uri != null).Select(a => a.uri.AbsoluteUri).ToList();

            if (servers.Count == 0)
            {
                InternetStatus.Instance.NoInternetAvailable = true;
            }

            return servers;
        }

        private static Uri FixUri(string uri)
        {
            try
            {
                if (uri.StartsWith("http")) return new Uri(uri);
                if (CommonConfig.Instance.TormeraServerEnableEncryption) return new Uri("https://" + uri);
                return new Uri("http://" + uri);
            }
            catch(Exception)
            {
                logger.ErrorFormat("Invalid URI: "+uri);
            }
            return null;
        }


        private static List<string> DiscoverServersInternal()
        {
            lock (syncObj)
            {
                // The registry value takes precedence and is checked before the initialization
                // guard, so it works even before Initialize.
                var fakeResponse = GetFakeResponseFromRegistry();
                if (fakeResponse != null)
                {
                    logger.WarnFormat("Returning fake response form registry: [{0}]", string.Join(", ", fakeResponse));
                    return fakeResponse;
                }
                if (string.IsNullOrEmpty(mainRequestUrl))
                {
                    throw new InvalidOperationException("DiscoveryAPI has NOT been initialized yet!");
                }

                List<string> discoveryResult = null;

                if (string.IsNullOrEmpty(tormeraServerToBeReturnedInsteadOfDiscovery))
                {
                    commonRequestData["username"] = accountProvider.getCurrentAccount().Username;
                    var discoveryApi = new DiscoveryAPI();
                    discoveryResult = discoveryApi.Request() as List<string>;
                    logger.InfoFormat("Returning servers: [{0}]", string.Join(", ", discoveryResult));
                }
                else
                {
                    discoveryResult = new List<string> {tormeraServerToBeReturnedInsteadOfDiscovery};
                    logger.WarnFormat("Returning test server {0}", string.Join(", ", discoveryResult));
                }

                return discoveryResult;
            }
        }

        /// <summary>
        /// The value is split on commas, trimmed, and empty entries are dropped, so " a, ,b " gives
        /// ["a","b"]. A missing value gives null, and a value of only commas gives an empty list.
        /// </summary>
        private static List<string> GetFakeResponseFromRegistry()
        {
            string v = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\BelsaTra\DebugSettings", "FakeDiscoveryResponse", null) as string;
            if (v != null)
            {
                var result = v.Split(",".ToCharArray()).Select(e => new { s = e.Trim() }).Where(a => a.s != "").Select(a => a.s);
                return result.ToList();
            }
            return null;
        }
    }
}
