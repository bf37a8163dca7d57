// Stand-in for the jabber-net XMPP client library (namespaces jabber, jabber.client,
// jabber.connection, jabber.protocol.client and bedrock): only the members this program calls.
// It speaks a small XMPP-like dialect over one TCP connection (TLS only when SSL is set; no
// STARTTLS, SASL, compression, roster or automatic reconnect).
//
// Wire exchange (UTF-8 text; "C:" is this client, "S:" the server; host = NetworkHost, or Server
// when NetworkHost is empty; port = Port, 5222 by default; a "host:port" NetworkHost gives both, where
// jabber-net would find the port by an SRV lookup of the server name). Attribute order and quote style are
// not fixed (the client writes double quotes); a server must read the elements as XML:
//  1. C: <?xml version='1.0'?><stream:stream xmlns='jabber:client'
//        xmlns:stream='http://etherx.jabber.org/streams' to='SERVER' version='1.0'>
//  2. S: <stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams'
//        from='SERVER' id='ANY' version='1.0'>       (an <?xml ...?> declaration before it is allowed)
//  3. C: <auth xmlns='jabber:iq:auth' username='USER' resource='RESOURCE'>PASSWORD</auth>
//        (values XML-escaped; username is empty for an anonymous login)
//  4. S: <success/>  -> the client raises OnAuthenticate and IsAuthenticated becomes true;
//     S: <failure/>  (or any other element) -> the client raises OnError and closes the socket.
//  5. C: <presence><status>online</status><priority>0</priority></presence>
//        (sent by Presence(...); a <show> element only when show is not empty)
//  6. S: <message from='USER@SERVER/RESOURCE' to='...' type='chat'><body>TEXT</body></message>
//        at any time after step 4 -> the client raises OnMessage (From, Body). Other elements
//        from the server are ignored.
//  7. C: a single space every KeepAlive seconds while connected.
//  8. C: </stream:stream> on Close(), then the socket is closed. The server may also send
//        </stream:stream> or just close. Either way the client raises OnDisconnect once.

using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using jabber.protocol.client;

namespace bedrock
{
    public delegate void ExceptionHandler(object sender, Exception ex);

    public delegate void ObjectHandler(object sender);
}

namespace jabber
{
    public class JID
    {
        internal JID(string jid)
        {
            int slash = jid.IndexOf('/');
            Bare = slash < 0 ? jid : jid.Substring(0, slash);
        }

        public string Bare { get; private set; }
    }
}

namespace jabber.connection
{
    public delegate void IqCB(object sender, IQ iq, object data);
}

namespace jabber.protocol.client
{
    public enum PresenceType
    {
        available
    }

    public class IQ
    {
    }

    public class Message
    {
        internal Message(jabber.JID from, string body)
        {
            From = from;
            Body = body;
        }

        public jabber.JID From { get; private set; }
        public string Body { get; private set; }
    }

    public delegate void MessageHandler(object sender, Message msg);
}

namespace jabber.client
{
    public class JabberClient
    {
        private readonly object writeLock = new object();
        private TcpClient tcp;
        private Stream stream;
        private Timer keepAliveTimer;
        private volatile bool authenticated;
        private volatile bool closing;

        public string Server { get; set; }
        public string NetworkHost { get; set; }
        public int Port { get; set; } = 5222;
        public string User { get; set; }
        public string Password { get; set; }
        public string Resource { get; set; }
        public bool AutoLogin { get; set; } = true;
        public bool AutoPresence { get; set; } = true;
        public bool AutoRoster { get; set; } = true;
        public bool AutoStartCompression { get; set; }
        public bool AutoStartTLS { get; set; }
        public bool PlaintextAuth { get; set; } = true;
        public bool RequiresSASL { get; set; }
        public bool SSL { get; set; }
        public int AutoReconnect { get; set; } = -1;
        public int KeepAlive { get; set; }

        public bool IsAuthenticated
        {
            get { return authenticated; }
        }

        public event RemoteCertificateValidationCallback OnInvalidCertificate;
        public event MessageHandler OnMessage;
        public event bedrock.ExceptionHandler OnError;
        public event bedrock.ObjectHandler OnAuthenticate;
        public event bedrock.ObjectHandler OnDisconnect;

        /// <summary>
        /// Returns at once; the outcome arrives as OnAuthenticate, OnError or OnDisconnect.
        /// </summary>
        public void Connect()
        {
            closing = false;
            var thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "JabberClient";
            thread.Start();
        }

        public void Close()
        {
            closing = true;
            try
            {
                Send("</stream:stream>");
            }
            catch (Exception)
            {
            }
            tcp?.Close();
        }

        public void Presence(PresenceType type, string status, string show, int priority)
        {
            var presence = new XElement("presence");
            if (!string.IsNullOrEmpty(show))
            {
                presence.Add(new XElement("show", show));
            }
            presence.Add(new XElement("status", status ?? ""), new XElement("priority", priority));
            Send(presence.ToString(SaveOptions.DisableFormatting));
        }

        private void Run()
        {
            bool connected = false;
            try
            {
                string host = string.IsNullOrEmpty(NetworkHost) ? Server : NetworkHost;
                int colon = host.LastIndexOf(':');
                tcp = colon > 0 ? new TcpClient(host.Substring(0, colon), int.Parse(host.Substring(colon + 1))) : new TcpClient(host, Port);
                connected = true;
                stream = tcp.GetStream();
                if (SSL)
                {
                    var ssl = new SslStream(stream, false, OnInvalidCertificate);
                    ssl.AuthenticateAsClient(Server);
                    stream = ssl;
                }
                Send("<?xml version='1.0'?><stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' to='"
                    + SecurityElement.Escape(Server) + "' version='1.0'>");
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, IgnoreWhitespace = true };
                using (var reader = XmlReader.Create(stream, settings))
                {
                    reader.MoveToContent();
                    if (reader.LocalName != "stream")
                    {
                        throw new IOException("Expected a stream header, got <" + reader.Name + ">");
                    }
                    Send(new XElement(XName.Get("auth", "jabber:iq:auth"),
                        new XAttribute("username", User ?? ""),
                        new XAttribute("resource", Resource ?? ""),
                        Password ?? "").ToString(SaveOptions.DisableFormatting));
                    if (KeepAlive > 0)
                    {
                        keepAliveTimer = new Timer(_ => SendQuietly(" "), null, KeepAlive * 1000, KeepAlive * 1000);
                    }
                    // Each element is handled before the next read, which blocks until more
                    // data arrives.
                    while (reader.Read() && reader.Depth >= 1)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            XElement element;
                            using (var subtree = reader.ReadSubtree())
                            {
                                element = XElement.Load(subtree);
                            }
                            Handle(element);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A connection lost after login, or closed by Close(), is only a disconnect.
                bool lost = ex is IOException || ex is XmlException || ex is ObjectDisposedException;
                if (!closing && !(authenticated && lost))
                {
                    OnError?.Invoke(this, ex);
                }
            }
            finally
            {
                keepAliveTimer?.Dispose();
                authenticated = false;
                tcp?.Close();
                if (connected)
                {
                    OnDisconnect?.Invoke(this);
                }
            }
        }

        private void Handle(XElement element)
        {
            if (!authenticated)
            {
                if (element.Name.LocalName != "success")
                {
                    throw new IOException("Authentication failed: " + element.Name.LocalName);
                }
                authenticated = true;
                OnAuthenticate?.Invoke(this);
            }
            else if (element.Name.LocalName == "message")
            {
                var body = element.Element(element.Name.Namespace + "body");
                var from = (string)element.Attribute("from") ?? "";
                OnMessage?.Invoke(this, new Message(new jabber.JID(from), body == null ? null : body.Value));
            }
        }

        private void Send(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            lock (writeLock)
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("Not connected");
                }
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
            }
        }

        private void SendQuietly(string text)
        {
            try
            {
                Send(text);
            }
            catch (Exception)
            {
            }
        }
    }
}
