/*
 * Sends signed HTTP requests to the current server session and turns the JSON replies into
 * objects. The static GET and POST factories only record a request description; nothing goes over
 * the network until Request or RequestAsync runs. At that point the URL is built from the shared
 * CurrentSession under one process-wide lock, and the response is parsed into Response. On
 * failure, the caught exception is condensed into Error, and some failures start a rediscovery
 * that clears the session and tries discovered servers in order. InitializeServerAPI must run
 * before any session exists, and the secure URL builder blocks until initial discovery has been
 * signalled.
 */
using IxroVex.TormeraSessions;
using IxroVex.Utils;
using log4net;
using ManagedInterfaces;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace IxroVex.TormeraServerAPI
{
    public class TormeraServerBaseAPI
    {
        /// <summary>
        /// getResourceString turns each member into the path segment the server expects.
        /// </summary>
        public enum ResourceType { Dashboard, Radio, Podcast, TV, Wishes, Wishlists }
        public const string API_VERSION = "3.0";
        private static ILog logger = LogManager.GetLogger(typeof(TormeraServerBaseAPI).Name);
        /// <summary>
        /// Receives one timing line for each successful request, written by Request and
        /// RequestAsync.
        /// </summary>
        private static ILog profileLogger = LogManager.GetLogger("Profile");

        /// <summary>
        /// Condensed view of a failed request. Only WebExceptions get more than the defaults set by
        /// the private constructor. ExceededLimit and ExceedingValue are not set there, so they
        /// stay null unless the error body carries "limit" or "value".
        /// </summary>
        public class ServerError
        {
            public Exception Exception { get; private set; }
            public HttpStatusCode HttpStatusCode { get; private set; }
            public WebExceptionStatus WebExceptionStatus { get; private set; }
            public bool IsCustomError { get; private set; }
            public int ErrorNumber { get; private set; }
            public string Description { get; private set; }
            public string Action { get; private set; }
            public string CollisionAccountUsername { get; private set; }
            public string ExceededLimit { get; private set; }
            public string ExceedingValue { get; private set; }
            /// <summary>
            /// Defaults for non-web exceptions: status OK, Success, ErrorNumber -1 and empty
            /// strings. With these, requestErrorNeedsRediscovery returns false.
            /// </summary>
            private ServerError(Exception ex)
            {
                Exception = ex;
                HttpStatusCode = HttpStatusCode.OK;
                WebExceptionStatus = WebExceptionStatus.Success;
                IsCustomError = false;
                ErrorNumber = -1;
                Description = string.Empty;
                Action = string.Empty;
                CollisionAccountUsername = string.Empty;
            }
            /// <summary>
            /// HttpStatusCode starts as InternalServerError and is replaced only when an HTTP
            /// response exists. A timeout with no response therefore reports 500, which is below
            /// BadGateway (502), so such an error alone does not trigger rediscovery.
            /// </summary>
            public static ServerError From(Exception ex)
            {
                var parsedError = new ServerError(ex);
                if (parsedError.Exception is WebException)
                {
                    var webException = parsedError.Exception as WebException;
                    parsedError.WebExceptionStatus = webException.Status;
                    parsedError.HttpStatusCode = HttpStatusCode.InternalServerError;
                    if (webException.Response is HttpWebResponse) {
                        try {
                            // Disposing the response here releases the connection once the error
                            // body has been read.
                            using (var webResponse = webException.Response as HttpWebResponse) {
                                parsedError.HttpStatusCode = webResponse.StatusCode;
                                using (var responseStreamReader = new StreamReader(webResponse.GetResponseStream(), System.Text.Encoding.UTF8)) {
                                    var jsonResultString = responseStreamReader.ReadToEnd();
                                    // A body that parses to something other than a JSON object
                                    // leaves result null, so every field keeps its default. A body
                                    // that is not JSON throws, and the catch below handles it.
                                    var result = fastJSON.JSON.Instance.Parse(jsonResultString) as Dictionary<string, object>;
                                    if (result != null) {
                                        if (result.ContainsKey("type")) {
                                            // Exact, case-sensitive match: only the string
                                            // "custom" marks a server-defined error.
                                            parsedError.IsCustomError = string.Compare("custom", result["type"].ToString()) == 0;
                                        }
                                        if (result.ContainsKey("errorno")) {
                                            int errorCode = -1;
                                            // Going through ToString accepts the number whether it
                                            // arrives as a JSON number or a string. Text that does
                                            // not parse leaves ErrorNumber at -1.
                                            if (Int32.TryParse(result["errorno"].ToString(), out errorCode)) {
                                                parsedError.ErrorNumber = errorCode;
                                            }
                                        }
                                        if (result.ContainsKey("description")) {
                                            parsedError.Description = result["description"].ToString();
                                        }
                                        if (result.ContainsKey("erroraction")) {
                                            parsedError.Action = result["erroraction"].ToString();
                                        }
                                        if (result.ContainsKey("username")) {
                                            parsedError.CollisionAccountUsername = result["username"].ToString();
                                        }
                                        if (result.ContainsKey("limit")) {
                                            parsedError.ExceededLimit = result["limit"].ToString();
                                        }
                                        if (result.ContainsKey("value")) {
                                            parsedError.ExceedingValue = result["value"].ToString();
                                        }
                                    }
                                }
                            }
                         } catch (Exception exReadWebResponse) {
                            // Reading the body is best effort: the error keeps the status fields
                            // already set and is still returned.
                            if (!string.IsNullOrEmpty(exReadWebResponse.Message)) BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Info, "ServerError# Error reading WebResponse: " + exReadWebResponse.Message);
                        }
                    }
                }
                return parsedError;
            }
        }
        /// <summary>
        /// Wraps one static monitor shared by every instance. The constructor blocks until the
        /// monitor is held, and Dispose releases it, so it must be used in a using block on one
        /// thread. Monitor is re-entrant, so nested uses on the same thread, such as doRediscovery
        /// calling SetCurrentSession, do not deadlock.
        /// </summary>
        internal class SessionInitLock : IDisposable
        {
            private static readonly object sessionInitLock = new Object();
            private DateTime tryingTime;
            private DateTime enteredTime;

            public SessionInitLock()
            {
                tryingTime = DateTime.Now;
                // The trace scope covers only the wait, so lock contention shows up as its own
                // entry.
                using (ScopedTraceNET scopedTraceNET2 = new ScopedTraceNET("SessionInitLock_Monitor.Enter"))
                {
                    Monitor.Enter(sessionInitLock);
                }
                enteredTime = DateTime.Now;
            }
            public void Dispose()
            {
                Monitor.Exit(sessionInitLock);
            }
            /// <summary>
            /// Monitor.IsEntered checks the calling thread, so this throws when another thread
            /// holds the lock but this one does not.
            /// </summary>
            public static void CheckLocked()
            {
                if (!Monitor.IsEntered(sessionInitLock))
                {
                    throw new InvalidOperationException("sessionInitLock must be locked");
                }
            }
        }

        /// <summary>
        /// Keeps the last non-null session; SetCurrentSession never overwrites it with null.
        /// </summary>
        private static SessionData PreviousSession = null;
        private static SessionData CurrentSession = null;

        /// <summary>
        /// The session this instance's URL was built from, captured in getRequestUrl. doRediscovery
        /// compares it with CurrentSession to ignore failures of an already replaced session.
        /// </summary>
        private SessionData RequestSession = null;

        /// <summary>
        /// Read and written only while SessionInitLock is held.
        /// </summary>
        private static bool isRediscoveryRunning = false;
        /// <summary>
        /// Manual reset: once set, it stays set, and every later wait returns at once. Before that,
        /// CreateSecureHttpBuilderWithWaitForDiscovery blocks with no timeout.
        /// </summary>
        private static ManualResetEvent initialDiscoveryCompletedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Any value outside the enum falls through to an empty string rather than throwing.
        /// </summary>
        protected static string getResourceString(ResourceType res)
        {
            switch (res)
            {
                case ResourceType.Dashboard:
                    return "dashboard";
                case ResourceType.Radio:
                    return "radio";
                case ResourceType.Podcast:
                    return "podcast";
                case ResourceType.TV:
                    return "tvtab";
                case ResourceType.Wishes:
                    return "wishes";
                case ResourceType.Wishlists:
                    return "wishlists";
                default:
                    return string.Empty;
            }
        }
        internal static void CheckLocked()
        {
            SessionInitLock.CheckLocked();
        }
        public static SessionData GetCurrentSession() {
            // Taking the lock means a reader never sees the session in the middle of
            // SetCurrentSession's update.
            using (new SessionInitLock()) {
                return CurrentSession;
            }
        }
        /// <summary>
        /// Besides swapping the session, this drives InternetStatus: a null session marks no
        /// internet, and a non-null one clears that flag.
        /// </summary>
        internal static void SetCurrentSession(SessionData newSession)
        {
            using (new SessionInitLock())
            {
                // Guarding the copy keeps the last real session. For example, rediscovery sets
                // null and then a new session, and PreviousSession still ends up holding the
                // session before the null.
                if (CurrentSession != null)
                {
                    PreviousSession = CurrentSession;
                }
                CurrentSession = newSession;
                if (CurrentSession != null)
                {
                    logger.InfoFormat("Started new session: " + CurrentSession);
                    InternetStatus.Instance.NoInternetAvailable = false;
                }
                else
                {
                    logger.ErrorFormat("No session available");
                    InternetStatus.Instance.NoInternetAvailable = true;
                }
            }
        }
        /// <summary>
        /// Null until a session has been replaced at least once.
        /// </summary>
        internal static string GetPreviousSessionId()
        {
            return PreviousSession?.TormeraSessionID;
        }
        public static UriBuilder CreateHttpBuilder()
        {
            // Uses the fallback session when none exists, so callers always receive a builder.
            return GetCurrentSessionOrFallback().CreateHttpBuilder();
        }
        public static UriBuilder CreateSecureHttpBuilderWithWaitForDiscovery() {
            initialDiscoveryCompletedEvent.WaitOne();
            return GetCurrentSessionOrFallback().CreateSecureHttpBuilder();
        }
        /// <summary>
        /// The fallback "localhost" SessionData is built fresh on each call and never stored as
        /// CurrentSession.
        /// </summary>
        private static SessionData GetCurrentSessionOrFallback() {
            var currentSession = GetCurrentSession();
            if (currentSession != null) {
                return currentSession;
            }
            return new SessionData("localhost", string.Empty, string.Empty);
        }
        
        internal static void SetInitialDiscoveryCompletedEvent() {
            initialDiscoveryCompletedEvent.Set();
        }



        /// <summary>
        /// Allowed only while no session exists; calling it after a session was set throws.
        /// </summary>
        public static void InitializeServerAPI(ITormeraLoginAccountProvider tormeraLoginAccountProvider)
        {
            if (CurrentSession != null)
                throw new InvalidOperationException();

            DiscoveryAPI.Initialize(tormeraLoginAccountProvider); 
        }
        /// <summary>
        /// Throws NoSessionAvailableException when there is no session, and the Request overloads
        /// turn that into a logged skip. RequestSession is captured under the same lock as the URL
        /// is prepared, so the two always match.
        /// </summary>
        protected virtual Uri getRequestUrl()
        {
            using (new ScopedTraceNET("TormeraServerBaseAPI.getRequestUrl"))
            {
                using (new ScopedTraceNET("TormeraServerBaseAPI.getRequestUrl " + requestData.BasePath))
                {
                    using (new SessionInitLock())
                    {
                        if (CurrentSession == null)
                            throw new NoSessionAvailableException();

                        RequestSession = CurrentSession;
                        var uriBuilder = CurrentSession.PrepareRequest(requestData.Functionality, requestData.BasePath, requestData.NavigationUrl, requestData.QueryParams);
                        return uriBuilder.Uri;
                    }
                }
            }
        }
        /// <summary>
        /// Holds the ProcessJSON result of the last successful request. Request clears Error but
        /// not Response, so after a failure Response still holds its earlier value (null on a fresh
        /// instance).
        /// </summary>
        public object Response
        {
            get { return response; }
            protected set { response = value; }
        }
        public ServerError Error { get; private set; }

        /// <summary>
        /// Used only as a signal from getRequestUrl to the Request overloads.
        /// </summary>
        private class NoSessionAvailableException : Exception { } 
        
        private RequestData requestData = new RequestData();
        private object response = null;
        /// <summary>
        /// Consulted only by the uncompressed POST path; the gzip path serializes with its own
        /// fixed options.
        /// </summary>
        public bool serializeNullValues = true;

        /// <summary>
        /// Shares the same RequestData object, not a copy. A derived type can therefore take over a
        /// request made by GET or POST and change how it is processed.
        /// </summary>
        protected TormeraServerBaseAPI(TormeraServerBaseAPI apiBase)
        {
            initDefaultData();
            requestData = apiBase.requestData;
        }
        /// <summary>
        /// Reached only through the GET and POST factories.
        /// </summary>
        private TormeraServerBaseAPI(RequestData data)
        {
            initDefaultData();
            requestData = data;
        }

        private void initDefaultData()
        {
            Response = null;
            Error = null;
        }

        /// <summary>
        /// Default parsing into fastJSON's generic object form; override it to shape the result
        /// differently.
        /// </summary>
        protected virtual object ProcessJSON(string jsonString)
        {
            return fastJSON.JSON.Instance.ToObject(jsonString);
        }
        /// <summary>
        /// Runs the whole request on the calling thread. A null or stale result means checking
        /// Error.
        /// </summary>
        public object Request()
        {
            Request(null, null);
            return Response;
        }
        /// <summary>
        /// The signature fits a BackgroundWorker DoWork handler. e.Result is set before anything
        /// can fail, so the completion handler always gets this instance and can read Error.
        /// </summary>
        public void Request(object sender, DoWorkEventArgs e)
        {
            if (e != null)
                e.Result = this;
            try {
                Uri requestUrl = getRequestUrl();
                Request(requestUrl);
            } catch (NoSessionAvailableException) {
                logger.ErrorFormat("Skipped request because no session is available: " + this);
            }
        }
        /// <summary>
        /// Does the network work for the synchronous path: it builds the request, optionally writes
        /// a JSON body, and parses the reply. Every exception is caught and turned into Error, so
        /// this method does not rethrow request failures.
        /// </summary>
        public void Request(Uri requestUrl)
        {
            Error = null;
            if (requestUrl == null)
            {
                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Error, "TormeraServerBaseAPI: RequestURL is null !!!");
                return;
            }
            using (new ScopedTraceNET("TormeraServerAPI.Request_FOR " + requestUrl))
            {
            using (new ScopedTraceNET("TormeraServerAPI.Request"))
                try
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    var request = WebRequest.Create(requestUrl) as HttpWebRequest;
                    // Assigning Headers replaces the whole collection, so Cache-Control has to be
                    // added after the signature headers or it would be lost.
                    request.Headers = new TormeraViewsSignature(requestUrl.AbsoluteUri).GetAuthentificationHeader();
                    request.Headers.Add("Cache-Control", "no-cache");
                    // Lets the server compress the reply; the StreamReader below then sees plain
                    // text.
                    request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Debug, "ServerRequest# " + requestUrl.AbsoluteUri + " built");
                    // Only the POST factories set Parameters4POST. GET sets it to null, and POST
                    // replaces a null dictionary with an empty one, so a POST request always sends
                    // a body.
                    if (requestData.Parameters4POST != null)
                    {
                        request.ProtocolVersion = new Version("1.0");
                        request.Method = "POST";
                        request.ContentType = "application/json";
                        if (requestData.UseGZipOnPost)
                        {
                            // Headers must be set before GetRequestStream, because the request is
                            // sent once the stream is opened.
                            request.Headers.Add("Content-Encoding", "gzip");
                        }
                        using (Stream stream = request.GetRequestStream())
                        {
                            if (requestData.UseGZipOnPost)
                            {
                                // Disposing the GZipStream writes the gzip trailer, and that must
                                // happen before the outer request stream is closed.
                                using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Compress))
                                {
                                    BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Debug, "ServerRequest# " + requestUrl.AbsoluteUri + " zipwrite");
                                    // This path ignores serializeNullValues.
                                    var json = fastJSON.JSON.Instance.ToJSON(requestData.Parameters4POST, false);
                                    byte[] byteData = Encoding.UTF8.GetBytes(json);
                                    zipStream.Write(byteData, 0, byteData.Length);
                                }
                            }
                            else
                            {
                                // UTF8Encoding(false) writes no byte-order mark, so the body
                                // starts directly with the JSON text.
                                using (StreamWriter streamWriter = new StreamWriter(stream, new UTF8Encoding(false)))
                                {
                                    BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Debug, "ServerRequest# " + requestUrl.AbsoluteUri + " write");
                                    var json = fastJSON.JSON.Instance.ToJSON(requestData.Parameters4POST, false, true, true, serializeNullValues);
                                    streamWriter.Write(json);
                                }
                            }
                        }
                    }
                    BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Debug, "ServerRequest# " + requestUrl.AbsoluteUri);
                    // HttpWebRequest throws a WebException for non-success status codes. That
                    // sends HTTP errors to the catch below, where ServerError.From reads their
                    // body.
                    using (var webResponse = request.GetResponse())
                    {
                        using (var streamReader = new StreamReader(webResponse.GetResponseStream(), System.Text.Encoding.UTF8))
                        {
                            string jsonString = streamReader.ReadToEnd();
                            // Response is set only after the whole body has been read and parsed,
                            // so a partial read never replaces it.
                            Response = ProcessJSON(jsonString);
                        }
                    }
                    // The time covers writing the body, waiting, reading and parsing. Failed
                    // requests are not reported to this statistic.
                    var elapsedMillis = (int) sw.ElapsedMilliseconds;
                    UsageStatistics.ReportAggregateValue("TormeraServerRequestTimesMS", elapsedMillis);
                    profileLogger.InfoFormat(string.Format("TormeraServerAPI.Request      completed:\t{0,5}\t{1}", elapsedMillis, requestUrl));
                }
                catch (Exception ex)
                {
                    // Also catches ProcessJSON failures; those are not WebExceptions, so Error
                    // keeps the defaults.
                    Error = ServerError.From(ex);
                    logger.ErrorFormat("ServerError# for {0}: {1} - {2} (HttpStatusCode={3}, WebExceptionStatus={4}, ErrorNumber={5}, Action={6}, Description={7}, CollisionAccountUsername={8}", requestUrl.AbsoluteUri, ex.GetType().Name, ex.Message, Error.HttpStatusCode, Error.WebExceptionStatus, Error.ErrorNumber, Error.Action, Error.Description, Error.CollisionAccountUsername);
                    // May run a full rediscovery on this thread before returning. An exception
                    // thrown inside that rediscovery escapes from this catch block and out of
                    // Request.
                    HandleError(requestUrl);
                    // Read after HandleError, so it reflects any rediscovery just run:
                    // SetCurrentSession(null) sets the flag, and only setting a non-null session
                    // clears it.
                    if (InternetStatus.Instance.NoInternetAvailable)
                        UsageStatistics.IncrementReport("TormeraServerNoInternetCount", 1);
                    else
                        UsageStatistics.IncrementReport("TormeraServerSilentErrorCount", 1);
                }
            }
        }
        /// <summary>
        /// Same contract as Request(): check Error when the result is null or stale.
        /// </summary>
        public async Task<object> RequestAsync()
        {
            await RequestAsync(null, null);
            return Response;
        }
        /// <summary>
        /// Sets e.Result first, like the synchronous overload.
        /// </summary>
        public async Task RequestAsync(object sender, DoWorkEventArgs e)
        {
            if (e != null)
                e.Result = this;
            try {
                Uri requestUrl = getRequestUrl();
                await RequestAsync(requestUrl);
            } catch (NoSessionAvailableException) {
                logger.ErrorFormat("Skipped request because no session is available: " + this);
            }
        }
        /// <summary>
        /// Mirrors Request(Uri) step for step but awaits the request and response streams. It has
        /// no trace scopes, and the header and gzip ordering rules are the same.
        /// </summary>
        public async Task RequestAsync(Uri requestUrl)
        {
            Error = null;
            if (requestUrl == null)
            {
                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Error, "TormeraServerBaseAPI: RequestURL is null !!!");
                return;
            }
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                var request = WebRequest.Create(requestUrl) as HttpWebRequest;
                request.Headers = new TormeraViewsSignature(requestUrl.AbsoluteUri).GetAuthentificationHeader();
                request.Headers.Add("Cache-Control", "no-cache");
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Debug, "ServerRequest# " + requestUrl.AbsoluteUri + " built");
                if (requestData.Parameters4POST != null)
                {
                    request.ProtocolVersion = new Version("1.0");
                    request.Method = "POST";
                    request.ContentType = "application/json";
                    if (requestData.UseGZipOnPost)
                    {
                        request.Headers.Add("Content-Encoding", "gzip");
                    }
                    using (Stream stream = await request.GetRequestStreamAsync())
                    {
                        if (requestData.UseGZipOnPost)
                        {
                            using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Compress))
                            {
                                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Debug, "ServerRequest# " + requestUrl.AbsoluteUri + " zipwrite");
                                var json = fastJSON.JSON.Instance.ToJSON(requestData.Parameters4POST, false);
                                byte[] byteData = Encoding.UTF8.GetBytes(json);
                                zipStream.Write(byteData, 0, byteData.Length);
                            }
                        }
                        else
                        {
                            using (StreamWriter streamWriter = new StreamWriter(stream, new UTF8Encoding(false)))
                            {
                                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Debug, "ServerRequest# " + requestUrl.AbsoluteUri + " write");
                                var json = fastJSON.JSON.Instance.ToJSON(requestData.Parameters4POST, false, true, true, serializeNullValues);
                                streamWriter.Write(json);
                            }
                        }
                    }
                }
                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Debug, "ServerRequest# " + requestUrl.AbsoluteUri);
                using (var webResponse = await request.GetResponseAsync())
                {
                    using (var streamReader = new StreamReader(webResponse.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        // The body is still read synchronously after the asynchronous response
                        // arrives.
                        string jsonString = streamReader.ReadToEnd();
                        Response = ProcessJSON(jsonString);
                    }
                }
                var elapsedMillis = (int)sw.ElapsedMilliseconds;
                UsageStatistics.ReportAggregateValue("TormeraServerRequestTimesMS", elapsedMillis);
                profileLogger.InfoFormat(string.Format("TormeraServerAPI.RequestAsync completed:\t{0,5}\t{1}", elapsedMillis, requestUrl));
            }
            catch (Exception ex)
            {
                Error = ServerError.From(ex);
                logger.ErrorFormat("ServerError# for {0}: {1} - {2} (HttpStatusCode={3}, WebExceptionStatus={4}, ErrorNumber={5}, Action={6}, Description={7}, CollisionAccountUsername={8}", requestUrl.AbsoluteUri, ex.GetType().Name, ex.Message, Error.HttpStatusCode, Error.WebExceptionStatus, Error.ErrorNumber, Error.Action, Error.Description, Error.CollisionAccountUsername);
                HandleError(requestUrl);
                if (InternetStatus.Instance.NoInternetAvailable)
                    UsageStatistics.IncrementReport("TormeraServerNoInternetCount", 1);
                else
                    UsageStatistics.IncrementReport("TormeraServerSilentErrorCount", 1);
            }
        }

        /// <summary>
        /// Example: a 503 reply gives 503 &gt;= 502, so it returns true. A 404 or 500 returns true
        /// only when the body's erroraction is "rediscovery", compared without regard to case. The
        /// error must not be null.
        /// </summary>
        public static bool requestErrorNeedsRediscovery(ServerError error) {
            return
                (error.WebExceptionStatus == WebExceptionStatus.ConnectFailure)
                || (error.WebExceptionStatus == WebExceptionStatus.NameResolutionFailure)
                || ((int)error.HttpStatusCode >= (int)HttpStatusCode.BadGateway)
                || string.Compare(error.Action, "rediscovery", true) == 0;
        }

        /// <summary>
        /// Canceled requests and non-web exceptions never start a rediscovery. RequestSession is
        /// passed so that a failure of an already replaced session is ignored.
        /// </summary>
        protected virtual void HandleError(Uri requestUrl)
        {
            if ((Error.Exception is WebException) && (Error.WebExceptionStatus != WebExceptionStatus.RequestCanceled))
            {
                if (requestErrorNeedsRediscovery(Error)) {
                    logger.WarnFormat("Failed request requires rediscovery: {0}", requestUrl);
                    doRediscovery(requestUrl.AbsoluteUri, RequestSession);
                }
            }
        }

        /// <summary>
        /// With a null session, the check in doRediscovery skips whenever a current session exists,
        /// so this overload only rediscovers when there is no session.
        /// </summary>
        public static void doRediscovery(string requestInfoForLogging) {
            doRediscovery(requestInfoForLogging, null);
        }
        /// <summary>
        /// Holds SessionInitLock for the whole discovery, so other threads calling
        /// GetCurrentSession or building URLs wait until it ends. The flag is cleared in finally
        /// before the lock is released, so only a re-entrant call on the same thread can see it
        /// set.
        /// </summary>
        private static void doRediscovery(string requestInfoForLogging, SessionData requestSession) {
            using (new ScopedTraceNET("TormeraServerBaseAPI.doRediscovery " + requestInfoForLogging)) {
				
                using (new SessionInitLock()) {
                    if (isRediscoveryRunning) {
                        logger.WarnFormat("Skipped rediscovery because another one is already running (requestUrl={0})", requestInfoForLogging);
                        return;
                    }
                    // Threads that queued on the lock while another rediscovery was running land
                    // here. If their failed session is no longer current, they return instead of
                    // discarding the new session.
                    if ((CurrentSession != null) && (requestSession != CurrentSession)) {
						logger.WarnFormat("Skipped rediscovery because session already changed (requestUrl={0}, requestSession={1}, CurrentSession={2})", requestInfoForLogging, requestSession, CurrentSession);
                        return;
                    }

					try {
						isRediscoveryRunning = true;
						logger.WarnFormat("Started actual rediscovery for: {0} CurrentSession={1}", requestInfoForLogging, CurrentSession);
						// Clears the session first. PreviousSession keeps the old one and
						// InternetStatus reports no internet until a session is set again.
						SetCurrentSession(null);
						doRediscoveryInternal();
					} finally {
						// Runs even if discovery throws; the exception still propagates to the
						// caller.
						isRediscoveryRunning = false;
						logger.WarnFormat("Finished actual rediscovery for: {0}", requestInfoForLogging);
					}
                }
            }
        }
        /// <summary>
        /// Tries the discovered servers in list order, skipping null or empty names, and stops at
        /// the first where createNewSession returns true. An empty list, or no success, leads to
        /// the FAIL log and the error counter.
        /// </summary>
        private static void doRediscoveryInternal()
        {
            
            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Error, "ServersDiscovery#");
            List<string> discoveredServers = DiscoveryAPI.DiscoverServers();
            UsageStatistics.IncrementReport("TormeraServerRediscovery", 1);
            foreach (string server in discoveredServers)
            {
                if (!string.IsNullOrEmpty(server))
                {
                    BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Info, "ServersDiscovery# try server: " + server);
                    if (TormeraSession.Instance.createNewSession(server))
                    {
                        UsageStatistics.Report("ViewServerBestServerResult", server);
                        BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Info, "ServersDiscovery# SUCCESS: " + CurrentSession);
                        return;
                    }
                }
            }
            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Error, "ServersDiscovery# FAIL");
            UsageStatistics.IncrementReport("TormeraServerRediscoveryError", 1);
        }
        /// <summary>
        /// Both shorter overloads funnel into the four-argument GET with no navigation URL.
        /// </summary>
        protected static TormeraServerBaseAPI GET(string functionality, string url)
        {
            return GET(functionality, url, null, null);
        }

        protected static TormeraServerBaseAPI GET(string functionality, string url, NameValueCollection queryParams)
        {
            return GET(functionality, url, null, queryParams);
        }

        /// <summary>
        /// Only records the request; nothing is sent until Request or RequestAsync runs. A null
        /// Parameters4POST is what makes Request send a GET.
        /// </summary>
        protected static TormeraServerBaseAPI GET(string functionality, string baseUrl, string navigationUrl, NameValueCollection queryParams)
        {
            RequestData data = new RequestData();
            data.Functionality = functionality;
            data.BasePath = baseUrl;
            data.NavigationUrl = navigationUrl;
            data.QueryParams = queryParams;
            data.Parameters4POST = null;
            return new TormeraServerBaseAPI(data);
        }

        /// <summary>
        /// Builds the URL only to collect the query string PrepareRequest produces, including
        /// anything it adds to the given params, and then sends those pairs as a JSON POST body.
        /// With no session, an "INVALID" placeholder session is used for that step alone.
        /// </summary>
        protected static TormeraServerBaseAPI POST_WithNameValueCollection(string functionality, string url, NameValueCollection queryParams)
        {
            var currentSession = GetCurrentSession();
            if (currentSession == null) {
                currentSession = new SessionData("INVALID", "INVALID", string.Empty);
            }
            var uriBuilder = currentSession.PrepareRequest(functionality, url, string.Empty, queryParams);
            // If a key appears more than once, the NameValueCollection indexer returns its values
            // joined by commas, so the dictionary below keeps one entry per key.
            queryParams = HttpUtility.ParseQueryString(uriBuilder.Query);
            // The values are already URL-decoded by ParseQueryString, although PrepareRequest
            // returns them encoded in the query string.
            var queryParamsDict = queryParams.AllKeys.ToDictionary(key => key, key => (object)queryParams[key]);
            return POST(functionality, url, queryParamsDict, false);
        }

        protected static TormeraServerBaseAPI POST(string functionality, string url, Dictionary<string, object> postParams)
        {
            return POST(functionality, url, postParams, false);
        }

        /// <summary>
        /// A null dictionary becomes an empty one, so the request is still sent as a POST.
        /// </summary>
        protected static TormeraServerBaseAPI POST(string functionality, string url, Dictionary<string, object> postParams, bool gzip)
        {
            if (postParams == null)
            {
                postParams = new Dictionary<string, object>();
            }
            RequestData data = new RequestData();
            data.Functionality = functionality;
            data.BasePath = url;
            data.NavigationUrl = string.Empty;
            data.QueryParams = null;
            data.Parameters4POST = postParams;
            data.UseGZipOnPost = gzip;
            return new TormeraServerBaseAPI(data);
        }

        /// <summary>
        /// Request description passed from the factories to getRequestUrl and Request. The
        /// QueryParams default is always overwritten by the factories; GET may set it to null, and
        /// POST always sets it to null.
        /// </summary>
        private class RequestData
        {
            public string BasePath = string.Empty;
            public string NavigationUrl = string.Empty;
            public NameValueCollection QueryParams = new NameValueCollection();
            public Dictionary<string, object> Parameters4POST = null;

            public string Functionality = string.Empty;
            public bool UseGZipOnPost = false;
        }

        /// <summary>
        /// Used by the "Skipped request" log lines to name the failed request.
        /// </summary>
        public override string ToString()
        {
            return requestData.BasePath;
        }

        /// <summary>
        /// Adds nothing in List view mode; every other mode gets the tile parameters.
        /// </summary>
        public static void addTilesModeToParams(NameValueCollection parameters, int columnsCount)
        {
            if (BroadcastViewsMode.ViewAs.List != BroadcastViewsMode.Instance.ViewMode)
            {
                addTilesModeToParamsNoViewModeCheck(parameters, columnsCount);
            }
        }
        /// <summary>
        /// A count of zero or less adds nothing. For 3 it adds tilemode=normal, tilecountdivider=3
        /// and landscape=false. Add appends, so calling it twice on the same collection repeats
        /// each key.
        /// </summary>
        public static void addTilesModeToParamsNoViewModeCheck(NameValueCollection parameters, int columnsCount)
        {
            if (columnsCount > 0)
            {
                parameters.Add("tilemode", "normal");
                parameters.Add("tilecountdivider", columnsCount.ToString());
                parameters.Add("landscape", "false");
            }
        }
        #region Timestamps
        /// <summary>
        /// The value is a Windows file time (100-nanosecond ticks, UTC). The output uses the
        /// invariant culture with three millisecond digits and a literal Z.
        /// </summary>
        public static string getTimestampExpectedFormat(long timeStamp) {
            return DateTime.FromFileTimeUtc(timeStamp).ToString("yyyy-MM-dd HH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }
#endregion Timestamps

        /// <summary>
        /// A DateTime of Unspecified kind is treated as local time by ToUniversalTime, and one of
        /// Utc kind is left unchanged.
        /// </summary>
        public static string getExpectedFormatUTC(DateTime dt) {
            return dt.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }
    }
}
