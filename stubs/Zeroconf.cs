// Stand-in for the Zeroconf (mDNS / DNS-SD) library: only the members this program calls. The
// browsing is handed to the Makaretu.Dns.Multicast package, whose MulticastService sends a PTR
// question for the service type and reads the replies; this file picks the PTR, SRV and A records
// out of them. Limits: IPv4 addresses only, TXT records are not read, and an instance whose reply
// lacks its SRV or A record is skipped until a later round brings them.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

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
        public static async Task<IReadOnlyList<string>> BrowseDomainsAsync()
        {
            var records = await Task.Run(() => Query(ServiceDiscovery.ServiceName, CancellationToken.None));
            return records.OfType<PTRRecord>().Where(r => r.Name == ServiceDiscovery.ServiceName).Select(r => r.DomainName + ".").Distinct().ToList();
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

        private static List<Host> ToHosts(string protocol, List<ResourceRecord> records)
        {
            var hosts = new List<Host>();
            foreach (var instance in records.OfType<PTRRecord>().Where(r => r.Name == protocol).Select(r => r.DomainName).Distinct())
            {
                var srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name == instance);
                var a = srv == null ? null : records.OfType<ARecord>().FirstOrDefault(r => r.Name == srv.Target);
                if (a == null)
                {
                    continue;
                }
                var services = new Dictionary<string, IService>();
                services[protocol] = new Service { Name = protocol, Port = srv.Port };
                hosts.Add(new Host { DisplayName = instance.Labels[0], IPAddress = a.Address.ToString(), Services = services });
            }
            return hosts;
        }

        /// <summary>
        /// Sends one PTR question and collects the records of every reply for a few seconds.
        /// </summary>
        private static List<ResourceRecord> Query(DomainName name, CancellationToken token)
        {
            var records = new List<ResourceRecord>();
            using (var mdns = new MulticastService())
            {
                mdns.AnswerReceived += (sender, e) =>
                {
                    lock (records)
                    {
                        records.AddRange(e.Message.Answers.Concat(e.Message.AdditionalRecords));
                    }
                };
                mdns.Start();
                mdns.SendQuery(name, type: DnsType.PTR);
                token.WaitHandle.WaitOne(RoundMilliseconds);
            }
            lock (records)
            {
                return records.ToList();
            }
        }
    }
}
