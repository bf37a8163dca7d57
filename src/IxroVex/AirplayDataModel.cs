/*
 * Keeps one shared record of the AirPlay receivers found through Zeroconf discovery, mapping each
 * receiver's display name to its IP address and port. Discovery code passes hosts to addService,
 * which fills a lock-guarded dictionary and raises the bindable IsAirplayDetected flag. Callers
 * read names and endpoints back through the two lookup methods. CurrentAirplayDevice and
 * IsAirplayActive are notifying properties that outside code sets.
 */
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using Zeroconf;

namespace IxroVex
{
    public class AirplayDataModel : BindableObject
    {
        // Properties
        // ============================================================
        public static AirplayDataModel Instance { get; private set; }
        /// <summary>
        /// The static constructor creates the single instance before its first use. The protected
        /// constructor stops other code from creating more, though subclasses still can.
        /// </summary>
        static AirplayDataModel()
        {
            Instance = new AirplayDataModel();
        }

        private bool isAirplayDetected = false;
        public bool IsAirplayDetected
        {
            get { return isAirplayDetected; }
            private set { SetAndNotify(ref isAirplayDetected, value, "IsAirplayDetected"); }
        }


        // The name of the currently active device (or String.Empty if nothig is active)
        private string currentAirplayDevice = string.Empty;
        public string CurrentAirplayDevice
        {
            get { return currentAirplayDevice; }
            set { SetAndNotify(ref currentAirplayDevice, value, "CurrentAirplayDevice"); }
        }

        // dictionary with all available Airplay devices: device name, endpoint
        public class Endpoint
        {
            public Endpoint(string ip, int port)
            {
                Ipaddress = ip;
                Port = port;
            }

            public string Ipaddress { get; }
            public int Port { get; }
        }

        private Dictionary<string, Endpoint> allDevices = new Dictionary<string, Endpoint>();

        /// <summary>
        /// Copies the names while holding the lock, so the caller can enumerate the list while
        /// addService keeps writing.
        /// </summary>
        public IList<string> getAllDevicesDisplayNames()
        {
            lock (allDevices)
            {
                return allDevices.Keys.ToList();
            }
        }

        /// <summary>
        /// Returns null for a name that was never added.
        /// </summary>
        public Endpoint getDeviceEndPoint(string deviceDisplayName)
        {
            lock (allDevices)
            {
                if (allDevices.ContainsKey(deviceDisplayName))
                {
                    return allDevices[deviceDisplayName];
                }
            }
            return null;
        }

        public void addService(IZeroconfHost host)
        {
            // Hosts without services are skipped. For the others, only the first service's port is
            // stored.
            if (host.Services.Count > 0)
            {
                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LEVEL_INFO,
                    $"BONJOUR detected service='{host.DisplayName}', endpoint='{host.IPAddress}', serive name='{host.Services.Values.First().Name}', port='{host.Services.Values.First().Port}'" );
                lock (allDevices)
                {
                    // The key is the part of the display name after its last '@', so 'abc@Kitchen'
                    // becomes 'Kitchen' and a name without '@' is kept whole. A later host with
                    // the same key replaces the earlier endpoint.
                    allDevices[host.DisplayName.Split('@').Last()] = new Endpoint(host.IPAddress, host.Services.Values.First().Port);
                }
                Instance.IsAirplayDetected = allDevices.Count > 0;
            }
        }


        private bool isAirplayActive = false;
        public bool IsAirplayActive
        {
            get { return isAirplayActive; }
            set
            {
                    SetAndNotify(ref isAirplayActive, value, "IsAirplayActive"); 
            }
        }

        // ============================================================
        protected AirplayDataModel()
        {
        }
    }
}
