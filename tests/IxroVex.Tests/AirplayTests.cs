/*
 * Drives an AirPlay output end to end against a local fake: a TCP listener plays the receiver's
 * RTSP side and a UDP socket stands for its audio port. The fake's discovery data is handed to the
 * data model, and the business logic is told to use that device and is fed PCM. The test then
 * waits for one RTP packet and checks the RTSP methods in the order they were seen.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxroVex;
using Zeroconf;
using Xunit;

namespace IxroVex.Tests
{
    public class AirplayTests
    {
        /// <summary>
        /// Minimal settable implementations of the Zeroconf interfaces, enough to describe one
        /// discovered host and its RAOP service.
        /// </summary>
        private class Host : IZeroconfHost
        {
            public string DisplayName { get; set; }
            public string IPAddress { get; set; }
            public IReadOnlyDictionary<string, IService> Services { get; set; }
        }

        private class Service : IService
        {
            public string Name { get; set; }
            public int Port { get; set; }
        }

        /// <summary>
        /// A stand-in receiver on 127.0.0.1 answers the RTSP handshake; once it is chosen as the output
        /// device, the player's PCM must arrive as RTP packets on the announced server port, the first
        /// one with the marker bit.
        /// </summary>
        [Fact]
        public void TheChosenDeviceIsHandshakedAndGetsThePlayersPcmAsRtp()
        {
            // Port 0 lets the OS pick free ports, which are read back and announced to the player.
            var rtspListener = new TcpListener(IPAddress.Loopback, 0);
            rtspListener.Start();
            using (var audio = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int audioPort = ((IPEndPoint)audio.Client.LocalEndPoint).Port;
                var methods = new StringBuilder();
                Task receiver = Task.Run(() =>
                {
                    using (var conn = rtspListener.AcceptTcpClient())
                    {
                        var stream = conn.GetStream();
                        var reader = new System.IO.StreamReader(stream, Encoding.ASCII);
                        // Serves requests until the client closes: the request line, then headers
                        // up to the blank line, then a body of Content-Length characters that is
                        // read and thrown away.
                        for (string line; (line = reader.ReadLine()) != null;)
                        {
                            string method = line.Split(' ')[0];
                            int length = 0;
                            string cseq = "";
                            for (string h; (h = reader.ReadLine()).Length > 0;)
                            {
                                if (h.StartsWith("Content-Length:")) length = int.Parse(h.Substring(15).Trim());
                                if (h.StartsWith("CSeq:")) cseq = h.Substring(5).Trim();
                            }
                            reader.Read(new char[length], 0, length);
                            lock (methods) methods.Append(method).Append(' ');
                            // Echoes the CSeq. Only SETUP gets a Transport header, and its server
                            // and control ports both point at the test's UDP socket, so audio
                            // comes back to it.
                            string reply = "RTSP/1.0 200 OK\r\nCSeq: " + cseq + "\r\n" + (method == "SETUP"
                                ? "Session: 1\r\nTransport: RTP/AVP/UDP;unicast;mode=record;server_port=" + audioPort + ";control_port=" + audioPort + ";timing_port=6002\r\n" : "") + "\r\n";
                            byte[] bytes = Encoding.ASCII.GetBytes(reply);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                });

                // The receiver as discovery reports it, chosen by its name.
                AirplayDataModel.Instance.addService(new Host { DisplayName = "001122334455@Kitchen", IPAddress = "127.0.0.1",
                    Services = new Dictionary<string, IService> { { "_raop._tcp.local.", new Service { Name = "_raop._tcp.local.", Port = ((IPEndPoint)rtspListener.LocalEndpoint).Port } } } });
                // The device is picked by "Kitchen", the text after the @ in its display name.
                Assert.True(AirplayBusinessLogic.Instance.useAirplayDevice("Kitchen"));
                // Each call must accept a 4096-byte buffer of silence; one more than a third of
                // RTPStream.BUFFER_LENGTH buffers are pushed before the test listens.
                for (int i = 0; i < RTPStream.BUFFER_LENGTH / 3 + 1; i++)
                    Assert.True(AirplayBusinessLogic.Instance.processBuffer(new byte[4096]));

                // Receive throws after five seconds without a packet, so the test fails instead of
                // hanging.
                audio.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;
                byte[] packet = audio.Receive(ref from);
                // Resets the singleton's device choice and closes the fake so the receiver task
                // can end.
                AirplayBusinessLogic.Instance.useAirplayDevice(string.Empty);
                rtspListener.Stop();
                receiver.Wait(5000);

                // By RTP, 0x80 is version 2 with no padding, extension or CSRCs, and 0xE0 is the
                // marker bit set over payload type 96.
                Assert.Equal(0x80, packet[0]);
                Assert.Equal(0xE0, packet[1]);
                // StartsWith still allows further requests after RECORD.
                Assert.StartsWith("ANNOUNCE SETUP RECORD", methods.ToString());
            }
        }
    }
}
