// Stand-in for the Managed Wifi API (NativeWifi): a small managed wrapper over the Windows WLAN API
// (wlanapi.dll), with only the members the program calls. Where that API is missing, the calls
// throw and the caller falls back to another network name.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace NativeWifi
{
    /// <summary>
    /// A WLAN client handle and the wireless interfaces it lists.
    /// </summary>
    public class WlanClient : IDisposable
    {
        // WLAN_INTERFACE_INFO_LIST (wlanapi.h): dwNumberOfItems, dwIndex, then the items; each
        // WLAN_INTERFACE_INFO is InterfaceGuid (16 bytes), strInterfaceDescription (WCHAR[256]) and
        // isState (4 bytes).
        private const int INTERFACE_LIST_HEADER = 8;
        private const int INTERFACE_INFO_SIZE = 16 + 512 + 4;
        private const int INTERFACE_STATE_OFFSET = 16 + 512;

        private IntPtr m_clientHandle;

        /// <summary>
        /// One wireless interface and its current connection.
        /// </summary>
        public class WlanInterface
        {
            // WLAN_INTF_OPCODE (wlanapi.h): wlan_intf_opcode_current_connection.
            private const int OPCODE_CURRENT_CONNECTION = 7;

            // WLAN_CONNECTION_ATTRIBUTES (wlanapi.h): isState (4 bytes), wlanConnectionMode (4),
            // strProfileName (WCHAR[256]), then wlanAssociationAttributes, which opens with
            // DOT11_SSID (windot11.h): ULONG uSSIDLength, UCHAR ucSSID[32].
            private const int SSID_OFFSET = 4 + 4 + 512;
            private const int SSID_MAX_LENGTH = 32;

            private WlanClient m_client;
            private Guid m_guid;

            internal WlanInterface(WlanClient client, Guid guid, Wlan.WlanInterfaceState state)
            {
                m_client = client;
                m_guid = guid;
                InterfaceState = state;
            }

            public Wlan.WlanInterfaceState InterfaceState { get; private set; }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    int dataSize;
                    IntPtr data;
                    int valueType;
                    ThrowOnError(WlanQueryInterface(m_client.m_clientHandle, ref m_guid, OPCODE_CURRENT_CONNECTION,
                        IntPtr.Zero, out dataSize, out data, out valueType));
                    try
                    {
                        Wlan.WlanConnectionAttributes attributes = new Wlan.WlanConnectionAttributes();
                        attributes.wlanAssociationAttributes.dot11Ssid.SSIDLength = (uint)Marshal.ReadInt32(data, SSID_OFFSET);
                        attributes.wlanAssociationAttributes.dot11Ssid.SSID = new byte[SSID_MAX_LENGTH];
                        Marshal.Copy(IntPtr.Add(data, SSID_OFFSET + 4), attributes.wlanAssociationAttributes.dot11Ssid.SSID, 0, SSID_MAX_LENGTH);
                        return attributes;
                    }
                    finally
                    {
                        WlanFreeMemory(data);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a handle to the WLAN service (client version 2).
        /// </summary>
        public WlanClient()
        {
            uint negotiatedVersion;
            ThrowOnError(WlanOpenHandle(2, IntPtr.Zero, out negotiatedVersion, out m_clientHandle));
        }

        public WlanInterface[] Interfaces
        {
            get
            {
                IntPtr list;
                ThrowOnError(WlanEnumInterfaces(m_clientHandle, IntPtr.Zero, out list));
                try
                {
                    WlanInterface[] interfaces = new WlanInterface[Marshal.ReadInt32(list)];
                    for (int i = 0; i < interfaces.Length; i++)
                    {
                        IntPtr info = IntPtr.Add(list, INTERFACE_LIST_HEADER + i * INTERFACE_INFO_SIZE);
                        Guid guid = (Guid)Marshal.PtrToStructure(info, typeof(Guid));
                        Wlan.WlanInterfaceState state = (Wlan.WlanInterfaceState)Marshal.ReadInt32(info, INTERFACE_STATE_OFFSET);
                        interfaces[i] = new WlanInterface(this, guid, state);
                    }
                    return interfaces;
                }
                finally
                {
                    WlanFreeMemory(list);
                }
            }
        }

        public void Dispose()
        {
            if (m_clientHandle != IntPtr.Zero)
            {
                WlanCloseHandle(m_clientHandle, IntPtr.Zero);
                m_clientHandle = IntPtr.Zero;
            }
        }

        private static void ThrowOnError(int result)
        {
            if (result != 0)
            {
                throw new Win32Exception(result);
            }
        }

        [DllImport("wlanapi.dll")]
        private static extern int WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

        [DllImport("wlanapi.dll")]
        private static extern int WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        private static extern int WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        private static extern int WlanQueryInterface(IntPtr hClientHandle, ref Guid pInterfaceGuid, int OpCode,
            IntPtr pReserved, out int pdwDataSize, out IntPtr ppData, out int pWlanOpcodeValueType);

        [DllImport("wlanapi.dll")]
        private static extern void WlanFreeMemory(IntPtr pMemory);
    }

    /// <summary>
    /// The WLAN records.
    /// </summary>
    public static class Wlan
    {
        // WLAN_INTERFACE_STATE (wlanapi.h); the program reads Connected only.
        public enum WlanInterfaceState
        {
            Connected = 1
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
