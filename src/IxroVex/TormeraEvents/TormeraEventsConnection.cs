/*
 * Keeps at most one XMPP connection and routes its incoming messages to the listener given at
 * construction. Login builds a new connection and subscribes the listener only when login
 * succeeds. Logout unsubscribes and logs out only while logged in, then always drops the
 * connection.
 */
using BelsaTra.Utils;

namespace IxroVex.TormeraEvents
{
    internal class TormeraEventsConnection
    {
        private readonly MessageListener messageListener;
        private XmppConnection xmppConnection;


        public TormeraEventsConnection(MessageListener messageListener)
        {
            this.messageListener = messageListener;
            this.xmppConnection = null;
        }

        public bool Login(LoginData loginData)
        {
            // Each call replaces the stored connection. Port 0 is passed as given, and hostName is
            // the network host, separate from the server name.
            xmppConnection = new XmppConnection(loginData.server, serverPort: 0, networkHost: loginData.hostName);
            bool isConnected = xmppConnection.Login(loginData.username, loginData.password, loginData.resource);
            if (isConnected)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_DEBUG, $"TormeraEvents for jabber - login ok: {loginData} => jid=[{xmppConnection.FullJid}]");
                xmppConnection.messagesEvent += messageListener;
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "TormeraEvents for jabber - login failed for: " + loginData);
            }

            return isConnected;
        }

        public bool IsLoggedIn()
        {
            return xmppConnection != null && xmppConnection.IsLoggedIn;
        }

        public void Logout()
        {
            if (IsLoggedIn())
            {
                Logger.Instance().WriteLog(LogLevels.LOG_DEBUG, "TormeraEvents for jabber - logging out: jid=" + xmppConnection.FullJid);
                // Unsubscribing before Logout keeps the listener from getting messages during
                // shutdown.
                xmppConnection.messagesEvent -= messageListener;
                xmppConnection.Logout();
            }
            xmppConnection = null;
        }
    }
}
