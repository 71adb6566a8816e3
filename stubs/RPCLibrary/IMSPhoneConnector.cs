// Stand-in for RPCLibrary, the phone's native RPC link to its IMS service (a device part). One
// connector in memory holds the phone's Wi-Fi Calling conditions; its RPC server raises
// ImsStateChangedEvent, on the server's own thread, for each change made while it runs.
using System.Threading;

namespace RPCLibrary
{
    public enum WiFiCallingState
    {
        UnknownState,
        Initializing,
        Disabled,
        Enabled,
        Enabling,
        WifiOff,
        WifiNotConnected,
        WifiWeakSignal,
        AirplaneMode,
        CellularPrefEnabled,
        Error,
        EmergencyCallbackMode,
        CallMayCcxitDuringSetup
    }

    public enum WiFiCallingErrorState
    {
        Unknown,
        InvalidCertificate,
        NoValidDNSResponse,
        NoDNSResponse,
        DNSTimeout,
        NoSimCard,
        SimNotReady,
        NoEmergencyAddress,
        CommonConnectionFailure,
        RequestTimeout,
        ServerChallengerTimeout,
        GeneralRegistrationFailure
    }

    public delegate void ImsStateChangedEventHandler(object sender);

    public class IMSPhoneConnector
    {
        private static readonly IMSPhoneConnector connector = new IMSPhoneConnector();

        private readonly object gate = new object();
        private bool imsEnabled;
        private int preference;
        private bool wifiOn = true;
        private WiFiCallingState networkState = WiFiCallingState.Enabled;
        private WiFiCallingErrorState networkError;
        private bool answering = true;
        private bool running;
        private bool stopping;
        private int pendingNotifications;

        public event ImsStateChangedEventHandler ImsStateChangedEvent;

        public static IMSPhoneConnector instance()
        {
            return connector;
        }

        /// <summary>
        /// The phone's Wi-Fi, set by the phone host and the tests.
        /// </summary>
        public bool WiFiOn
        {
            get { return wifiOn; }
            set { wifiOn = value; Notify(); }
        }

        /// <summary>
        /// Whether the IMS service answers, set by the phone host and the tests.
        /// </summary>
        public bool Answering
        {
            get { return answering; }
            set { answering = value; Notify(); }
        }

        /// <summary>
        /// What the IMS network reports, set by the phone host and the tests; the error is read
        /// only while the state is Error.
        /// </summary>
        public void SetNetwork(WiFiCallingState state, WiFiCallingErrorState error)
        {
            networkState = state;
            networkError = error;
            Notify();
        }

        public bool IsValid()
        {
            return answering;
        }

        public bool getIMSEnabled()
        {
            return imsEnabled;
        }

        public void setIMSEnabled(bool enabled)
        {
            imsEnabled = enabled;
            Notify();
        }

        public int getIMSPreference()
        {
            return preference;
        }

        public void setNewPreference(int newPreference)
        {
            preference = newPreference;
            Notify();
        }

        public bool getWiFiState()
        {
            return wifiOn;
        }

        public WiFiCallingErrorState getErrorState()
        {
            return networkError;
        }

        public WiFiCallingState getWFCState()
        {
            if (networkState == WiFiCallingState.Error)
                return WiFiCallingState.Error;
            if (!imsEnabled)
                return WiFiCallingState.Disabled;
            if (!wifiOn)
                return WiFiCallingState.WifiOff;
            if (preference == 1)
                return WiFiCallingState.CellularPrefEnabled;
            return networkState;
        }

        /// <summary>
        /// Runs until RpcServerStop, raising ImsStateChangedEvent once for each notification.
        /// </summary>
        public void ExecuteRpcServer()
        {
            lock (gate)
                running = true;
            while (true)
            {
                lock (gate)
                {
                    while (pendingNotifications == 0 && !stopping)
                        Monitor.Wait(gate);
                    if (stopping)
                    {
                        running = stopping = false;
                        pendingNotifications = 0;
                        return;
                    }
                    pendingNotifications--;
                }
                ImsStateChangedEvent?.Invoke(this);
            }
        }

        public void RpcServerStop()
        {
            lock (gate)
            {
                stopping = true;
                Monitor.PulseAll(gate);
            }
        }

        // A change made while the server is stopped is only seen on the next read.
        private void Notify()
        {
            lock (gate)
            {
                if (running)
                {
                    pendingNotifications++;
                    Monitor.PulseAll(gate);
                }
            }
        }
    }
}
