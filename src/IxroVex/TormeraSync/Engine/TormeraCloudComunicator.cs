/*
 * Wraps HTTP access to one per-user storage collection on a sync server. It builds URLs from the
 * account's base URL, username and collection name, sends GET, PUT, POST and DELETE requests that
 * carry the account's authentication header, and converts JSON bodies to and from WeaveBasicObject
 * lists through WBOToJSONConverter. Put and Post write their body in WriteRequest, which then
 * reads the reply through GetResponse, as Get and DeleteDataFromCollection also do. Errors while
 * sending or reading are logged and not rethrown: a message containing "401" triggers the
 * authentication-failed callback, and callers receive an empty string. A TLS authentication error
 * also queues the certificate-failure callback on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Net;
using System.Globalization;
using System.IO;

using BelsaTra.Utils;
using BelsaTra.BaseServices.DebugUtils;
using ManagedInterfaces;
using System.Diagnostics;
using System.Security.Authentication;
using BelsaTra.BaseServicesNet;

using fastJSON;

namespace IxroVex.TormeraSync.Engine
{
    public class TormeraCloudComunicator
    {
        /// <summary>
        /// Supplies the base URL, username and authentication header; these are read again on each
        /// request, so account changes apply to later calls.
        /// </summary>
        private ITormeraLoginAccount userAccount;
        /// <summary>
        /// Its ToString value becomes the last path segment of every URL this instance builds.
        /// </summary>
        private eCollection collection;

        public ITormeraLoginAccount UserAccount
        {
            get { return this.userAccount; }
        }

        /// <summary>
        /// Both callbacks stay null unless the six-argument constructor sets them; while null,
        /// failures are only logged.
        /// </summary>
        private TormeraSync.AuthenticationFailedDelegate authenticationFailed = null;
        private CertificationValidationFailedDelegate certificationFailedCallback = null;
        /// <summary>
        /// Sent as the X-TORMERA-EVENT-RESOURCE header on writes; left empty, the header is
        /// omitted.
        /// </summary>
        private String uuid = String.Empty;
        /// <summary>
        /// Passed to each WBOToJSONConverter created here; keeps fastJSON's global setting when the
        /// two-argument constructor is used.
        /// </summary>
        private Boolean serializeNullValues = JSON.Instance.SerializeNullValues;

        public TormeraCloudComunicator(ITormeraLoginAccount userAccount, eCollection col, String id, TormeraSync.AuthenticationFailedDelegate deleg, CertificationValidationFailedDelegate certFailedCallback, Boolean serializeNullValues)
        {
            this.userAccount = userAccount;
            this.collection = col;
            this.authenticationFailed = deleg;
            this.certificationFailedCallback = certFailedCallback;
            this.uuid = id;
            this.serializeNullValues = serializeNullValues;
        }

        public TormeraCloudComunicator(ITormeraLoginAccount userAccount, eCollection col)
        {
            this.userAccount = userAccount;
            this.collection = col;
        }

        /// <summary>
        /// The HTTP method is the enum member's name, e.g. eMethod.DELETE gives "DELETE".
        /// </summary>
        private WebRequest CreateRequest(String url, eMethod mh)
        {
            WebRequest request = WebRequest.Create(url);

            request.Headers.Add(this.userAccount.AuthenticationHeader);

            // Only POST and PUT carry the event header, and only when an id was given.
            if (!String.IsNullOrEmpty(this.uuid) && (mh == eMethod.POST || mh == eMethod.PUT))
                request.Headers.Add(String.Format("X-TORMERA-EVENT-RESOURCE: {0}", this.uuid));

            request.Method = mh.ToString();
            return request;
        }

        /// <summary>
        /// Closing the request stream ends the body before the reply is requested from GetResponse.
        /// </summary>
        private String WriteRequest(WebRequest request, String requestMessage)
        {
            try
            {
                Stream s = request.GetRequestStream();
                StreamWriter sw = new StreamWriter(s);
                sw.Write(requestMessage);
                sw.Flush();
                s.Close();
                return GetResponse(request);
            }
            catch (Exception ex)
            {
                // Errors caught here come from opening or writing the request stream; those caught
                // inside GetResponse do not reach this block.
                Logger.Instance().WriteLog(LogLevels.lgEXTERNAL, ex.Message);

                if (authenticationFailed != null)
                {
                    // A 401 is detected only by the status code appearing in the exception message
                    // text.
                    if (ex.Message.Contains("401"))
                        authenticationFailed();
                }
            }
            // Returns an empty string on failure, the same value GetResponse returns when it
            // fails.
            return String.Empty;
        }

        /// <summary>
        /// Returns the whole response body as text, or an empty string on any error; the response
        /// and the reader are closed in every case.
        /// </summary>
        private String GetResponse(WebRequest request)
        {
            String content = String.Empty;
            HttpWebResponse myHttpResponse = null;
            StreamReader sr = null;

            
            try
            {
                // send sync request
                var timer = Stopwatch.StartNew(); 
                myHttpResponse = request.GetResponse() as HttpWebResponse;
                sr = new StreamReader(myHttpResponse.GetResponseStream());
                content = sr.ReadToEnd();
                // Only successful calls are reported; the time covers sending the request and
                // reading the full body.
                UsageStatistics.ReportAggregateValue("SyncServerTimesMS",(int)timer.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                WebException webEx = ex as WebException;
                // An HTTP error can still carry a response, which is closed so its connection is
                // released.
                if (webEx != null && webEx.Response != null)
                    webEx.Response.Close();

                Logger.Instance().WriteLog(LogLevels.lgEXTERNAL, ex.Message);

                if (authenticationFailed != null)
                {
                    if (ex.Message.Contains("401"))
                        authenticationFailed();
                }

                // A TLS handshake failure arrives as an AuthenticationException wrapped inside the
                // outer exception.
                AuthenticationException authException = ex.InnerException as AuthenticationException;
                if (authException != null && this.certificationFailedCallback != null)
                {
                    Logger.Instance().WriteLog(LogLevels.lgEXTERNAL, "AuthenticationException caught - Tormera will exit");
                    // The callback is queued onto the UI thread and runs after this method has
                    // already returned its empty content.
                    UIDispatcher.BeginInvoke(() =>
                    {
                        this.certificationFailedCallback();
                    });
                }
            }
            finally
            {
                if (myHttpResponse != null)
                    myHttpResponse.Close();

                if (sr != null)
                    sr.Close();
            }
            return content;
        }

        /// <summary>
        /// Nothing is inserted between BaseUrl and username, so BaseUrl must end with a slash; e.g.
        /// BaseUrl "B/", user "u" and collection playlists give "B/u/storage/playlists/".
        /// </summary>
        private string BuildUrl()
        { 
            StringBuilder sb = new StringBuilder(this.userAccount.BaseUrl);
            sb.Append(this.userAccount.Username);
            sb.Append("/storage/");
            sb.Append(this.collection.ToString());
            sb.Append("/");
            return sb.ToString();
        }

        protected String Get(string url)
        {
            using (var trace = new ScopedTraceNET(String.Format("--MEASURE_LOGIN-- TormeraCloudCommunicator::GetTormeraCloudCommunicator::Get({0})", url)))
            {
                using (var trace2 = new ScopedTraceNET("TormeraCloudCommunicator::GetTormeraCloudCommunicator::Get"))
                {
                    WebRequest request = this.CreateRequest(url, eMethod.GET);
                    return GetResponse(request);
                }
            }
        }

        protected String Put(string url, String wbo)
        {
            using (var trace = new ScopedTraceNET(String.Format("--MEASURE_LOGIN-- TormeraCloudCommunicator::Put({0}, {1} byte)", url, wbo.Length)))
            {
                // Disabling Expect: 100-continue sends the body without waiting for an interim
                // reply; the setting is on the ServicePoint, so it also affects later requests to
                // the same host.
                WebRequest request = this.CreateRequest(url, eMethod.PUT);
                ((HttpWebRequest)request).ServicePoint.Expect100Continue = false;
                return WriteRequest(request, wbo);
            }
        }

        protected String Post(string url, String wbo)
        {
            using (var trace = new ScopedTraceNET(String.Format("--MEASURE_LOGIN-- TormeraCloudCommunicator::Post({0}, {1} byte)", url, wbo.Length)))
            {
                WebRequest request = this.CreateRequest(url, eMethod.POST); ;
                ((HttpWebRequest)request).ServicePoint.Expect100Continue = false;
                return WriteRequest(request, wbo);
            }
        }

        public List<WeaveBasicObject> GetWBOList(double newerThan)
        {
            // The timestamp uses the invariant culture, so 1234.5 becomes "1234.5" even on locales
            // that write a decimal comma.
            String url = this.BuildUrl() + "?full=true&sort=index&newer=" + newerThan.ToString(CultureInfo.InvariantCulture);
            String response = Get(url);
            WBOToJSONConverter converter = new WBOToJSONConverter(this.serializeNullValues);
            return converter.ConvertBack(response);
        }

        public List<WeaveBasicObject> GetLastModifiedItems(int itemCount)
        {
            // For example, itemCount 20 appends "?full=true&sort=newest&limit=20".
            String url = this.BuildUrl() + "?full=true&sort=newest&limit=" + itemCount.ToString(CultureInfo.InvariantCulture);
            String response = Get(url);
            WBOToJSONConverter converter = new WBOToJSONConverter(this.serializeNullValues);
            return converter.ConvertBack(response);
        }

        public TormeraCloudResponse UpdateWBO(List<WeaveBasicObject> wboList)
        {
            WBOToJSONConverter converter = new WBOToJSONConverter(this.serializeNullValues);
            String wbo = converter.Convert(wboList);
            String url = this.BuildUrl();
            // The whole list goes in one POST to the collection URL, and the reply is parsed for
            // the modified time and the ids that succeeded.
            String response = Post(url, wbo);
            return new TormeraCloudResponse(response);
        }

        public TormeraCloudResponse UpdateWBO(WeaveBasicObject wbo)
        {
            WBOToJSONConverter converter = new WBOToJSONConverter(this.serializeNullValues);
            String wboString = converter.Convert(wbo);
            // A single object is PUT to the collection URL plus its id, e.g.
            // "B/u/storage/playlists/abc".
            String url = this.BuildUrl() + wbo.id;
            String response = Put(url, wboString);
            return new TormeraCloudResponse(response);
        }

        public bool DeleteDataFromCollection()
        {
            String url = this.BuildUrl();
            WebRequest request = this.CreateRequest(url, eMethod.DELETE);
            String response = GetResponse(request);

            // Only the exact body "true" counts as success; a failed request yields an empty
            // string and therefore false.
            if (response.Equals("true"))
                return true;
            else
                return false;
        }
    
        /// <summary>
        /// Member names are sent verbatim as HTTP method names.
        /// </summary>
        private enum eMethod { GET, PUT, POST, DELETE };
    }
}
