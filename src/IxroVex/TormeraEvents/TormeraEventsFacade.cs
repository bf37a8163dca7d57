/*
 * Owns the single events connection. InitInstance builds one facade. Login turns a full JID and a
 * session id into LoginData and connects. A 30-second timer reconnects with the stored LoginData
 * whenever the connection has dropped. The handler's MessagesListener is given to
 * TormeraEventsConnection as its message callback. Events reach listeners registered here, and
 * sequence gaps surface as EventsSequenceNumberMismatch. Connect, Logout and the timer share
 * loginData and serialize on a monitor over aeConnection. In notifier mode the constructor returns
 * early and each public method returns at once.
 */
using System;
using System.Threading;
using System.Timers;
using bedrock;
using jabber.client;
using jabber.connection;
using jabber.protocol.client;
using jData.events;
using ManagedConfig;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;

namespace IxroVex.TormeraEvents {

    //-----------------------------------------------------------------------//

    public delegate void MessageListener (string fromJid, string messageBody);

    //-----------------------------------------------------------------------//

    public class TormeraEventsFacade {

        //-----------------------------------------------------------------------//

        public static TormeraEventsFacade Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// Only the first call creates the instance. Later calls keep it whatever notifier flag
        /// they pass, and only log a warning.
        /// </summary>
        public static void InitInstance(bool tormeraNotifier) {
            if(instance == null) {
                Logger.Instance().WriteLog(LogLevels.LOG_INFO, $"TormeraEvents for jabber - initialization");
                instance = new TormeraEventsFacade(tormeraNotifier);
            } else {
                Logger.Instance().WriteLog(LogLevels.LOG_WARN, "TormeraEvents for jabber - TormeraEventsConnector already initialized!");
            }
        }
        public event Action EventsSequenceNumberMismatch;

        //-----------------------------------------------------------------------//

        private readonly bool tormeraNotifier = false;
        private TormeraEventsFacade(bool tormeraNotifier) {
            Logger.Instance().WriteLog(LogLevels.LOG_INFO, $"TormeraEvents for jabber construction notifier:{tormeraNotifier} network host: " + CommonConfig.Instance.TormeraEventsNetworkHost + " encrypt: " + CommonConfig.Instance.XmppEncriptionEnabled);
            this.tormeraNotifier = tormeraNotifier;
            // In notifier mode no handler, connection or timer is created. That is why every
            // method checks the flag before touching them.
            if(tormeraNotifier) {
                return;
            }

            configNetworkHost = CommonConfig.Instance.TormeraEventsNetworkHost;
            // Set before any connection is built here, because XmppConnection reads this static in
            // its constructor.
            XmppConnection.XmppEncryption = CommonConfig.Instance.XmppEncriptionEnabled;
            messageNotificationsHandler = new MessageNotificationsHandler();
            // The handler reports gaps to this facade, which forwards them to the public event.
            messageNotificationsHandler.OnEventsSequenceNumberMismatch = OnEventsSequenceNumberMismatch;

            aeConnection = new TormeraEventsConnection(new MessageListener(messageNotificationsHandler.MessagesListener));
            loginData = null;

            // Elapsed is raised on a thread-pool thread, so the reconnect check runs concurrently
            // with Login and Logout. Connect starts the timer and Logout stops it.
            jabberConnectionCheckTimer = new System.Timers.Timer();
            jabberConnectionCheckTimer.Interval = 30 * 1000; // [ms]
            jabberConnectionCheckTimer.Elapsed += ReconnectIfDisconnected;
        }

        public bool Login(string fullJid, string sessionId) {
            if(tormeraNotifier) {
                return true;
            }

            using(new ScopedTraceNET("TormeraEventsFacade.Login for jabber")) {
                // The session id goes to the handler first, so messages for the new session pass
                // its filter. It is set even when the JID is rejected below.
                messageNotificationsHandler.TormeraSessionId = sessionId;

                LoginData newLoginData = LoginData.build(fullJid, sessionId, configNetworkHost);
                if(newLoginData == null) {
                    Logger.Instance().WriteLog(LogLevels.LOG_ERROR, $"{nameof(TormeraEvents)}.{nameof(Login)} for jabber - BROKEN login data");
                    // build returns null for a missing JID or session id, or for a JID without '@'
                    // and a following '/'. The old login is then dropped and the timer stopped, so
                    // nothing retries until a later Login.
                    Logout();
                    loginData = null;
                    return false;
                }

                return Connect(newLoginData);
            }
        }
        private bool Connect(LoginData newLoginData) {
            if(tormeraNotifier) {
                return true;
            }

            using(new ScopedTraceNET("TormeraEventsFacade.Connect for jabber")) {
                string newLoginDataInfo = newLoginData.ToString();
                Logger.Instance().WriteLog(LogLevels.LOG_DEBUG, $"{nameof(TormeraEvents)}.{nameof(Connect)} for jabber - logging in: {newLoginDataInfo}");
                bool loginResult = false;
                // Monitor is reentrant, so this also works when ReconnectIfDisconnected calls
                // Connect while already holding the lock.
                Monitor.Enter(aeConnection);
                try {
                    // A repeated login with equal data while still logged in returns true without
                    // reconnecting.
                    if(aeConnection.IsLoggedIn() && newLoginData.Equals(this.loginData)) {
                        loginResult = true;
                    } else {
                        // Any existing session is closed first, which also stops the timer. The
                        // timer is restarted below.
                        Logout();
                        loginData = newLoginData;
                        // loginData is stored before the attempt, so the timer has data to retry
                        // with even if the login fails.
                        loginResult = aeConnection.Login(newLoginData);
                    }
                } catch(Exception e) {
                    Logger.Instance().WriteLog(LogLevels.LOG_ERROR, $"{nameof(TormeraEvents)}.{nameof(Connect)} for jabber - exception - " + e.ToString());
                    // If an exception is rethrown here, the Start below is skipped and the timer
                    // stays stopped.
                    throw;
                } finally {
                    Monitor.Exit(aeConnection);
                }
                if(loginResult) {
                    Logger.Instance().WriteLog(LogLevels.LOG_DEBUG, $"{nameof(TormeraEvents)}.{nameof(Connect)} for jabber - logged in OK, fullJid: {newLoginDataInfo}");
                } else {
                    Logger.Instance().WriteLog(LogLevels.LOG_ERROR, $"{nameof(TormeraEvents)}.{nameof(Connect)} for jabber - FAILED to login! - {newLoginDataInfo}");
                }
                // The timer starts whatever the login result, so a failed attempt is retried every
                // 30 seconds.
                jabberConnectionCheckTimer.Start();
                return loginResult;
            }
        }

        public void Logout() {
            if(tormeraNotifier) {
                return;
            }

            using(new ScopedTraceNET("TormeraEventsFacade.Logout for jabber")) {
                // Stopping the timer first keeps later ticks from reconnecting the session being
                // closed.
                jabberConnectionCheckTimer.Stop();
                Monitor.Enter(aeConnection);
                try {
                    // Nothing is sent when there is no stored login, so a second Logout does
                    // nothing.
                    if(this.loginData != null) {
                        aeConnection.Logout();
                        this.loginData = null;
                    }
                } catch(Exception e) {
                    Logger.Instance().WriteLog(LogLevels.LOG_ERROR, $"{nameof(TormeraEvents)}.{nameof(Logout)} for jabber - exception - " + e.ToString());
                    throw;
                } finally {
                    Monitor.Exit(aeConnection);
                }
            }
        }

        private void ReconnectIfDisconnected(object sender, ElapsedEventArgs e) {
            // While no internet is available, the whole check is skipped.
            if(InternetStatus.Instance.NoInternetAvailable) return;

            bool isDisconnected = false;
            bool reconnectSucceeded = false;
            // TryEnter skips this tick when Login, Logout or an earlier tick holds the lock, so
            // the timer thread does not block.
            if(Monitor.TryEnter(aeConnection)) {
                try {
                    // Only a stored login is retried. After Logout or a rejected JID, loginData is
                    // null and nothing happens.
                    if(this.loginData != null) {
                        isDisconnected = !aeConnection.IsLoggedIn();
                        if(isDisconnected) reconnectSucceeded = Connect(this.loginData);
                    }
                } catch(Exception ex) {
                    Logger.Instance().WriteLog(LogLevels.LOG_ERROR, $"{nameof(TormeraEvents)}.{nameof(ReconnectIfDisconnected)} for jabber - exception - " + ex.ToString());
                    throw;
                } finally {
                    Monitor.Exit(aeConnection);
                }
            }
            if(isDisconnected) {
                string newLoginDataInfo = loginData.ToString();
                if(reconnectSucceeded)
                    Logger.Instance().WriteLog(LogLevels.LOG_DEBUG, $"{nameof(TormeraEvents)}.{nameof(ReconnectIfDisconnected)} for jabber - Reconnected OK: {newLoginDataInfo}");
                else
                    Logger.Instance().WriteLog(LogLevels.LOG_WARN, $"{nameof(TormeraEvents)}.{nameof(ReconnectIfDisconnected)} for jabber - FAILED to reconnect: {newLoginDataInfo}");
            }
        }


        //-----------------------------------------------------------------------//

        public void AddMessageListener(String functionality, string resourceId, MessageEventDelegate listener) {
            // Registrations made in notifier mode are dropped.
            if(tormeraNotifier) {
                return;
            }

            messageNotificationsHandler.AddMessageListener(functionality, resourceId, listener);
        }
        public void setGetLocalTracksEventsListener(Action<jData.events.GetMultipleLocalTracks> action) {
            if(tormeraNotifier) {
                return;
            }

            // Replaces any earlier action; only one local-tracks receiver is kept.
            messageNotificationsHandler.OnGetLocalTracks = action;
        }

        public void RemoveMessageListener(String functionality, string resourceId, MessageEventDelegate listener) {
            if(tormeraNotifier) {
                return;
            }

            messageNotificationsHandler.RemoveMessageListener(functionality, resourceId, listener);
        }

        //-----------------------------------------------------------------------//

        private void OnEventsSequenceNumberMismatch() {
            if(EventsSequenceNumberMismatch != null) EventsSequenceNumberMismatch();
        }

        //-----------------------------------------------------------------------//

        private static TormeraEventsFacade instance = null;

        private readonly string configNetworkHost;
        private readonly TormeraEventsConnection aeConnection;
        private readonly MessageNotificationsHandler messageNotificationsHandler;
        /// <summary>
        /// The LoginData of the last connect attempt. It is null when logged out or never logged
        /// in.
        /// </summary>
        private LoginData loginData;
        private readonly System.Timers.Timer jabberConnectionCheckTimer;
    }

    //-----------------------------------------------------------------------//

    class LoginData {
        public static LoginData build(string fullJid, string sessionId, string configNetworkHost) {
            if(string.IsNullOrEmpty(fullJid)) {
                Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "TormeraEvents.Login for jabber - FJID is missing !");
                return null;
            }
            if(string.IsNullOrEmpty(sessionId)) {
                Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "TormeraEvents.Login for jabber - session ID is missing !");
                return null;
            }
            string server;
            string username;
            string resource;
            try {
                // Splits user@server/resource. For "u@s/r", atIndex is 1 and the slash is at 3,
                // giving username "u", server "s" and resource "r". The slash is searched only
                // after the '@', and everything after it, further slashes included, becomes the
                // resource.
                int atIndex = fullJid.IndexOf('@');
                int firstSlashIndex = fullJid.IndexOf('/', atIndex + 1);
                username = fullJid.Substring(0, atIndex);
                server = fullJid.Substring(atIndex + 1, firstSlashIndex - atIndex - 1);
                resource = fullJid.Substring(firstSlashIndex + 1);
            } catch(ArgumentOutOfRangeException) {
                Logger.Instance().WriteLog(LogLevels.LOG_ERROR, $"TormeraEvents.Login for jabber - invalid FJID: {fullJid}");
                return null;
            }
            string hostName = configNetworkHost;
            // Without a configured host, the server from the JID is used, so hostName is never
            // null or empty.
            if(string.IsNullOrEmpty(configNetworkHost)) {
                hostName = server;
            }
            // The session id is stored as the password.
            return new LoginData(server, username, sessionId, resource, hostName);
        }

        private LoginData(string server, string username, string password, string resource, string hostName) {
            this.server = server;
            this.username = username;
            this.password = password;
            this.resource = resource;
            this.hostName = hostName;
        }
        public readonly string server;
        public readonly string username;
        public readonly string password;
        public readonly string resource;
        public readonly string hostName;
        /// <summary>
        /// The password is left out of this text.
        /// </summary>
        public override string ToString() {
            return String.Format("LoginData[{1}@{0}/{2} - host={3}]", server, username, resource, hostName);
        }
        /// <summary>
        /// Compares all five fields. None can be null, because build fills them from substrings and
        /// a non-empty host.
        /// </summary>
        public override bool Equals(object obj) {
            if(obj != null && obj is LoginData) {
                LoginData ld = (LoginData)obj;
                return
                    this.username.Equals(ld.username)
                    && this.password.Equals(ld.password)
                    && this.resource.Equals(ld.resource)
                    && this.server.Equals(ld.server)
                    && this.hostName.Equals(ld.hostName);
            } else {
                return false;
            }
        }
    }

    //-----------------------------------------------------------------------//

}
