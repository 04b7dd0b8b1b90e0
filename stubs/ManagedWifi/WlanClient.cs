// Stand-in for the Managed Wifi API (NativeWifi, a wrapper over the Windows WLAN service, which is
// not rebuilt here). This machine has no wireless adapter, so no interface is listed.
using System;

namespace NativeWifi
{
    /// <summary>
    /// The wireless interfaces of this machine.
    /// </summary>
    public class WlanClient : IDisposable
    {
        private WlanInterface[] m_interfaces = new WlanInterface[0];

        /// <summary>
        /// One wireless interface and its current connection.
        /// </summary>
        public class WlanInterface
        {
            public Wlan.WlanInterfaceState InterfaceState { get; private set; }

            public Wlan.WlanConnectionAttributes CurrentConnection { get; private set; }
        }

        public WlanInterface[] Interfaces
        {
            get { return m_interfaces; }
        }

        public void Dispose()
        {
            m_interfaces = new WlanInterface[0];
        }
    }

    /// <summary>
    /// The WLAN records.
    /// </summary>
    public static class Wlan
    {
        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
        }

        public struct WlanConnectionAttributes
        {
            public WlanAssociationAttributes wlanAssociationAttributes;
        }
    }
}
