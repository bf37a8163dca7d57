/*
 * Keeps one RTSP control connection to a receiver and, once Connect succeeds, an RTPStream that
 * sends queued PCM buffers and an RTPTiming that serves timing on a fixed local port. Connect
 * sends ANNOUNCE with an SDP body, then SETUP to learn the server and control ports from the
 * Transport reply, then RECORD. Only after RECORD succeeds does it start both threads. Later
 * commands (volume, now-playing name, flush) go through sendIfConnected, which drops them while
 * not connected. Every RTSP exchange runs under one lock, so requests never interleave on the
 * socket and CSeq rises by one per request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using BelsaTra.Utils;

namespace IxroVex
{
    /// <summary>
    /// Streams PCM to an AirPlay (RAOP) receiver: an RTSP session on TCP (ANNOUNCE, SETUP,
    /// RECORD, SET_PARAMETER, FLUSH, TEARDOWN) and the audio as unencrypted ALAC over RTP
    /// (RTPStream), with RTPTiming answering the receiver's timing requests.
    /// </summary>
    public class RAOPClient
    {
        /// <summary>
        /// The local timing port, which is also advertised in the SETUP Transport header.
        /// </summary>
        public const int TIMING_PORT = 6002;
        private readonly string host;
        private readonly int port;
        private readonly object sync = new object();
        private TcpClient tcp;
        private NetworkStream rtsp;
        private RTPStream rtpStream;
        private RTPTiming rtpTiming;
        /// <summary>
        /// The RTSP sequence number is incremented before each request, so the first request
        /// carries CSeq 1.
        /// </summary>
        private int cseq;
        /// <summary>
        /// The session id comes from the SETUP reply; once it is set, every later request carries
        /// it.
        /// </summary>
        private string session;
        private readonly string url;
        private bool connected;
        private bool connecting;

        public RAOPClient(string host, int port)
        {
            this.host = host;
            this.port = port;
            // The URL ends in a random number that is fixed for the client's lifetime, and every
            // request uses it.
            url = "rtsp://" + host + "/" + (uint)new Random().Next();
        }

        public bool Connect()
        {
            lock (sync)
            {
                connecting = true;
                try
                {
                    tcp = new TcpClient(host, port);
                    rtsp = tcp.GetStream();
                    // Reply reads block for at most five seconds; after that an IOException ends
                    // the attempt through the catch below.
                    rtsp.ReadTimeout = 5000;
                    // The local address goes into the SDP origin line and the receiver host into
                    // its connection line.
                    string local = ((System.Net.IPEndPoint)tcp.Client.LocalEndPoint).Address.ToString();
                    string sdp = "v=0\r\no=iTunes " + cseq + " 0 IN IP4 " + local + "\r\ns=iTunes\r\nc=IN IP4 " + host + "\r\nt=0 0\r\n"
                        + "m=audio 0 RTP/AVP 96\r\na=rtpmap:96 AppleLossless\r\na=fmtp:96 " + RTPStream.SAMPLES_PER_CHUNK + " 0 16 40 10 14 2 255 0 0 44100\r\n";
                    if (request("ANNOUNCE", "application/sdp", sdp, null) == null)
                        return false;
                    Dictionary<string, string> setup = request("SETUP", null, null, "Transport: RTP/AVP/UDP;unicast;interleaved=0-1;mode=record;control_port=6001;timing_port=" + TIMING_PORT + "\r\n");
                    // SETUP fails the connection unless the reply has a Transport header, because
                    // the ports are read from it.
                    if (setup == null || !setup.ContainsKey("transport"))
                        return false;
                    setup.TryGetValue("session", out session);
                    // A missing server_port or control_port yields 0.
                    int serverPort = transportPort(setup["transport"], "server_port");
                    int controlPort = transportPort(setup["transport"], "control_port");
                    rtpStream = new RTPStream(host);
                    rtpStream.SetServerPort(serverPort);
                    rtpTiming = new RTPTiming(host, TIMING_PORT, rtpStream);
                    rtpTiming.SetServerPort(host, controlPort);
                    // The streaming threads start only after RECORD is accepted; any earlier
                    // failure returns false with nothing started.
                    if (request("RECORD", null, null, "Range: npt=0-\r\nRTP-Info: seq=0;rtptime=0\r\n") == null)
                        return false;
                    rtpStream.Start();
                    rtpTiming.Start();
                    connected = true;
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.Error, "RAOPClient.Connect " + host + ":" + port + " failed: " + ex.Message);
                    return false;
                }
                finally
                {
                    // Runs on every exit path. After a false return or an exception, connected is
                    // still false, so the socket and any stream objects already created are torn
                    // down.
                    connecting = false;
                    if (!connected)
                        close();
                }
            }
        }

        public void Disconnect()
        {
            lock (sync)
            {
                // TEARDOWN is sent only on an established session, and a failure there is logged
                // without stopping the cleanup.
                if (connected)
                {
                    try { request("TEARDOWN", null, null, null); }
                    catch (Exception ex) { Logger.Instance().WriteLog(LogLevels.Error, "RAOPClient.Disconnect: " + ex.Message); }
                }
                connected = false;
                close();
            }
        }

        private void close()
        {
            // Both threads are stopped before the socket closes. The null checks let this run when
            // nothing was created, as after a failed connect.
            rtpStream?.stopThread();
            rtpTiming?.stopThread();
            rtpStream = null;
            rtpTiming = null;
            tcp?.Close();
            tcp = null;
            rtsp = null;
        }

        public bool IsConnected()
        {
            // Also checks the socket, so a connection dropped by the peer reports false even while
            // connected is still set.
            return connected && tcp != null && tcp.Connected;
        }

        public bool IsConnecting()
        {
            return connecting;
        }

        public long getPauseTime()
        {
            // Returns 0 when no stream exists.
            return rtpStream?.getPauseTime() ?? 0;
        }

        public void processBuffer(byte[] buffer)
        {
            // Buffers passed while no stream exists are dropped without notice.
            rtpStream?.addBuffer(buffer);
        }

        public void clearBufferQueue()
        {
            // The local queue is cleared first; then FLUSH tells the receiver to drop what it
            // already holds.
            rtpStream?.clearBufferQueue();
            sendIfConnected("FLUSH", null, null, "RTP-Info: seq=0;rtptime=0\r\n");
        }

        /// <summary>
        /// AirPlay volume is -30..0 dB, and -144 mutes.
        /// </summary>
        public void setVolumePercent(int percent)
        {
            // Maps 1..100 linearly onto -29.7..0 dB: 50 gives -15, and anything above 100 gives 0.
            double db = percent <= 0 ? -144 : -30 + 30 * Math.Min(percent, 100) / 100.0;
            sendIfConnected("SET_PARAMETER", "text/parameters", "volume: " + db.ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n", null);
        }

        public void setCurrentPlayingItem(GlobalPlayer.PlayableItem item)
        {
            if (item == null)
                return;
            // Builds a DMAP 'mlit' item whose 4-byte big-endian length covers one 'minm' entry
            // holding the UTF-8 name. A 5-byte name gives 21 bytes in total, with lengths 13 and
            // 5; a null headline sends an empty name.
            byte[] name = Encoding.UTF8.GetBytes(item.Headline ?? string.Empty);
            byte[] dmap = new byte[16 + name.Length];
            Encoding.ASCII.GetBytes("mlit").CopyTo(dmap, 0);
            writeInt(dmap, 4, 8 + name.Length);
            Encoding.ASCII.GetBytes("minm").CopyTo(dmap, 8);
            writeInt(dmap, 12, name.Length);
            name.CopyTo(dmap, 16);
            sendIfConnected("SET_PARAMETER", "application/x-dmap-tagged", dmap, null);
        }

        private static void writeInt(byte[] buf, int pos, int value)
        {
            // Writes the value big-endian, most significant byte first.
            buf[pos] = (byte)(value >> 24); buf[pos + 1] = (byte)(value >> 16); buf[pos + 2] = (byte)(value >> 8); buf[pos + 3] = (byte)value;
        }

        private void sendIfConnected(string method, string contentType, object body, string headers)
        {
            lock (sync)
            {
                if (!connected)
                    return;
                try { request(method, contentType, body, headers); }
                catch (Exception ex) { Logger.Instance().WriteLog(LogLevels.Error, "RAOPClient." + method + ": " + ex.Message); }
            }
        }

        private static int transportPort(string transport, string name)
        {
            // Reads the digits after name= in the Transport header, so 'server_port=6000' gives
            // 6000; an absent key gives 0.
            Match m = Regex.Match(transport, name + "=(\\d+)");
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        /// <summary>
        /// Sends one RTSP request and returns the reply headers (lower-case names), or null when
        /// the receiver does not answer 200.
        /// </summary>
        private Dictionary<string, string> request(string method, string contentType, object body, string headers)
        {
            // A string body is sent as UTF-8, a byte array as is, and null as an empty body.
            byte[] content = body is string ? Encoding.UTF8.GetBytes((string)body) : (byte[])body ?? new byte[0];
            var sb = new StringBuilder();
            sb.Append(method).Append(' ').Append(url).Append(" RTSP/1.0\r\nCSeq: ").Append(++cseq).Append("\r\nUser-Agent: iTunes/7.6.2 (Windows; N;)\r\n");
            if (session != null)
                sb.Append("Session: ").Append(session).Append("\r\n");
            // Extra headers must already end in CRLF, because the blank line that closes the
            // header block follows directly.
            sb.Append(headers);
            if (contentType != null)
                sb.Append("Content-Type: ").Append(contentType).Append("\r\nContent-Length: ").Append(content.Length).Append("\r\n");
            sb.Append("\r\n");
            byte[] head = Encoding.ASCII.GetBytes(sb.ToString());
            rtsp.Write(head, 0, head.Length);
            rtsp.Write(content, 0, content.Length);

            string status = readLine();
            var reply = new Dictionary<string, string>();
            // Header lines are read until the empty line. Names are lower-cased for lookup, and a
            // repeated header keeps its last value.
            for (string line = readLine(); line.Length > 0; line = readLine())
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    reply[line.Substring(0, colon).Trim().ToLowerInvariant()] = line.Substring(colon + 1).Trim();
            }
            string length;
            // Any reply body is read and discarded, so the next reply starts at its status line.
            if (reply.TryGetValue("content-length", out length))
                for (int n = int.Parse(length); n > 0; n--)
                    rtsp.ReadByte();
            // A non-200 reply is logged and returned as null, after its body has been consumed.
            if (!status.StartsWith("RTSP/1.0 200"))
            {
                Logger.Instance().WriteLog(LogLevels.Error, "RAOPClient " + method + ": " + status);
                return null;
            }
            return reply;
        }

        private string readLine()
        {
            var line = new StringBuilder();
            int b;
            // Reads one byte at a time up to LF and drops CR, so both CRLF and bare LF endings
            // work.
            while ((b = rtsp.ReadByte()) >= 0 && b != '\n')
                if (b != '\r')
                    line.Append((char)b);
            // End of stream throws only when nothing was read; a final line without a newline is
            // returned as is.
            if (b < 0 && line.Length == 0)
                throw new IOException("RTSP connection closed");
            return line.ToString();
        }
    }
}
