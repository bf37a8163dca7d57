// Stand-in for the Zeroconf (mDNS / DNS-SD) library: only the members this program calls.
// A minimal mDNS browser: it sends a PTR question for the service type to 224.0.0.251:5353 from
// an ephemeral UDP port (so responders answer by unicast, RFC 6762 section 6.7) and reads the
// PTR, SRV and A records of the replies. Limits: IPv4 only, the default multicast interface
// only, TXT records are not read, and an instance whose reply lacks its SRV or A record is
// skipped until a later round brings them.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zeroconf
{
    public interface IService
    {
        /// <summary>The service type, e.g. "_raop._tcp.local.".</summary>
        string Name { get; }
        int Port { get; }
    }

    public interface IZeroconfHost
    {
        /// <summary>The instance name without the service type, e.g. "001122334455@Kitchen".</summary>
        string DisplayName { get; }
        string IPAddress { get; }
        /// <summary>Keyed by service type.</summary>
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    public static class ZeroconfResolver
    {
        private const int RoundMilliseconds = 3000;
        private const int PauseMilliseconds = 10000;

        /// <summary>
        /// The service types announced on the local network (DNS-SD service enumeration).
        /// </summary>
        public static Task<IReadOnlyList<string>> BrowseDomainsAsync()
        {
            return Task.Run(() =>
            {
                var records = Query("_services._dns-sd._udp.local.", CancellationToken.None);
                IReadOnlyList<string> types = records.Where(r => r.Type == 12).Select(r => r.Data).Distinct().ToList();
                return types;
            });
        }

        /// <summary>
        /// Browses for the service type every few seconds until the subscription is disposed; each
        /// host found is reported, again on every round.
        /// </summary>
        public static IObservable<IZeroconfHost> ResolveContinuous(string protocol)
        {
            return new ContinuousBrowse(protocol.EndsWith(".") ? protocol : protocol + ".");
        }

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

        private class Record
        {
            public string Name;
            public int Type;
            public string Data;
            public int Port;
        }

        private class ContinuousBrowse : IObservable<IZeroconfHost>
        {
            private readonly string protocol;

            public ContinuousBrowse(string protocol)
            {
                this.protocol = protocol;
            }

            public IDisposable Subscribe(IObserver<IZeroconfHost> observer)
            {
                var cancel = new CancellationTokenSource();
                Task.Run(() => Browse(observer, cancel.Token));
                return cancel;
            }

            private void Browse(IObserver<IZeroconfHost> observer, CancellationToken token)
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        foreach (var host in ToHosts(protocol, Query(protocol, token)))
                        {
                            if (!token.IsCancellationRequested)
                            {
                                observer.OnNext(host);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // No usable network right now; the next round tries again.
                    }
                    token.WaitHandle.WaitOne(PauseMilliseconds);
                }
            }
        }

        private static List<Host> ToHosts(string protocol, List<Record> records)
        {
            var hosts = new List<Host>();
            foreach (var instance in records.Where(r => r.Type == 12 && SameName(r.Name, protocol)).Select(r => r.Data).Distinct())
            {
                var srv = records.FirstOrDefault(r => r.Type == 33 && SameName(r.Name, instance));
                var a = srv == null ? null : records.FirstOrDefault(r => r.Type == 1 && SameName(r.Name, srv.Data));
                if (a == null)
                {
                    continue;
                }
                var services = new Dictionary<string, IService>();
                services[protocol] = new Service { Name = protocol, Port = srv.Port };
                var displayName = instance.EndsWith("." + protocol, StringComparison.OrdinalIgnoreCase)
                    ? instance.Substring(0, instance.Length - protocol.Length - 1)
                    : instance.Split('.')[0];
                hosts.Add(new Host { DisplayName = displayName, IPAddress = a.Data, Services = services });
            }
            return hosts;
        }

        private static bool SameName(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends one PTR question and collects the records of every reply for a few seconds.
        /// </summary>
        private static List<Record> Query(string name, CancellationToken token)
        {
            var records = new List<Record>();
            using (var udp = new UdpClient(0))
            {
                var query = new List<byte> { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
                foreach (var label in name.TrimEnd('.').Split('.'))
                {
                    var bytes = Encoding.UTF8.GetBytes(label);
                    query.Add((byte)bytes.Length);
                    query.AddRange(bytes);
                }
                query.AddRange(new byte[] { 0, 0, 12, 0, 1 });
                udp.Send(query.ToArray(), query.Count, new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353));

                var end = DateTime.UtcNow.AddMilliseconds(RoundMilliseconds);
                while (!token.IsCancellationRequested && DateTime.UtcNow < end)
                {
                    var receive = udp.ReceiveAsync();
                    if (!receive.Wait((int)Math.Max(1, (end - DateTime.UtcNow).TotalMilliseconds)))
                    {
                        break;
                    }
                    try
                    {
                        records.AddRange(ParseReply(receive.Result.Buffer));
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // A truncated or malformed packet is ignored.
                    }
                }
            }
            return records;
        }

        private static List<Record> ParseReply(byte[] packet)
        {
            var records = new List<Record>();
            int questions = packet[4] << 8 | packet[5];
            int answers = (packet[6] << 8 | packet[7]) + (packet[8] << 8 | packet[9]) + (packet[10] << 8 | packet[11]);
            int offset = 12;
            for (int i = 0; i < questions; i++)
            {
                ReadName(packet, ref offset);
                offset += 4;
            }
            for (int i = 0; i < answers; i++)
            {
                var record = new Record { Name = ReadName(packet, ref offset) };
                record.Type = packet[offset] << 8 | packet[offset + 1];
                int length = packet[offset + 8] << 8 | packet[offset + 9];
                int data = offset + 10;
                offset = data + length;
                if (record.Type == 12)
                {
                    record.Data = ReadName(packet, ref data);
                }
                else if (record.Type == 33)
                {
                    record.Port = packet[data + 4] << 8 | packet[data + 5];
                    data += 6;
                    record.Data = ReadName(packet, ref data);
                }
                else if (record.Type == 1 && length == 4)
                {
                    record.Data = new IPAddress(packet.Skip(data).Take(4).ToArray()).ToString();
                }
                else
                {
                    continue;
                }
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// Reads a DNS name (following compression pointers) as "label.label.local.".
        /// </summary>
        private static string ReadName(byte[] packet, ref int offset)
        {
            var name = new StringBuilder();
            int position = offset;
            bool jumped = false;
            for (int jumps = 0; jumps < 32; )
            {
                int length = packet[position];
                if ((length & 0xC0) == 0xC0)
                {
                    if (!jumped)
                    {
                        offset = position + 2;
                    }
                    jumped = true;
                    jumps++;
                    position = (length & 0x3F) << 8 | packet[position + 1];
                    continue;
                }
                if (length == 0)
                {
                    if (!jumped)
                    {
                        offset = position + 1;
                    }
                    return name.ToString();
                }
                name.Append(Encoding.UTF8.GetString(packet, position + 1, length)).Append('.');
                position += length + 1;
            }
            throw new IndexOutOfRangeException("DNS name has too many compression pointers");
        }
    }
}
