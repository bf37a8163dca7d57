/*
 * Finds RAOP services on the local network by continuous Zeroconf resolution and adds each host it
 * finds to AirplayDataModel. It then connects a RAOPClient to the device chosen by display name
 * and passes audio buffers, the playing item and volume changes to that client. The one current
 * client is read and written only through lock-guarded helpers, and callers copy it into a local
 * before using it. Mute and volume state are kept here, applied to each new client when it
 * connects, and pushed to the current client whenever they change.
 */
using BelsaTra.Utils.LoggerService;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using Zeroconf;


namespace IxroVex
{
    public class AirplayBusinessLogic : GlobalPlayer.IVolumeControlListener
    {
        /// <summary>
        /// Single shared instance, created by the static constructor.
        /// </summary>
        public static AirplayBusinessLogic Instance
        {
            get;
            private set;
        }
        static AirplayBusinessLogic()
        {
            Instance = new AirplayBusinessLogic();
        }

        private IDisposable listenSubscription = null;
        private RAOPClient clientInstance = null;
        /// <summary>
        /// Guards only the reads and writes of clientInstance, not the calls made on the client.
        /// </summary>
        private object synchObject = new object();
        public void Resume()
        {
            Logger.Instance().WriteLog(LogLevels.Critical, "Airplay : Resuming ...");
            StartAirplay();
        }

        /// <summary>
        /// Because this is async void, nothing is returned that a caller could await, so failures
        /// are caught and logged inside.
        /// </summary>
        public async void StartAirplay()
        {
            try
            {
                // When no non-loopback interface is up, nothing is resolved and no subscription is
                // made.
                if (IsNetworkUp())
                {
                    var domains = await ZeroconfResolver.BrowseDomainsAsync();
                    var sub = ZeroconfResolver.ResolveContinuous("_raop._tcp.local.");
                    // The subscription is kept so StopAirplay can dispose it and end resolution.
                    listenSubscription = sub.Subscribe(resp => onServiceFound(resp));
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.Error, ("StartAirplay failed with " + ex));
            }
        }

        private bool IsNetworkUp()
        {
            var interfaces = from net in NetworkInterface.GetAllNetworkInterfaces()
                             where net.NetworkInterfaceType != NetworkInterfaceType.Loopback
                             where net.OperationalStatus == OperationalStatus.Up
                             select net;
            // True when at least one interface passed both filters.
            return interfaces.Count() > 0;
        }

        private void onServiceFound(IZeroconfHost host)
        {
            AirplayDataModel.Instance.addService(host);
        }

        public void StopAirplay()
        {
            if (listenSubscription != null)
            {
                listenSubscription.Dispose();
                listenSubscription = null;
            }
            GlobalPlayer.GlobalPlayerControlsDataModel.Instance.removeVolumeControlListener(this);
            disconnectCurrentRAOPClient();
            Logger.Instance().WriteLog(LogLevels.Critical, "Airplay : stopping bonjour service resolver ...");
        }

        public bool useAirplayDevice(String deviceDisplayName)
        {
            //disconnect previous client
            disconnectCurrentRAOPClient();

            // A null or empty name only disconnects the current client and still counts as
            // success.
            if (String.IsNullOrEmpty(deviceDisplayName))
                return true;

            AirplayDataModel.Endpoint endpoint = AirplayDataModel.Instance.getDeviceEndPoint(deviceDisplayName);

            if (endpoint != null)
            {
                Logger.Instance().WriteLog(LogLevels.Critical, "Airplay : using " + endpoint.Ipaddress);

                // The active flag and device name are set only after a successful connect, so a
                // failed connect leaves the cleared state that disconnectCurrentRAOPClient set.
                if (initRAOPClient(endpoint.Ipaddress, endpoint.Port))
                {
                    AirplayDataModel.Instance.IsAirplayActive = true;
                    AirplayDataModel.Instance.CurrentAirplayDevice = deviceDisplayName; //set the name of the current airplay device
                    return true;
                }
            }
            return false;
        }
        private RAOPClient getCurrentRAOPClient()
        {
            lock (synchObject)
            {
                return clientInstance;
            }
        }

        private void setCurrentRAOPClient(RAOPClient value)
        {
            lock (synchObject)
            {
                clientInstance = value;
            }
        }
        private bool initRAOPClient(string Host, int port)
        {
            if (!String.IsNullOrEmpty(Host))
            {
                RAOPClient raopClientInstance = new RAOPClient(Host, port);
                if (raopClientInstance.Connect())
                {
                    //set the volume of the new client
                    raopClientInstance.setVolumePercent(isMuted ? 0 : volumePercent);
                    setCurrentRAOPClient(raopClientInstance);
                    return true;
                }
            }
            return false;
        }

        private void disconnectCurrentRAOPClient()
        {
            AirplayDataModel.Instance.IsAirplayActive = false;
            AirplayDataModel.Instance.CurrentAirplayDevice = String.Empty;
            // The field is set to null before Disconnect runs, so readers that fetch the client
            // after this point get null rather than a client that is shutting down.
            RAOPClient tempRAOPClient = getCurrentRAOPClient();
            setCurrentRAOPClient(null);
            if (tempRAOPClient != null)
            {
                tempRAOPClient.Disconnect();
            }
        }

        /// <summary>
        /// Returns true whenever Airplay is active, even when the buffer is dropped, and false only
        /// when it is inactive.
        /// </summary>
        public bool processBuffer(byte[] buffer)
        {
            if (AirplayDataModel.Instance.IsAirplayActive)
            {
                var tempClient = getCurrentRAOPClient();
                if (tempClient != null)
                {
                    // A client that is neither connected nor connecting is restarted with
                    // Disconnect and then Connect.
                    if (!tempClient.IsConnected() && !tempClient.IsConnecting())
                    {
                        tempClient.Disconnect();
                        tempClient.Connect();
                    }
                    if (tempClient.IsConnected())
                    {
                        // Once the pause time passes 5000, the client is reconnected and this
                        // buffer is skipped.
                        if (tempClient.getPauseTime() > 5000)
                        {
                            tempClient.Disconnect();
                            tempClient.Connect();
                            return true;
                        }
                        tempClient.processBuffer(buffer);
                    }
                }
                return true;
            }
            return false;
        }
        //VOLUME CONTROL
        private void updateVolumeInCurrentClient()
        {
            //set the volume of the current client
            RAOPClient tempClient = getCurrentRAOPClient();
            if (tempClient != null)
            {
                // The mute flag overrides the volume: for example, muted at 70 percent sends 0,
                // and unmuting sends 70 again.
                tempClient.setVolumePercent(isMuted ? 0 : volumePercent);
            }

        }

        /// <summary>
        /// Starts unmuted at 30 percent, so a client that connects before any listener call gets
        /// volume 30.
        /// </summary>
        bool isMuted = false;
        int volumePercent = 30;

        /// <summary>
        /// Each change is stored even when no client exists, so the next client gets the stored
        /// value at connect time.
        /// </summary>
        void GlobalPlayer.IVolumeControlListener.setMuted(bool isMuted)
        {
            this.isMuted = isMuted;
            updateVolumeInCurrentClient();
        }

        void GlobalPlayer.IVolumeControlListener.setVolume(int volumePercent)
        {
            this.volumePercent= volumePercent;
            updateVolumeInCurrentClient();
        }
        public void clearBuffers()
        {
            // Unlike processBuffer, this does not check the active flag; it clears the queue of
            // any current client.
            RAOPClient tempClient = getCurrentRAOPClient();
            if (tempClient != null)
            {
                tempClient.clearBufferQueue();
            }
        }

        public void setCurrentPlayingItem(GlobalPlayer.PlayableItem item)
        {
            // The item is passed on only while Airplay is active and a client exists.
            if (AirplayDataModel.Instance.IsAirplayActive)
            {
                RAOPClient tempClient = getCurrentRAOPClient();

                if (tempClient != null)
                {
                    tempClient.setCurrentPlayingItem(item);
                }
            }
        }
    }
}
