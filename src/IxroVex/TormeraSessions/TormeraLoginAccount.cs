/*
 * Holds login credentials for one account and runs the single client session built from them.
 * TormeraLoginAccount keeps the user name, the password and a header derived from them, and points
 * either to an anonymous or to a versioned API path. TormeraSession, reached through Instance,
 * asks a given or discovered server for a new session and records it as the current session. It
 * then logs the events channel in and pings the server on a timer, answering pong messages with
 * timing stats. The public entry points take a SessionInitLock before calling initSession, and
 * each successful call stores the credentials that createNewSession reuses later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedConfig;
using BelsaTra.Utils;
using IxroVex.Utils;
using IxroVex.TormeraServerAPI;
using System.Runtime.CompilerServices;
using ManagedInterfaces;
using System.Security.Cryptography;
using BelsaTra.BaseServices.DebugUtils;
using System.Diagnostics;
using System.IO;

namespace IxroVex.TormeraSessions
{
    #region ITormeraLoginAccount class

    public class TormeraLoginAccount : ITormeraLoginAccount
    {
        /// <summary>
        /// The authentication header is derived once, at construction; anonymous accounts get an
        /// empty EditAccountUrl.
        /// </summary>
        public TormeraLoginAccount(string user, string pwd, bool anonymous)
        {
            Username = user;
            Password = pwd;
            AuthenticationHeader = TormeraViewsSignature.createAuthHeader(user, pwd);
            IsAnonymous = anonymous;
            EditAccountUrl = IsAnonymous ? string.Empty : string.Format(@"http://account.media-service.example/");
        }

        public string Username { get; private set; }
        public string AuthenticationHeader { get; private set; }
        /// <summary>
        /// Rebuilt on every read from the secure builder TormeraServerBaseAPI supplies, so it
        /// follows whatever server that builder currently yields; anonymous accounts use /ano/2.0/,
        /// others /api/1.1/.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                UriBuilder builder = TormeraServerAPI.TormeraServerBaseAPI.CreateSecureHttpBuilderWithWaitForDiscovery();
                builder.Path = IsAnonymous ? "/ano/2.0/" : "/api/1.1/";

                return builder.Uri.AbsoluteUri;
            }
        }
        public string EditAccountUrl { get; private set; }
        public string Password { get; private set; }
        public bool IsAnonymous { get; private set; }

        // The product's own key is not in the source; this one is shared with the server stand-in
        // (stubs/Server), which takes any anonymous password.
        private static string SECRET_KEY = "0FA009D60EC364EEACE054EBF3BBA15FD8955C65";

        /// <summary>
        /// Hyphens are stripped and the rest is read as hex bytes, so a standard 36-character UUID
        /// becomes 16 bytes; these are signed with HMAC-SHA1 keyed by the hex-decoded SECRET_KEY,
        /// and the 20-byte digest comes back as 40 hex characters.
        /// </summary>
        public static string getHashForUUID(string uuidString)
        {
            HMACSHA1 sha11 = new HMACSHA1(BelsaTra.Utils.GenUtils.unhexlify(SECRET_KEY));
            uuidString = uuidString.Replace("-", string.Empty);
            byte[] res = sha11.ComputeHash(BelsaTra.Utils.GenUtils.unhexlify(uuidString));
            return BelsaTra.Utils.GenUtils.hexlify(res);
        }
    }
    #endregion


    #region TormeraSession class

    public class TormeraSession
    {
        /// <summary>
        /// Credentials reused by createNewSession; set by setDefaultAuthenticationData and again
        /// after each successful initSession.
        /// </summary>
        private string currentUsername;
        private string currentPassword;

        public static TormeraSession Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// The static constructor creates the shared instance, whose constructor registers the
        /// session message listener on first use of the class.
        /// </summary>
        static TormeraSession()
        {
            Instance = new TormeraSession();
        }

        /// <summary>
        /// Timer period in milliseconds, 200 s by default; initSession replaces it with the
        /// server's timeout when that is 10 s or more, e.g. a timeout of 60 becomes 60000.
        /// </summary>
        private int pingingInterval = 200 * 1000;

        /// <summary>
        /// Compared with currentUsername after a successful session to tell listeners whether the
        /// user changed; because it starts empty, the first success with a non-empty name reports
        /// true.
        /// </summary>
        string lastSuccesfullSessionUsername = string.Empty;

        public TormeraSession()
        {
            // Only "session" messages reach SessionEventHandler, and of those it reacts just to
            // pong replies.
            TormeraEvents.TormeraEventsFacade.Instance.AddMessageListener("session", "", SessionEventHandler);
        }

        //just closing sessions nothing more
        public void CloseTormeraSessions()
        {
            // Pinging stops first so the timer stops sending pings while the session is deleted
            // and the events channel logs out.
            stopPinging();
            SessionAPI.deleteCurrentSession();
            TormeraEvents.TormeraEventsFacade.Instance.Logout();
        }

        /// <summary>
        /// Created on demand by startPinging and discarded by stopPinging, so each new timer picks
        /// up the interval in force when it is created.
        /// </summary>
        System.Timers.Timer pingingTimer = null;

        public void Update()
        {
            // Sends the current user, machine and skin settings for the active session without
            // creating a new one.
            SessionUpdateData data = new SessionUpdateData();
            data.user_uuid = CommonConfig.Instance.AnonymousLoginUsername;
            data.machine_uuid = TormeraInfo.Instance.GetUUID();
            data.skin = new SessionSkinData(MainWndStatus.Instance.IconSetName, CommonConfig.Instance.CurrentSkinName);
            SessionAPI.updateCurrentSession(data);
        }

        /// <summary>
        /// Raised after a successful session, with true when the logged-in user name differs from
        /// the previous successful one.
        /// </summary>
        public event Action<bool> TormeraSessionChanged;

        public void setDefaultAuthenticationData(string username, string password)
        {
            currentUsername = username;
            currentPassword = password;
        }

        internal bool createNewSession(string server)
        {
            // Reuses the stored credentials and never keeps data; unlike the public entry points,
            // it takes no SessionInitLock itself.
            return initSession(server, currentUsername, currentPassword, false);
        }

        public bool createNewSessionForTestingTool(string testServer)
        {
            // The current session is deleted before the lock is taken. An empty testServer falls
            // back to the first discovered server, and the method returns false when none is
            // found.
            SessionAPI.deleteCurrentSession();
            using (new TormeraServerAPI.TormeraServerBaseAPI.SessionInitLock())
            {
                DiscoveryAPI.setTestServer(testServer);
                if (string.IsNullOrEmpty(testServer))
                {
                    IEnumerable<string> servers = DiscoveryAPI.DiscoverServers();
                    testServer = servers.FirstOrDefault();
                }
                if (string.IsNullOrEmpty(testServer))
                {
                    return false;
                }
                return initSession(testServer, currentUsername, currentPassword, false);
            }
        }

        public bool createSessionForNewAccount(ITormeraLoginAccount account, bool keepData)
        {
            using (new TormeraServerAPI.TormeraServerBaseAPI.SessionInitLock())
            {
                //logout can occur concurrently with initSession, we get the session of the server we were logging in to before
                string server = TormeraServerAPI.TormeraServerBaseAPI.GetCurrentSession()?.TormeraServer;
                TormeraServerAPI.TormeraServerBaseAPI.SetCurrentSession(null);
                // With no previous session, the first discovered server is used and the
                // initial-discovery event is signalled; if none is found, the method returns false
                // and the current session stays cleared.
                if (server == null)
                {
                    IEnumerable<string> servers = DiscoveryAPI.DiscoverServers();
                    server = servers.FirstOrDefault();
                    TormeraServerAPI.TormeraServerBaseAPI.SetInitialDiscoveryCompletedEvent();
                }
                if (server == null)
                {
                    return false;
                }
                return initSession(server, account.Username, account.Password, keepData);
            }
        }

        /// <summary>
        /// Begins with CheckLocked, so it needs a SessionInitLock held by the caller. Pinging and
        /// the events login of the previous session end before the request, so a failed request
        /// leaves neither running. Returns true only when the server answered with a session.
        /// </summary>
        private bool initSession(string server, string username, string password, bool keepData)
        {
            TormeraServerAPI.TormeraServerBaseAPI.CheckLocked();

            Logger.Instance().WriteLog(LogLevels.INFO, "initSession for " + username);

            // Clean-up...

            stopPinging();
            TormeraEvents.TormeraEventsFacade.Instance.Logout();

            NewSessionResponseData sessionResponse = null;
            bool success = false;
            using (new ScopedTraceNET("TormeraSession.initSession"))
            {

                // Create session

                SessionRequestData request = new SessionRequestData();
                request.username = username;
                request.password = password;
                request.tormera_kind = TormeraInfo.Instance.TormeraKind;
                request.tormera_version = TormeraInfo.Instance.AppVersion;
                request.user_uuid = CommonConfig.Instance.AnonymousLoginUsername;
                request.machine_uuid = TormeraInfo.Instance.GetUUID();
                request.language = TormeraInfo.Instance.Language;
                request.old_session_id = TormeraServerAPI.TormeraServerBaseAPI.GetPreviousSessionId();
                request.keep_data = keepData;
                request.skin = new SessionSkinData(MainWndStatus.Instance.IconSetName, CommonConfig.Instance.CurrentSkinName);
                // Times are sent as UTC in the format getExpectedFormatUTC produces, the same
                // format used for ping times.
                request.time = TormeraServerAPI.TormeraServerBaseAPI.getExpectedFormatUTC(DateTime.Now); 


                // Actually call the API method

                DateTime startTime = DateTime.Now;
                SessionAPI.InitSessionResponseType response = SessionAPI.InitSessionResponseType.Ok;
                // A null result counts as failure.
                sessionResponse = SessionAPI.createSession(server, request, ref response);
                TimeSpan sessionTime = DateTime.Now - startTime;
                Logger.Instance().WriteLog(LogLevels.INFO, 
                    String.Format("session/new to {0} took {1}s", server, Math.Round(sessionTime.TotalSeconds,2)));

                // Process result

                string fbname = null;
                bool expires = false;

                if (sessionResponse != null)
                {
                    // The new session becomes current before the events channel logs in with the
                    // returned jid and session id.
                    TormeraServerAPI.TormeraServerBaseAPI.SetCurrentSession(
                        new TormeraServerAPI.SessionData(server, sessionResponse.session_id, sessionResponse.server_version));
                    success = true;
                    TormeraEvents.TormeraEventsFacade.Instance.Login(sessionResponse.jid, sessionResponse.session_id);

                    // If we need to ping during this session, start regular pinging

                    if (sessionResponse.timeout >= 10)
                    {
                        // Timeouts under 10 s keep the previous interval; the value takes effect
                        // when startPinging creates the timer later in this method.
                        pingingInterval = sessionResponse.timeout * 1000;
                    }

                    
                    // fbname and expires stay null and false unless the response carries this
                    // block; a block that is not permanent is flagged as expiring.
                    if (sessionResponse.facebook != null)
                    {
                        fbname = sessionResponse.facebook.name;
                        expires = !sessionResponse.facebook.permanent;
                    }
                }
                else
                {
                    // A failed request leaves no current session. setFbLogin below runs on both
                    // paths, so after a failure it receives null and false.
                    TormeraServerAPI.TormeraServerBaseAPI.SetCurrentSession(null);
                }

                // Update ui

                TormeraLoginDataModel.Instance.setFbLogin(fbname, expires);
            }

            // On success the credentials become the defaults for createNewSession and pinging
            // restarts. Listeners then hear whether the user changed, and only after that is the
            // name recorded as the last successful one.
            if (success)
            {
                setDefaultAuthenticationData(username, password);

                startPinging();

                if (TormeraSessionChanged != null)
                {
                    using (new ScopedTraceNET("TormeraSession.initSession_TormeraSessionChanged"))
                    {
                        TormeraSessionChanged(lastSuccesfullSessionUsername != currentUsername);
                    }
                }

                lastSuccesfullSessionUsername = currentUsername;
            }

            return success;
        }

        void startPinging()
        {
            // An existing timer is reused as is, but initSession and CloseTormeraSessions stop and
            // discard it first, so a new session gets a new timer with its own interval. The timer
            // repeats and raises Elapsed on a thread-pool thread.
            if (pingingTimer == null)
            {
                pingingTimer = new System.Timers.Timer();
                pingingTimer.Interval = pingingInterval;
                pingingTimer.Elapsed += pingingTimer_Elapsed;
            }
            pingingTimer.Start();
        }

        void stopPinging()
        {
            if (pingingTimer != null)
            {
                pingingTimer.Stop();
                pingingTimer = null;
            }
        }

        void pingingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            PingSession();
        }

        public void PingSession()
        {
            // Sends the current UTC time; SessionEventHandler later reports the time carried by
            // the matching pong together with the time the pong arrived.
            TormeraServerAPI.SessionAPI.pingCurrentSession(TormeraServerAPI.TormeraServerBaseAPI.getExpectedFormatUTC(DateTime.Now));
        }

        private void SessionEventHandler(jData.events.TormeraAPIEventBase tormeraEvent)
        {
            // Every other session message is ignored.
            if (tormeraEvent is jData.events.SessionPong)
            {
                jData.events.SessionPong pong = tormeraEvent as jData.events.SessionPong;
                TormeraServerAPI.SessionAPI.reportPingStats(pong.time, TormeraServerAPI.TormeraServerBaseAPI.getExpectedFormatUTC(DateTime.Now));
            }
        }
    }

    #endregion TormeraSession class
}
