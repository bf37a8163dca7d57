/*
 * Collects application telemetry as named events and sends each one to a remote HTTP service as a
 * JSON POST whose path is built from the event's command string. Public event methods build an
 * EventRequest and hand it to QueueRequest. QueueRequest puts it in a shared queue only while a
 * session is active, and a BackgroundWorker takes requests off that queue and sends them through
 * PostRequest. StartSession must be called first: it resets the base URL and queues the
 * session-start request. The first "ok" response with a session_id then extends the base URL with
 * that id and starts a five-minute ping timer. All shared state is guarded by locking on
 * requestsQueue, and StopSession, SuspendSession and ResumeSession post directly on the caller's
 * thread instead of going through the queue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using fastJSON;
using System.Windows.Threading;
using System.Net;
using IxroVex.Utils;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Web;
using BelsaTra.BaseServices;
using BelsaTra.Utils;
using ManagedConfig;
using BelsaTra.BaseServices.DebugUtils;
using ManagedInterfaces;

namespace IxroVex
{
    public static class UserDataEvents
    {

        /// <summary>
        /// Sets every piece of shared state to its idle value: no session, an empty queue, no
        /// worker running and no internal play being timed. The ping timer is created disabled with
        /// a five-minute interval and is started only when PostRequest receives the first
        /// session_id.
        /// </summary>
        static UserDataEvents()
        {
            ServerName = "https://dataevents.example";
            ApiVersion = "1.0";
            BaseUrl = string.Empty;
            SessionId = string.Empty;

            // The queue object also serves as the lock for the session flag, SessionId, BaseUrl
            // and the worker flag, so it must exist before any other member is used.
            requestsQueue = new Queue<EventRequest>();
            isEventsBackgourndWorkerRunning = false;
            isSessionActive = false;
            PingTimer = null;
            internalPlayStartingTime = DateTime.MinValue.Ticks;

            isRecordVideoEnabledInTVPrograms = false;

            // Creating the timer here ties it to the dispatcher of whichever thread first touches
            // this class; it fires Ping every five minutes once started.
            PingTimer = new DispatcherTimer { IsEnabled = false };
            PingTimer.Interval = new TimeSpan(0, 5, 0);
            PingTimer.Tick += Ping;
        }

        /// <summary>
        /// Empty from StartSession until the first "ok" response carrying a session_id; while it is
        /// empty, every URL is built without the session segment.
        /// </summary>
        public static string SessionId { get; private set; }

        /// <summary>
        /// Defaults to the value set in the static constructor and is replaced only by a non-empty
        /// serverName passed to StartSession; it keeps that value across later sessions.
        /// </summary>
        private static string ServerName;
        private static readonly string ApiVersion;
        /// <summary>
        /// Absolute URL with a trailing slash against which each command is resolved; StartSession
        /// sets it, and PostRequest appends the session id once.
        /// </summary>
        private static string BaseUrl;
        private static Queue<EventRequest> requestsQueue;
        /// <summary>
        /// True from the moment QueueRequest decides to start a worker; it keeps a second worker
        /// from being started while one is running.
        /// </summary>
        private static bool isEventsBackgourndWorkerRunning;
        /// <summary>
        /// Gates the whole pipeline: QueueRequest drops events and DoWork takes nothing while it is
        /// false.
        /// </summary>
        private static bool isSessionActive;
        private static DispatcherTimer PingTimer;
        /// <summary>
        /// Ticks of the moment an internal-player TV play started, or DateTime.MinValue.Ticks when
        /// no internal play is being timed.
        /// </summary>
        private static long internalPlayStartingTime;
        /// <summary>
        /// Read by TVPrograms_PlayStarted and sent as "recordVideo" with external-player play
        /// events.
        /// </summary>
        public static bool isRecordVideoEnabledInTVPrograms;

        /// <summary>
        /// Enqueues a request and makes sure a worker is running to send it. When no session is
        /// active the request is dropped without notice. The running flag is set inside the lock,
        /// so two threads queueing at the same time cannot both start a worker. The worker itself
        /// is started only after the lock is released.
        /// </summary>
        private static void QueueRequest(EventRequest eventRequest)
        {
            using (ScopedTraceNET scoped = new ScopedTraceNET("UserDataEvents.QueueRequest"))
            {
                lock (requestsQueue)
                {
                    if (isSessionActive)
                    {
                        requestsQueue.Enqueue(eventRequest);

                        // A worker already polling the queue will pick this request up, so
                        // starting another would only add a second sender.
                        if (isEventsBackgourndWorkerRunning) return;
                        isEventsBackgourndWorkerRunning = true;
                    }
                    else
                    {
                        return;
                    }
                }

                // Runs outside the lock. When called from StartSession the lock is still held,
                // because that method holds it around this call and C# locks are reentrant on the
                // same thread.
                StartBackgroundWorker();
            }
        }

        /// <summary>
        /// A new BackgroundWorker is created each time; DoWork runs on a thread-pool thread, and
        /// RunWorkerCompleted runs when DoWork returns or throws.
        /// </summary>
        private static void StartBackgroundWorker()
        {
            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += DoWork;
            bw.RunWorkerCompleted += RunWorkerCompleted;

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Sends queued requests one at a time, in the order they were queued. The loop has no exit
        /// condition; when the queue is empty or the session is inactive it polls about once a
        /// millisecond.
        /// </summary>
        private static void DoWork(object sender, DoWorkEventArgs e)
        {
            for (; ; )
            {
                EventRequest eventRequest = null;

                lock (requestsQueue)
                {
                    // Requests left in the queue after the session becomes inactive are not taken;
                    // StopSession clears them, and QueueRequest adds no more.
                    if (isSessionActive && requestsQueue.Count > 0)
                    {
                        eventRequest = requestsQueue.Dequeue();
                    }
                    else
                    {
                        // This sleep happens while the queue lock is held, so other threads
                        // wanting the lock wait for it to end.
                        Thread.Sleep(1);
                        continue;
                    }
                }

                // Sent outside the lock, so a slow server response does not block callers that are
                // queueing new events.
                PostRequest(eventRequest);
            }
        }

        /// <summary>
        /// Starts a new worker if requests are still waiting; otherwise clears the running flag so
        /// the next QueueRequest starts one.
        /// </summary>
        private static void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (requestsQueue)
            {
                if (requestsQueue.Count == 0)
                {
                    isEventsBackgourndWorkerRunning = false;
                    return;
                }
            }

            StartBackgroundWorker();
        }

        /// <summary>
        /// Sends one request synchronously and handles the session-start reply. The request is
        /// signed, its parameters are written as the JSON body, and the response is parsed as a
        /// JSON object. An "ok" status with a session_id establishes the session. Any exception,
        /// from URL building to parsing, is logged and swallowed, so callers never see a failure.
        /// </summary>
        private static void PostRequest(EventRequest eventRequest)
        {
            try
            {
                var requestUri = new Uri(new Uri(BaseUrl), new Uri(eventRequest.Command, UriKind.Relative));

                HttpWebRequest request = WebRequest.Create(requestUri.AbsoluteUri) as HttpWebRequest;
                // The authentication headers are computed from the final absolute URI, so they
                // must be generated after the URL is fully resolved.
                request.Headers = new TormeraViewsSignature(requestUri.AbsoluteUri, null, null).GetAuthentificationHeader();
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                request.ProtocolVersion = new Version("1.1");
                request.Method = "POST";
                request.KeepAlive = true;
                // A Timeout of 0 leaves the HttpWebRequest default in place; only the direct
                // session/end, suspend and resume posts set their own.
                if (eventRequest.Timeout > 0) request.Timeout = eventRequest.Timeout;

                // Requests without parameters go out as a POST with no body; the request stream is
                // opened only when there is something to write.
                if (eventRequest.Parameters.Count > 0)
                {
                    using (Stream streamPostData = request.GetRequestStream())
                    {
                        // UTF8Encoding(false) writes no byte-order mark, so the body starts
                        // directly with the JSON text.
                        using (StreamWriter sw = new StreamWriter(streamPostData, new UTF8Encoding(false)))
                        {
                            sw.Write(JSON.Instance.ToJSON(eventRequest.Parameters, false));
                        }
                    }
                }

                // GetResponse throws a WebException for HTTP error statuses, so those end up in
                // the catch block and are only logged.
                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        string str = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(str))
                        {
                            object obj = JSON.Instance.Parse(str);
                            Dictionary<string, object> d = obj as Dictionary<string, object>;
                            if (d != null)
                            {
                                // Replies that are not a JSON object, that have no "status", or
                                // whose status is anything other than "ok" are read and then
                                // ignored.
                                if (d.ContainsKey("status") && d["status"].ToString() == "ok")
                                {
                                    if (d.ContainsKey("session_id"))
                                    {
                                        lock (requestsQueue)
                                        {
                                            // Only the first session_id of a session is taken. Later responses
                                            // carrying one leave SessionId, BaseUrl and the timer
                                            // alone, so the URL prefix is never appended twice.
                                            if (string.IsNullOrEmpty(SessionId))
                                            {
                                                SessionId = d["session_id"].ToString();

                                                BaseUrl = VirtualPathUtility.AppendTrailingSlash(new Uri(new Uri(BaseUrl), new Uri(SessionId, UriKind.Relative)).AbsoluteUri);

                                                PingTimer.Start();

                                                BaseServicesNet.KeyValueStore.Instance.SetValue("SessionId", SessionId);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the command and the exception message are logged; the request is not
                // retried or re-queued.
                Logger.Instance().WriteLog(LogLevels.logERROR, string.Format("UserDataEvents: {0} failed with exception {1}", eventRequest.Command, ex.Message));
            }
            finally
            {
                // The first request of a session is always the start request queued by
                // StartSession. If that request fails or returns no session_id, the session is
                // switched off here. DoWork then stops taking requests and QueueRequest drops new
                // ones until StartSession is called again.
                lock (requestsQueue)
                {
                    if (isSessionActive && string.IsNullOrEmpty(SessionId))
                    {
                        isSessionActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Opens a session by rebuilding BaseUrl from the server name and API version, then
        /// queueing the "new_session/session/start" request with client details. Calling it while a
        /// session is active does nothing. The whole body runs under the queue lock, so no other
        /// event can be queued ahead of the start request.
        /// </summary>
        public static void StartSession(string serverName, string tormeraVersion, string tormeraUUID, int maxRegistrationType, int viewType, string countryCode)
        {
            lock (requestsQueue)
            {
                if (isSessionActive) return;

                try
                {
                    // A null or empty serverName keeps the current ServerName, which starts as the
                    // value set in the static constructor.
                    if (!string.IsNullOrEmpty(serverName))
                    {
                        ServerName = serverName;
                    }
                    UriBuilder builder = new UriBuilder(ServerName);
                    builder.Path = string.Format("ude/{0}", HttpUtility.UrlEncode(ApiVersion));
                    BaseUrl = VirtualPathUtility.AppendTrailingSlash(builder.Uri.AbsoluteUri);
                    // Clearing SessionId here lets PostRequest take the session_id from the new
                    // start response, and lets its finally block detect a start that failed.
                    SessionId = string.Empty;
                    isSessionActive = true;

                    EventRequest eventRequest = new EventRequest("new_session/session/start");

                    eventRequest.Parameters.Add("tormera_kind", TormeraInfo.Instance.TormeraKind);
                    eventRequest.Parameters.Add("tormera_version", tormeraVersion);
                    // Dashes are stripped, so "12ab-34cd" is sent as "12ab34cd".
                    eventRequest.Parameters.Add("machine_id", tormeraUUID.Replace("-", ""));
                    eventRequest.Parameters.Add("uid", CommonConfig.Instance.AnonymousLoginUsername);
                    eventRequest.Parameters.Add("regtype", maxRegistrationType.ToString());
                    eventRequest.Parameters.Add("product", viewType.ToString());
                    eventRequest.Parameters.Add("country_code", countryCode);

                    eventRequest.AddVirtualMemoryParam();

                    eventRequest.Parameters.Add("CBVersionNr", TormeraInfo.Instance.CaptureBackendVersion);
                    eventRequest.Parameters.Add("FeedbackChannel", TormeraInfo.Instance.FeedbackChannel);

                    // isSessionActive is already true, so QueueRequest accepts this request and
                    // starts a worker if none is running.
                    QueueRequest(eventRequest);
                }
                catch (System.UriFormatException)
                {
                    // Thrown by UriBuilder or its Uri before isSessionActive is set, so the
                    // session stays inactive and nothing is queued.
                    return;
                }
            }
        }

        /// <summary>
        /// Ends the session: it marks the session inactive, discards every request still queued,
        /// stops the ping timer and posts "session/end" directly. The post must bypass
        /// QueueRequest, because that method drops requests once the session is inactive. It blocks
        /// the caller for up to 10 seconds.
        /// </summary>
        public static void StopSession()
        {
            lock (requestsQueue)
            {
                if (!isSessionActive) return;
                isSessionActive = false;
                // Pending events are discarded, not sent, so anything queued but not yet posted is
                // lost when the session stops.
                requestsQueue.Clear();
            }

            PingTimer.Stop();

            EventRequest eventRequest = new EventRequest("session/end");
            eventRequest.Timeout = 10000;

            PostRequest(eventRequest);
        }

        #region Ping

        /// <summary>
        /// Timer handler that queues a "session/ping" request carrying the current virtual memory
        /// size; it is dropped like any other event if the session is no longer active.
        /// </summary>
        private static void Ping(object sender, EventArgs e)
        {
            EventRequest eventRequest = new EventRequest("session/ping");
            eventRequest.AddVirtualMemoryParam();
            QueueRequest(eventRequest);
        }

        #endregion

        /// <summary>
        /// Posts "session/suspend" synchronously on the calling thread with a 5-second timeout,
        /// skipping ahead of any queued events. The active check runs under the lock, but the post
        /// itself runs outside it.
        /// </summary>
        public static void SuspendSession()
        {
            lock (requestsQueue)
            {
                if (!isSessionActive) return;
            }
            Logger.Instance().WriteLog(LogLevels.logUSERDATA, "UserDataEvents: try to send session/suspend request");
            EventRequest eventRequest = new EventRequest("session/suspend");
            eventRequest.Timeout = 5000;
            PostRequest(eventRequest);
        }

        /// <summary>
        /// Same as SuspendSession but for "session/resume"; it also bypasses the queue and blocks
        /// the caller for up to 5 seconds.
        /// </summary>
        public static void ResumeSession()
        {
            lock (requestsQueue)
            {
                if (!isSessionActive) return;
            }
            Logger.Instance().WriteLog(LogLevels.logUSERDATA, "UserDataEvents: try to send session/resume request");
            EventRequest eventRequest = new EventRequest("session/resume");
            eventRequest.Timeout = 5000;
            PostRequest(eventRequest);
        }

        #region Radio Stations

        /// <summary>
        /// The stream id becomes a path segment, as in "radio/s1/connect". The booleans are sent as
        /// the strings "ok"/"err" and "1"/"0".
        /// </summary>
        public static void RadioStationConnect(string streamUId, string stationUId, string mirrorUrl, bool connectOk, bool useFPLib)
        {
            EventRequest eventRequest = new EventRequest(string.Format("radio/{0}/connect", streamUId));

            eventRequest.Parameters.Add("stationId", stationUId);
            eventRequest.Parameters.Add("mirrorUrl", mirrorUrl);
            eventRequest.Parameters.Add("result", connectOk ? "ok" : "err");
            eventRequest.Parameters.Add("fp", useFPLib ? "1" : "0");

            QueueRequest(eventRequest);
        }

        public static void RadioStationDisconnect(string streamUId, string stopCode)
        {
            EventRequest eventRequest = new EventRequest(string.Format("radio/{0}/disconnect", streamUId));

            eventRequest.Parameters.Add("stopCode", stopCode);

            QueueRequest(eventRequest);
        }

        /// <summary>
        /// For example, streamUId "s1" with bStart true queues "radio/s1/play/start", with no body.
        /// </summary>
        public static void RadioStationPlay(string streamUId, bool bStart)
        {
            QueueRequest(new EventRequest(string.Format("radio/{0}/play/{1}", streamUId, bStart ? "start" : "stop")));
        }

        /// <summary>
        /// The member names are sent as path segments through ToString, so renaming a member
        /// changes the command the server receives.
        /// </summary>
        public enum eRadioRecordType
        {
            manual = 0,
            autorip,
            whislist
        }

        /// <summary>
        /// For example, "s1" with autorip and bStart false yields "radio/s1/record/autorip/stop".
        /// </summary>
        public static void RadioStationRecord(string streamUId, eRadioRecordType recordType, bool bStart)
        {
            QueueRequest(new EventRequest(string.Format("radio/{0}/record/{1}/{2}", streamUId, recordType.ToString(), bStart ? "start" : "stop")));
        }

        /// <summary>
        /// Flags are sent as numbers here (1/0) rather than strings, while "fp" stays the string
        /// "1"/"0" as in RadioStationConnect.
        /// </summary>
        public static void RadioStationEndOfTrack(string id, string streamUId, bool useFPLib, int lengthSec, string trackName, string trackNameOriginal, bool isSuccess, int missingBeginMs, int missingEndMs, string separationQuality, int ripMode)
        {
            EventRequest eventRequest = new EventRequest(string.Format("radio/{0}/endOfTrack", streamUId));

            eventRequest.Parameters.Add("accGUID", id);
            eventRequest.Parameters.Add("fp", useFPLib ? "1" : "0");
            eventRequest.Parameters.Add("lengthSec", lengthSec);
            eventRequest.Parameters.Add("trackName", trackName);
            eventRequest.Parameters.Add("trackNameOriginal", trackNameOriginal);
            eventRequest.Parameters.Add("success", isSuccess ? 1 : 0);
            eventRequest.Parameters.Add("missingBeginMs", missingBeginMs);
            eventRequest.Parameters.Add("missingEndMs", missingEndMs);
            eventRequest.Parameters.Add("separationQuality", separationQuality);
            eventRequest.Parameters.Add("rippingMode", ripMode);

            QueueRequest(eventRequest);
        }

        /// <summary>
        /// The command has no stream id, unlike the other radio events.
        /// </summary>
        public static void RadioStationAdd(string tormeraVersion, string name, string contentType, string content)
        {
            EventRequest eventRequest = new EventRequest("radio/addRequest");

            eventRequest.Parameters.Add("tormera_kind", TormeraInfo.Instance.TormeraKind);
            eventRequest.Parameters.Add("tormera_version", tormeraVersion);
            eventRequest.Parameters.Add("userProvidedName", name);
            eventRequest.Parameters.Add("contentType", contentType);
            eventRequest.Parameters.Add("content", content);

            QueueRequest(eventRequest);
        }

        #endregion

        #region Podcasts
        /// <summary>
        /// The episode id is the path segment and the podcast id and URL go in the body; the
        /// failure and record variants below use the same layout.
        /// </summary>
        public static void PodcastEpisodePlay(string episodeId, string podcastId, string url)
        {
            EventRequest eventRequest = new EventRequest(string.Format("podcast/{0}/play", episodeId));

            eventRequest.Parameters.Add("podcastId", podcastId);
            eventRequest.Parameters.Add("url", url);

            QueueRequest(eventRequest);
        }

        public static void PodcastEpisodePlaybackFailure(string episodeId, string podcastId, string url)
        {
            EventRequest eventRequest = new EventRequest(string.Format("podcast/{0}/play/failure", episodeId));

            eventRequest.Parameters.Add("podcastId", podcastId);
            eventRequest.Parameters.Add("url", url);

            QueueRequest(eventRequest);
        }
        
        public static void PodcastEpisodeRecord(string episodeId, string podcastId, string url, bool isOk)
        {
            EventRequest eventRequest = new EventRequest(string.Format("podcast/{0}/record", episodeId));

            eventRequest.Parameters.Add("podcastId", podcastId);
            eventRequest.Parameters.Add("url", url);
            eventRequest.Parameters.Add("result", isOk ? "ok" : "err");

            QueueRequest(eventRequest);
        }

        #endregion

        #region Account

        public static void AccountLogin(string tormeraUser)
        {
            EventRequest eventRequest = new EventRequest("account/login");

            eventRequest.Parameters.Add("tormeraUser", tormeraUser);

            QueueRequest(eventRequest);
        }

        #endregion

        #region Search

        /// <summary>
        /// The member names appear in search command paths through ToString.
        /// </summary>
        public enum SearchType
        {
            keywordSearch = 0,
            artistSearch,
            trackSearch,
            compilationSearch,
            autoloadSearch
        }

        /// <summary>
        /// For example, plugin 7 with artistSearch yields "search/7/artistSearch/start".
        /// </summary>
        public static void SearchStart(uint pluginId, SearchType searchType, string text, string pluginName, bool isOk)
        {
            EventRequest eventRequest = new EventRequest(string.Format("search/{0}/{1}/start", pluginId, searchType.ToString()));

            eventRequest.Parameters.Add("term", text);
            eventRequest.Parameters.Add("pluginName", pluginName);
            eventRequest.Parameters.Add("result", isOk ? "ok" : "err");

            QueueRequest(eventRequest);
        }

        /// <summary>
        /// "reason" is left out of the body when it is null or empty.
        /// </summary>
        public static void SearchStop(uint pluginId, SearchType searchType, string text, int resultsCount, string reason)
        {
            EventRequest eventRequest = new EventRequest(string.Format("search/{0}/{1}/stop", pluginId, searchType.ToString()));

            eventRequest.Parameters.Add("term", text);
            eventRequest.Parameters.Add("count", resultsCount);
            if (!string.IsNullOrEmpty(reason))
            {
                eventRequest.Parameters.Add("reason", reason);
            }

            QueueRequest(eventRequest);
        }

        /// <summary>
        /// The item uid is part of the path; "id" is added only when urlId is non-empty.
        /// </summary>
        public static void SearchPlay(uint pluginId, string itemUid, string urlId)
        {
            EventRequest eventRequest = new EventRequest(string.Format("search/{0}/play/{1}", pluginId, itemUid));

            if (!string.IsNullOrEmpty(urlId)) eventRequest.Parameters.Add("id", urlId);

            QueueRequest(eventRequest);
        }

        /// <summary>
        /// The path holds "manual" or "autoload" followed by the item uid. A reason is sent only
        /// for failed records, and only when it is non-empty.
        /// </summary>
        public static void SearchRecord(uint pluginId, bool isManual, string itemUid, bool isOk, string reason, string urlId)
        {
            EventRequest eventRequest = new EventRequest(string.Format("search/{0}/record/{1}/{2}", pluginId, isManual ? "manual" : "autoload", itemUid));

            eventRequest.Parameters.Add("result", isOk ? "ok" : "err");
            if (!string.IsNullOrEmpty(urlId)) eventRequest.Parameters.Add("id", urlId);

            if (!isOk && !string.IsNullOrEmpty(reason))
            {
                eventRequest.Parameters.Add("reason", reason);
            }

            QueueRequest(eventRequest);
        }

        #endregion
        #region ConvertFiles
        /// <summary>
        /// The boolean is sent through bool.ToString, so the value is the string "True" or "False".
        /// </summary>
        public static void ConvertFiles_ProtectedVideo_Record(int itemId, bool isDvd, string player)
        {

            EventRequest eventRequest = new EventRequest(string.Format("convertfiles/protectedvideo/{0}/record", itemId));

            eventRequest.Parameters.Add("isDvd", isDvd.ToString());
            eventRequest.Parameters.Add("player", player);

            QueueRequest(eventRequest);
        }

        /// <summary>
        /// Capture statistics are appended only when captureStatus is not null.
        /// </summary>
        public static void ConvertFiles_ProtectedVideo_Stop(int itemId, bool isCanceled, string conversionResult, VideoCaptureEndStatus captureStatus)
        {
            EventRequest eventRequest = new EventRequest(string.Format("convertfiles/protectedvideo/{0}/stop", itemId));

            eventRequest.Parameters.Add("isCanceled", isCanceled.ToString());
            eventRequest.Parameters.Add("conversionResult", conversionResult);

            AddParameters_VideoCaptureStatistics(eventRequest, captureStatus);

            QueueRequest(eventRequest);
        }

        #endregion

        #region Save Video

        /// <summary>
        /// This enum and the ones below are sent by member name, either in command paths or as body
        /// values, so renaming a member changes what the server receives.
        /// </summary>
        public enum SaveVideoCaptureMethod
        {
            radiorip = 0,
            hooking,
            screen,
        }

        public enum SaveVideoResult
        {
            finished = 0,
            stopped,
            error,
        }

        public enum SaveVideoResultStage
        {
            ok = 0,
            error_performance,
            error_other,
        }

        /// <summary>
        /// Sent as the "type" value of savevideo/incident requests.
        /// </summary>
        public enum SaveVideoIncidentType
        {
            fpswarn = 0,
            fpswarnDialog,
            fpswarnDialogApply,
            fpswarnDialogIgnore,
            beginwarn,
            performancewarn,
            problemDialog,
            problemDialogHelp,
            problemDialogOptions,
            problemDialogReport,
            tips,
            notDetectedHelp,
            setupSiteHelp,
            notEnoughRamDialog,
            averageRamDialog,
            pcTooWeakToRecordFullHdHelp,
            rename,
            msaawarn,
            failedVideoLinkStartedRecSession,
            tagpollingwarn,
        }

        public enum ScreenCaptureMode
        {
            auto = 0,
            manual,
        }

        public enum MovieType
        {
            Other = 0,
            Movie = 1,
            Series = 2
        }

        /// <summary>
        /// Tag set shared by video and audio items; AddParameters_Tags sends only the fields that
        /// are set and includes the series fields only for video.
        /// </summary>
        public class SaveVideoItemTags
        {
            public string Artist { get; set; }
            public string Title { get; set; }
            public string Album { get; set; }
            public string Genre { get; set; }

            public int Year { get; set; }
            public int TrackNumber { get; set; }

            public MovieType MovieType { get; set; }
            public string Series { get; set; }
            public string Episode { get; set; }
            public int SeasonNr { get; set; }
            public int EpisodeNr { get; set; }
        }

        /// <summary>
        /// Parameters.Add throws on a duplicate key, so an extraStats key that matches one already
        /// added, such as "method", raises an ArgumentException in the caller and nothing is
        /// queued. The other senders that merge extraStats follow the same rule.
        /// </summary>
        public static void SaveVideo_PickVideoStart(string sessionId, Capture.CaptureSessionInfo sessionInfo, Dictionary<string, string> extraStats)
        {
            EventRequest eventRequest = new EventRequest("savevideo/pickVideo/start");

            AddParameters_VideoSessionId(eventRequest, sessionId);
            AddParameters_CaptureSessionInfo(eventRequest, sessionInfo);
            AddParameters_Stats(eventRequest, extraStats);

            QueueRequest(eventRequest);
        }

        public static void SaveVideo_PickVideoStop(string sessionId, SaveVideoResultStage resultStage)
        {
            EventRequest eventRequest = new EventRequest("savevideo/pickVideo/stop");

            AddParameters_VideoSessionId(eventRequest, sessionId);
            AddParameters_ResultStage(eventRequest, resultStage);

            QueueRequest(eventRequest);
        }

        public static void SaveVideo_SaveAllStart(string sessionId, Capture.CaptureSessionInfo sessionInfo, Dictionary<string, string> extraStats)
        {
            EventRequest eventRequest = new EventRequest("savevideo/saveAll/start");

            AddParameters_VideoSessionId(eventRequest, sessionId);
            AddParameters_CaptureSessionInfo(eventRequest, sessionInfo);
            AddParameters_Stats(eventRequest, extraStats);

            QueueRequest(eventRequest);
        }

        public static void SaveVideo_SaveAllStop(string sessionId, SaveVideoResultStage resultStage)
        {
            EventRequest eventRequest = new EventRequest("savevideo/saveAll/stop");

            AddParameters_VideoSessionId(eventRequest, sessionId);
            AddParameters_ResultStage(eventRequest, resultStage);

            QueueRequest(eventRequest);
        }

        /// <summary>
        /// isAuto picks the path segment, so the command is "savevideo/screenCapture/auto/start" or
        /// "savevideo/screenCapture/manual/start".
        /// </summary>
        public static void SaveVideo_ScreenCaptureStart(bool isAuto, string sessionId, Capture.CaptureSessionInfo sessionInfo, Dictionary<string, string> extraStats)
        {
            ScreenCaptureMode mode = (isAuto ? ScreenCaptureMode.auto : ScreenCaptureMode.manual);
            EventRequest eventRequest = new EventRequest(string.Format("savevideo/screenCapture/{0}/start", mode.ToString()));

            AddParameters_VideoSessionId(eventRequest, sessionId);
            AddParameters_CaptureSessionInfo(eventRequest, sessionInfo);
            AddParameters_Stats(eventRequest, extraStats);

            QueueRequest(eventRequest);
        }

        public static void SaveVideo_ScreenCaptureStop(bool isAuto, string sessionId)
        {
            ScreenCaptureMode mode = (isAuto ? ScreenCaptureMode.auto : ScreenCaptureMode.manual);
            EventRequest eventRequest = new EventRequest(string.Format("savevideo/screenCapture/{0}/stop", mode.ToString()));

            AddParameters_VideoSessionId(eventRequest, sessionId);

            QueueRequest(eventRequest);
        }

        /// <summary>
        /// The detected rectangle is sent only on success; a failed detection carries just
        /// "status":"err".
        /// </summary>
        public static void SaveVideo_ScreenCaptureDetect(string sessionId, bool isSuccessfull, int x, int y, int w, int h)
        {
            EventRequest eventRequest = new EventRequest("savevideo/screenCapture/detect");

            AddParameters_VideoSessionId(eventRequest, sessionId);
            eventRequest.Parameters.Add("status", isSuccessfull ? "ok" : "err");
            if (isSuccessfull)
            {
                eventRequest.Parameters.Add("x", x);
                eventRequest.Parameters.Add("y", y);
                eventRequest.Parameters.Add("w", w);
                eventRequest.Parameters.Add("h", h);
            }

            QueueRequest(eventRequest);
        }

        /// <summary>
        /// Video tags are included, and the movie type is always sent when tags are given.
        /// </summary>
        public static void SaveVideo_ItemNew(int itemId, string sessionId, SaveVideoCaptureMethod method, SaveVideoItemTags tags, Dictionary<string, string> extraStats)
        {
            EventRequest eventRequest = new EventRequest(string.Format("savevideo/{0}/new", itemId));

            AddParameters_VideoSessionId(eventRequest, sessionId);
            eventRequest.Parameters.Add("method", method.ToString());
            AddParameters_Tags(eventRequest, tags, true);
            AddParameters_Stats(eventRequest, extraStats);

            QueueRequest(eventRequest);
        }

        public static void SaveVideo_ItemRecord(int itemId, string sessionId, Dictionary<string, string> extraStats)
        {
            EventRequest eventRequest = new EventRequest(string.Format("savevideo/{0}/record", itemId));

            AddParameters_VideoSessionId(eventRequest, sessionId);
            AddParameters_Stats(eventRequest, extraStats);

            QueueRequest(eventRequest);
        }

        /// <summary>
        /// A stopped result is reported as "error". When extraStats is null or has no "ErrorCode",
        /// "PPQ.Stopped" is added as the error code.
        /// </summary>
        public static void SaveVideo_ItemStop(int itemId, string sessionId, string siteHintSourceKey, SaveVideoResult result, SaveVideoItemTags tags, Dictionary<string, string> extraStats)
        {
            EventRequest eventRequest = new EventRequest(string.Format("savevideo/{0}/stop", itemId));

            AddParameters_VideoSessionId(eventRequest, sessionId);
            if (!string.IsNullOrEmpty(siteHintSourceKey)) eventRequest.Parameters.Add("siteHint.sourceKey", siteHintSourceKey);
            // The indexer is used rather than Add, and only when extraStats lacks "ErrorCode", so
            // the later AddParameters_Stats call never meets a duplicate key. For example, stopped
            // with null extraStats sends ErrorCode "PPQ.Stopped" and result "error".
            if (result == SaveVideoResult.stopped)
            {
                if (extraStats == null || !extraStats.ContainsKey("ErrorCode")) eventRequest.Parameters["ErrorCode"] = "PPQ.Stopped";
                result = SaveVideoResult.error;
            }
            eventRequest.Parameters.Add("result", result.ToString());
            AddParameters_Tags(eventRequest, tags, true);
            AddParameters_Stats(eventRequest, extraStats);

            QueueRequest(eventRequest);
        }

        public static void SaveVideo_Incident(SaveVideoIncidentType type, int itemId, string sessionId, Dictionary<string, string> extraStats)
        {
            EventRequest eventRequest = new EventRequest("savevideo/incident");

            eventRequest.Parameters.Add("type", type.ToString());
            AddParameters_ItemId(eventRequest, itemId);
            AddParameters_VideoSessionId(eventRequest, sessionId);
            AddParameters_Stats(eventRequest, extraStats);

            QueueRequest(eventRequest);
        }

        /// <summary>
        /// Copies the capture counters into "VideoCapture."-prefixed parameters; a null status adds
        /// nothing.
        /// </summary>
        private static void AddParameters_VideoCaptureStatistics(EventRequest eventRequest, VideoCaptureEndStatus captureStatus)
        {
            if (captureStatus == null)
                return;

            eventRequest.Parameters.Add("VideoCapture.missedVideoFrames_byCapturer", captureStatus.missedVideoFrames_byCapturer);
            eventRequest.Parameters.Add("VideoCapture.capturedVideoFrames_byCapturer", captureStatus.capturedVideoFrames_byCapturer);
            eventRequest.Parameters.Add("VideoCapture.droppedVideoFrames_byCapturer", captureStatus.droppedVideoFrames_byCapturer);
            eventRequest.Parameters.Add("VideoCapture.insertedVideoFrames_byCapturer", captureStatus.insertedVideoFrames_byCapturer);
            eventRequest.Parameters.Add("VideoCapture.droppedVideoFrames_byBufferOverflow", captureStatus.droppedVideoFrames_byVideoBufferOverflow);
            eventRequest.Parameters.Add("VideoCapture.droppedVideoFrames_byEncoder", captureStatus.droppedVideoFrames_byEncoder);
            eventRequest.Parameters.Add("VideoCapture.insertedVideoFrames_byEncoder", captureStatus.insertedVideoFrames_byEncoder);
            eventRequest.Parameters.Add("VideoCapture.videoBufferOverflowCount", captureStatus.videoBufferOverflowCount);
            // Durations are kept in seconds by the capturer and multiplied by 1000 here, so 2
            // seconds is sent as 2000.
            eventRequest.Parameters.Add("VideoCapture.videoFrameDurationMsec", captureStatus.videoFrameDurationSec * 1000);
            eventRequest.Parameters.Add("VideoCapture.droppedAudioDurationMsec_byAudioBufferOverflow", captureStatus.droppedAudioDurationSec_byAudioBufferOverflow * 1000);
            eventRequest.Parameters.Add("VideoCapture.droppedAudioDurationMsec_byVideoBufferOverflow", captureStatus.droppedAudioDurationSec_byVideoBufferOverflow * 1000);
            eventRequest.Parameters.Add("VideoCapture.audioBufferOverflowCount", captureStatus.audioBufferOverflowCount);
        }

        /// <summary>
        /// Only non-empty strings and positive numbers are sent, so a zero Year or TrackNumber is
        /// simply missing from the request.
        /// </summary>
        private static void AddParameters_Tags(EventRequest eventRequest, SaveVideoItemTags tags, bool isVideo)
        {
            if (tags == null)
                return;

            if (!string.IsNullOrEmpty(tags.Artist)) eventRequest.Parameters.Add("tag_artist", tags.Artist);
            if (!string.IsNullOrEmpty(tags.Title)) eventRequest.Parameters.Add("tag_title", tags.Title);
            if (!string.IsNullOrEmpty(tags.Album)) eventRequest.Parameters.Add("tag_album", tags.Album);
            if (!string.IsNullOrEmpty(tags.Genre)) eventRequest.Parameters.Add("tag_genre", tags.Genre);
            if (tags.Year > 0) eventRequest.Parameters.Add("tag_year", tags.Year.ToString());
            if (tags.TrackNumber > 0) eventRequest.Parameters.Add("tag_trackNumber", tags.TrackNumber.ToString());

            // Audio callers pass false, so movie type, series and episode fields never appear on
            // saveaudio events.
            if (isVideo)
            {
                eventRequest.Parameters.Add("tag_movieType", tags.MovieType);
                if (!string.IsNullOrEmpty(tags.Series)) eventRequest.Parameters.Add("tag_series", tags.Series);
                if (!string.IsNullOrEmpty(tags.Episode)) eventRequest.Parameters.Add("tag_episode", tags.Episode);
                if (tags.SeasonNr > 0) eventRequest.Parameters.Add("tag_seasonNr", tags.SeasonNr);
                if (tags.EpisodeNr > 0) eventRequest.Parameters.Add("tag_episodeNr", tags.EpisodeNr);
            }
        }

        private static void AddParameters_ResultStage(EventRequest eventRequest, SaveVideoResultStage resultStage)
        {
            eventRequest.Parameters.Add("resultStage", resultStage.ToString());
        }

        private static void AddParameters_ItemId(EventRequest eventRequest, int itemId)
        {
            // Zero or negative ids are treated as "no item" and left out.
            if (itemId > 0) eventRequest.Parameters.Add("itemId", itemId);
        }

        private static void AddParameters_VideoSessionId(EventRequest eventRequest, string sessionId)
        {
            if (!string.IsNullOrEmpty(sessionId)) eventRequest.Parameters.Add("videoSessionId", sessionId);
        }

        /// <summary>
        /// Adds the capture flags and method, plus the detailed site-hint fields only when IsMethod
        /// is false. It also adds browser information when a browser list is present. A null
        /// sessionInfo adds nothing.
        /// </summary>
        private static void AddParameters_CaptureSessionInfo(EventRequest eventRequest, Capture.CaptureSessionInfo sessionInfo)
        {
            if (sessionInfo == null)
                return;

            eventRequest.Parameters.Add("isFernsehen", sessionInfo.IsFernsehen);
            eventRequest.Parameters.Add("isBatchRecording", sessionInfo.IsQueuedRecording);
            eventRequest.Parameters.Add("isMethod", sessionInfo.IsMethod);
            eventRequest.Parameters.Add("method", sessionInfo.Method);

            // "siteHint" is added only when the source key is non-empty, but "siteHint.sourceKey"
            // is added below whenever IsMethod is false, even if the key is empty.
            if (!string.IsNullOrEmpty(sessionInfo.SiteSourceKey)) eventRequest.Parameters.Add("siteHint", sessionInfo.SiteSourceKey);
            if (!sessionInfo.IsMethod)
            {
                eventRequest.Parameters.Add("siteHint.sourceKey", sessionInfo.SiteSourceKey);
                eventRequest.Parameters.Add("siteHint.name", sessionInfo.SiteName);
                eventRequest.Parameters.Add("siteHint.groupName", sessionInfo.GroupName);
                eventRequest.Parameters.Add("siteHint.player", sessionInfo.PlayerType);
                eventRequest.Parameters.Add("siteHint.enableHighSpeedHooking", sessionInfo.EnableHighSpeedHooking);
                eventRequest.Parameters.Add("siteHint.audiobooksAvailable", sessionInfo.AudiobooksAvailable);
                eventRequest.Parameters.Add("siteHint.allowMultiplePlayersInstances", sessionInfo.AllowMultiplePlayersInstances);
                eventRequest.Parameters.Add("siteHint.reduceScreenResolution", sessionInfo.ReduceScreenResolution);
                eventRequest.Parameters.Add("siteHint.maxVideoHeight", sessionInfo.MaxVideoHeight);
            }

            // Installed browser names are joined with commas, and the default is the last browser
            // flagged IsDefault. For example, installed A and B with B as the default gives "A,B"
            // and "B". Empty strings are sent when none match.
            if (sessionInfo.Browsers != null)
            {
                string installedBrowsers = string.Empty;
                string defaultBrowser = string.Empty;

                foreach (Capture.SiteHintBrowser browser in sessionInfo.Browsers)
                {
                    if (browser.IsInstalled)
                    {
                        if (!string.IsNullOrEmpty(installedBrowsers)) installedBrowsers += ",";
                        installedBrowsers += browser.Name;
                    }
                    if (browser.IsDefault) defaultBrowser = browser.Name;
                }

                eventRequest.Parameters.Add("installedBrowsers", installedBrowsers);
                eventRequest.Parameters.Add("defaultBrowser", defaultBrowser);
            }
        }

        /// <summary>
        /// Merges caller statistics into the body after the fixed parameters; a null dictionary
        /// adds nothing.
        /// </summary>
        private static void AddParameters_Stats(EventRequest eventRequest, Dictionary<string, string> extraStats)
        {
            if (extraStats == null)
                return;

            foreach (KeyValuePair<string, string> kvp in extraStats)
            {
                // Add throws on a key that is already present, which stops the whole event before
                // it is queued.
                eventRequest.Parameters.Add(kvp.Key, kvp.Value);
            }
        }

        #endregion

        #region Save Audio

        /// <summary>
        /// The saveaudio enums below are sent by member name, like the video ones.
        /// </summary>
        public enum SaveAudioCaptureMethod
        {
            radiorip = 0,
            hooking,
            soundcard,
        }

        public enum SaveAudioResult
        {
            finished = 0,
            stoppedManually,
            error,
        }

        public enum SaveAudioIncidentType
        {
            highSpeedHooking = 0,
            rename,
            optimizedForAudiobooks,
            errorSettingSystemDefaultPlaybackDevice,
        }

        /// <summary>
        /// The body value that GetSaveAudioSessionType maps capture methods to.
        /// </summary>
        public enum SaveAudioSessionType
        {
            InternetRecordingAudio = 0,
            SoundRecordingContinuosly,
            SoundRecordingWithTagging,
        }

        /// <summary>
        /// The capture method is reduced to a SaveAudioSessionType name and sent as "session". The
        /// remaining parameters mirror SaveVideo_PickVideoStart but use "audioSessionId".
        /// </summary>
        public static void SaveAudio_Start(Capture.CaptureSessionMethod sessionType, string sessionId, Capture.CaptureSessionInfo sessionInfo, Dictionary<string, string> extraStats)
        {
            EventRequest eventRequest = new EventRequest("saveaudio/start");

            eventRequest.Parameters.Add("session", GetSaveAudioSessionType(sessionType).ToString());
            AddParameters_AudioSessionId(eventRequest, sessionId);
            AddParameters_CaptureSessionInfo(eventRequest, sessionInfo);
            AddParameters_Stats(eventRequest, extraStats);

            QueueRequest(eventRequest);
        }

        public static void SaveAudio_Stop(Capture.CaptureSessionMethod sessionType, string sessionId)
        {
            EventRequest eventRequest = new EventRequest("saveaudio/stop");

            eventRequest.Parameters.Add("session", GetSaveAudioSessionType(sessionType).ToString());
            AddParameters_AudioSessionId(eventRequest, sessionId);

            QueueRequest(eventRequest);
        }

        public static void SaveAudio_Incident(SaveAudioIncidentType type, int itemId, string sessionId, Dictionary<string, string> extraStats)
        {
            EventRequest eventRequest = new EventRequest("saveaudio/incident");

            eventRequest.Parameters.Add("type", type.ToString());
            AddParameters_ItemId(eventRequest, itemId);
            AddParameters_AudioSessionId(eventRequest, sessionId);
            AddParameters_Stats(eventRequest, extraStats);

            QueueRequest(eventRequest);
        }

        public static void SaveAudio_ItemNew(int itemId, string sessionId, SaveAudioCaptureMethod method, SaveVideoItemTags tags, Dictionary<string, string> extraStats)
        {
            EventRequest eventRequest = new EventRequest(string.Format("saveaudio/{0}/new", itemId));

            AddParameters_AudioSessionId(eventRequest, sessionId);
            eventRequest.Parameters.Add("method", method.ToString());
            AddParameters_Tags(eventRequest, tags, false);
            AddParameters_Stats(eventRequest, extraStats);

            QueueRequest(eventRequest);
        }

        public static void SaveAudio_ItemRecord(int itemId, string sessionId, Dictionary<string, string> extraStats)
        {
            EventRequest eventRequest = new EventRequest(string.Format("saveaudio/{0}/record", itemId));

            AddParameters_AudioSessionId(eventRequest, sessionId);
            AddParameters_Stats(eventRequest, extraStats);

            QueueRequest(eventRequest);
        }

        public static void SaveAudio_ItemStop(int itemId, string sessionId, string siteHintSourceKey, SaveAudioResult result, SaveVideoItemTags tags, Dictionary<string, string> extraStats)
        {
            EventRequest eventRequest = new EventRequest(string.Format("saveaudio/{0}/stop", itemId));

            AddParameters_AudioSessionId(eventRequest, sessionId);
            if (!string.IsNullOrEmpty(siteHintSourceKey)) eventRequest.Parameters.Add("siteHint.sourceKey", siteHintSourceKey);
            eventRequest.Parameters.Add("result", result.ToString());
            AddParameters_Tags(eventRequest, tags, false);
            AddParameters_Stats(eventRequest, extraStats);

            QueueRequest(eventRequest);
        }

        /// <summary>
        /// Maps the three recording methods by name. Any other CaptureSessionMethod value falls
        /// back to InternetRecordingAudio.
        /// </summary>
        private static SaveAudioSessionType GetSaveAudioSessionType(Capture.CaptureSessionMethod sessionType)
        {
            SaveAudioSessionType saveAudioSessionType = SaveAudioSessionType.InternetRecordingAudio;

            switch (sessionType)
            {
                case Capture.CaptureSessionMethod.InternetRecordingAudio:
                    saveAudioSessionType = SaveAudioSessionType.InternetRecordingAudio;
                    break;
                case Capture.CaptureSessionMethod.SoundRecordingContinuosly:
                    saveAudioSessionType = SaveAudioSessionType.SoundRecordingContinuosly;
                    break;
                case Capture.CaptureSessionMethod.SoundRecordingWithTagging:
                    saveAudioSessionType = SaveAudioSessionType.SoundRecordingWithTagging;
                    break;
            }

            return saveAudioSessionType;
        }

        private static void AddParameters_AudioSessionId(EventRequest eventRequest, string sessionId)
        {
            if (!string.IsNullOrEmpty(sessionId)) eventRequest.Parameters.Add("audioSessionId", sessionId);
        }

        #endregion

        #region Stats
        /// <summary>
        /// The domain becomes the path segment and the body holds the single key/value pair as
        /// given.
        /// </summary>
        public static void StatsRequest(string domain, string key, object value)
        {
            EventRequest eventRequest = new EventRequest(string.Format("stats/{0}", domain));

            eventRequest.Parameters.Add(key, value);

            QueueRequest(eventRequest);
        }

        public static void AutotagStatsRequest(string source, int successes, int failures, int downloadsSuccesses, int downloadFailures)
        {
            EventRequest eventRequest = new EventRequest("stats/autotag");

            eventRequest.Parameters.Add("Source", source);
            eventRequest.Parameters.Add("Successes", successes);
            eventRequest.Parameters.Add("Failures", failures);
            eventRequest.Parameters.Add("DownloadsSuccesses", downloadsSuccesses);
            eventRequest.Parameters.Add("DownloadFailures", downloadFailures);

            QueueRequest(eventRequest);
        }
        #endregion

        #region manual cutter analysis
        /// <summary>
        /// Posted under the radio stream's path; booleans are sent as 1/0, and the moved offsets
        /// are sent as long values.
        /// </summary>
        public static void PpqCutJobRequest(string strGUID, string itemId, int streamId, bool isJingle, bool isContinuousRip,
            string origCutQuality, string cutQuality, int beginMissingMiliSec, int endMissingMiliSec,
            long movedBeginMs, long movedEndMs, bool couldFPCut)
        {
            EventRequest eventRequest = new EventRequest(string.Format("radio/{0}/cutResult", streamId));

            eventRequest.Parameters.Add("accGUID", strGUID);
            eventRequest.Parameters.Add("tormeraGUID", itemId);
            eventRequest.Parameters.Add("jingle", isJingle ? 1 : 0);
            eventRequest.Parameters.Add("continuous", isContinuousRip ? 1 : 0);
            eventRequest.Parameters.Add("separationQuality", origCutQuality);
            eventRequest.Parameters.Add("separationQualityFP", cutQuality);
            eventRequest.Parameters.Add("missingBeginMs", beginMissingMiliSec);
            eventRequest.Parameters.Add("missingEndMs", endMissingMiliSec);
            eventRequest.Parameters.Add("moveBeginMs", movedBeginMs);
            eventRequest.Parameters.Add("moveEndMs", movedEndMs);
            eventRequest.Parameters.Add("FpCutSuccess", couldFPCut ? 1 : 0);

            QueueRequest(eventRequest);
        }

        #endregion

        #region  ping thread monitor stats
        /// <summary>
        /// Forwards thread-monitor counters unchanged under the "threadpingstats" command.
        /// </summary>
        public static void PingThreadMonitorStats(int PingWarnings, int PingTimeouts,
                                                           long TotalMillisNotResponsive,
                                                           long TotalMillis, int RequestIntervalMillis,
                                                           int ResponseWarningMillis, int ResponseTimeoutMillis)
        {
            EventRequest eventRequest = new EventRequest("threadpingstats");

            eventRequest.Parameters.Add("PingWarnings", PingWarnings);
            eventRequest.Parameters.Add("PingTimeouts", PingTimeouts);
            eventRequest.Parameters.Add("TotalMillisNotResponsive", TotalMillisNotResponsive);
            eventRequest.Parameters.Add("TotalMillis", TotalMillis);
            eventRequest.Parameters.Add("RequestIntervalMillis", RequestIntervalMillis);
            eventRequest.Parameters.Add("ResponseWarningMillis", ResponseWarningMillis);
            eventRequest.Parameters.Add("ResponseTimeoutMillis", ResponseTimeoutMillis);

            QueueRequest(eventRequest);
        }
        #endregion

        #region MusicTelevisionRelated

        /// <summary>
        /// Member names form the last path segment, as in "musictelevision/station/fav".
        /// </summary>
        public enum mtvStationOperations
        {
            fav = 0,
            unfav,
            play,
            stop,
            addnew
        };

        /// <summary>
        /// secondsplayed is sent only with the stop operation and ignored for the others.
        /// </summary>
        public static void MusicTelevisionStationOp(mtvStationOperations op, string url, string name, int secondsplayed)
        {
            EventRequest eventRequest = new EventRequest("musictelevision/station/" + op.ToString());

            eventRequest.Parameters.Add("url", url);
            eventRequest.Parameters.Add("name", name);
            if (op == mtvStationOperations.stop)
                eventRequest.Parameters.Add("secondsplayed", secondsplayed);

            QueueRequest(eventRequest);
        }
        #endregion MusicTelevisionRelated

        #region TVPlayTheListRelated
        /// <summary>
        /// Builds "tv/{episode uid}/{op}" with the playable URL and channel name; the callers add
        /// any extra fields and queue it.
        /// </summary>
        private static EventRequest createGenericTVProgramsPlayRelatedRequest(string op, TVProgram_LivingItemDisplayData item)
        {
            EventRequest eventRequest = new EventRequest("tv/" + item.PlayableEpisodeUID + "/" + op);

            eventRequest.Parameters.Add("url", item.PlayableUrl);
            eventRequest.Parameters.Add("channelName", item.ChannelName);
            return eventRequest;
        }

        public static void TVPrograms_Search(string text)
        {
            EventRequest eventRequest = new EventRequest("tv/search");
            eventRequest.Parameters.Add("query", text);
            QueueRequest(eventRequest);
        }


        /// <summary>
        /// Only one internal play is timed at a time: a new start overwrites the stored time, and
        /// an external play clears it so a later stop sends nothing.
        /// </summary>
        public static void TVPrograms_PlayStarted(TVProgram_LivingItemDisplayData item, bool internalPlayer)
        {
            // DateTime.MinValue.Ticks is the marker for "not timing", which TVPrograms_PlayStopped
            // checks.
            internalPlayStartingTime = internalPlayer ? DateTime.Now.Ticks : DateTime.MinValue.Ticks;
            EventRequest eventRequest = createGenericTVProgramsPlayRelatedRequest(internalPlayer ? "internalPlayStarted" : "externalPlayStarted", item);
            if (!internalPlayer)
            {
                eventRequest.Parameters.Add("recordVideo", UserDataEvents.isRecordVideoEnabledInTVPrograms);
            }
            QueueRequest(eventRequest);
        }
        /// <summary>
        /// Reports a stop only for a play started with the internal player; otherwise nothing is
        /// sent.
        /// </summary>
        public static void TVPrograms_PlayStopped(TVProgram_LivingItemDisplayData item)
        {
            if (internalPlayStartingTime != DateTime.MinValue.Ticks)
            {
                EventRequest eventRequest = createGenericTVProgramsPlayRelatedRequest("internalPlayStopped", item);
                long durationSeconds = 0;
                try
                {
                    // The fraction is cut off, so a play from 10:00:00 to 10:02:30.7 reports 150.
                    // If the calculation throws ArgumentOutOfRangeException, 0 is sent.
                    durationSeconds = (long)(DateTime.Now.Subtract(new DateTime(UserDataEvents.internalPlayStartingTime)).TotalSeconds);
                }
                catch (ArgumentOutOfRangeException)
                { }
                eventRequest.Parameters.Add("durationSeconds", durationSeconds);
                QueueRequest(eventRequest);

                // Reset after sending, so a repeated stop for the same play sends nothing.
                internalPlayStartingTime = DateTime.MinValue.Ticks;
            }
        }
        #endregion TVPlayTheListRelated

        /// <summary>
        /// Despite the name, this overload queues the request rather than posting it, so it obeys
        /// the active-session rule. The parameters are copied one by one, so later changes to the
        /// caller's dictionary do not affect the request.
        /// </summary>
        public static void PostRequest(string command, Dictionary<string, object> parameters)
        {
            EventRequest eventRequest = new EventRequest(command);
            foreach (KeyValuePair<string, object> kvp in parameters)
            {
                eventRequest.Parameters.Add(kvp.Key, kvp.Value);
            }
            QueueRequest(eventRequest);
        }

        /// <summary>
        /// One outgoing event: Command is resolved as a relative URL against BaseUrl, and
        /// Parameters is serialized as the JSON body when it is non-empty.
        /// </summary>
        private class EventRequest
        {
            public EventRequest(string command)
            {
                Command = command;
                Parameters = new Dictionary<string, object>();
                Timeout = 0;
            }

            public string Command { get; private set; }
            public Dictionary<string, object> Parameters { get; private set; }
            /// <summary>
            /// Milliseconds; 0 means PostRequest leaves the default request timeout in place.
            /// </summary>
            public int Timeout { get; set; }

            /// <summary>
            /// Adds the process's virtual memory size, as returned by GetVirtualMemoryKB, under
            /// "virtKb". Calling it twice on the same request throws, because the key is added with
            /// Add.
            /// </summary>
            public void AddVirtualMemoryParam()
            {
                ProcessInfoNET processInfo = new ProcessInfoNET();
                Parameters.Add("virtKb", processInfo.GetVirtualMemoryKB());
            }
        }
    }
}
