/*
 * Wraps one JabberClient for a single XMPP account. The constructor sets the server, host, port
 * and client options. Login and Logout run connect and close synchronously through a
 * JabberClientSyncListener. Incoming messages are passed to messagesEvent as the sender's bare JID
 * and the message body. The static XmppEncryption flag is read only in the constructor, so a
 * change affects only connections built afterwards. Login status comes from the client's
 * IsAuthenticated flag, not from the wait result.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using jabber.client;
using jabber.connection;
using jabber.protocol.client;
using log4net;

namespace IxroVex.TormeraEvents {

    //-----------------------------------------------------------------------//

    internal class XmppConnection {

        //-----------------------------------------------------------------------//

        public static bool XmppEncryption = true;

        //-----------------------------------------------------------------------//

        public XmppConnection(String server, int serverPort, string networkHost) {
            this.jClient = new JabberClient();
            this.jClient.Server = server;
            // NetworkHost is set only when it is non-empty and differs from the server. Otherwise
            // the client's NetworkHost is left unset.
            if(!string.IsNullOrEmpty(networkHost) && !networkHost.Equals(server)) this.jClient.NetworkHost = networkHost;
            // A zero or negative port leaves the client's own port setting in place.
            if(serverPort > 0) this.jClient.Port = serverPort;
            this.jClient.AutoLogin = true;
            // Presence and roster are not automatic. Login sends presence itself once
            // authentication has succeeded.
            this.jClient.AutoPresence = false;
            this.jClient.AutoRoster = false;
            this.jClient.AutoReconnect = -1;
            if(!XmppEncryption) {
                this.jClient.AutoStartCompression =
                    this.jClient.AutoStartTLS = false;
                this.jClient.PlaintextAuth = true;
                this.jClient.RequiresSASL =
                    this.jClient.SSL = false;
            }
            this.jClient.OnInvalidCertificate += jClient_OnInvalidCertificate;
            jClient.OnMessage += new MessageHandler(MyMessageHandler);

            this.jClient.KeepAlive = 500; // seconds
        }

        private static bool jClient_OnInvalidCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        public virtual bool Login(String userName, String password, String resource) {
            // Same as the four-argument overload with priority 0.
            return Login(userName, password, resource, 0);
        }
        public virtual bool Login(String userName, String password, String resource, int priority) {
            this.jClient.User = userName;
            // Credentials are set before Connect. AnonymousLogin passes null for both user and
            // password.
            this.jClient.Password = password;
            this.jClient.Resource = resource;

            // User log-in (with connection to server)
            using(SynchronizationListener listener = new JabberClientSyncListener(this.jClient)) {
                // The listener subscribes before Connect, so an authenticate, disconnect or error
                // event raised while connecting is caught. Disposing it detaches the handlers.
                try {
                    this.jClient.Connect();
                    // The wait result is ignored. A disconnect also ends the wait and a timeout
                    // returns after 30 seconds, so success is judged from IsAuthenticated below.
                    listener.WaitOperation();
                } catch(Exception ex) {
                    LogManager.GetLogger("jabber").Debug("EXCEPTION in XmppConnection Login: " + ex.ToString());
                    // Unlike in Logout, exceptions here are rethrown after logging.
                    throw;
                }
            }

            bool authnenticated = this.jClient.IsAuthenticated;
            // Presence is sent only after authentication, with status "online" and the given
            // priority.
            if(authnenticated)
                this.jClient.Presence(PresenceType.available, "online", null, priority);
            else
                LogManager.GetLogger("jabber").Debug("Not Authenticated!");

            return IsLoggedIn;
        }
        public virtual bool AnonymousLogin(string resource, int priority) {
            return Login(null, null, resource, priority);
        }

        public virtual void Logout() {
            // Only an authenticated client is closed; otherwise Logout does nothing.
            if(this.jClient.IsAuthenticated) {
                using(SynchronizationListener listener = new JabberClientSyncListener(this.jClient)) {
                    try {
                        this.jClient.Close();
                        // Waits up to 30 seconds for the disconnect event. Errors are logged and
                        // not rethrown, so Logout does not throw.
                        listener.WaitOperation();
                    } catch(Exception ex) {
                        LogManager.GetLogger("jabber").Debug("EXCEPTION in XmppConnection Logout: " + ex.ToString());
                    }
                }
            }
        }

        //-----------------------------------------------------------------------//

        public event MessageListener messagesEvent;

        //-----------------------------------------------------------------------//

        public bool IsLoggedIn {
            get { return this.jClient.IsAuthenticated; }
        }
        public String Username {
            get { return jClient.User; }
        }
        public String BareJid {
            // Built from the current client fields. With a null User, as after AnonymousLogin,
            // BareJid is "@" followed by the server.
            get { return jClient.User + "@" + jClient.Server; }
        }
        public String FullJid {
            get { return jClient.User + "@" + jClient.Server + "/" + jClient.Resource; }
        }

        private void MyMessageHandler(object sender, Message message) {
            // Passes only the sender's bare JID, so the resource part is dropped. Nothing happens
            // when no handler is attached.
            if(this.messagesEvent != null)
                this.messagesEvent(message.From.Bare, message.Body);
        }

        //-----------------------------------------------------------------------//

        private JabberClient jClient;

        //-----------------------------------------------------------------------//

    }
}
//-----------------------------------------------------------------------//
