// Stand-in for Microsoft.Phone.Net.NetworkInformation: the device's network state, read from this
// machine's network interfaces, unless the phone is in flight mode.
using System;
using System.Linq;
using SysNet = System.Net.NetworkInformation;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None = 0,
        Ethernet = 6,
        Wireless80211 = 71,
        MobileBroadbandGsm = 145,
        MobileBroadbandCdma = 146
    }

    public static class DeviceNetworkInformation
    {
        /// <summary>Host and test hook: the phone's flight mode; while it is on, no network is available.</summary>
        public static bool FlightMode;

        public static bool IsNetworkAvailable
        {
            get { return !FlightMode && SysNet.NetworkInterface.GetIsNetworkAvailable(); }
        }

        internal static SysNet.NetworkInterface[] Up()
        {
            return SysNet.NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == SysNet.OperationalStatus.Up && n.NetworkInterfaceType != SysNet.NetworkInterfaceType.Loopback)
                .ToArray();
        }
    }

    public static class NetworkInterface
    {
        public static bool GetIsNetworkAvailable()
        {
            return SysNet.NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>The kind of the first working connection, or None when there is none.</summary>
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                foreach (SysNet.NetworkInterface n in DeviceNetworkInformation.Up())
                {
                    switch (n.NetworkInterfaceType)
                    {
                        case SysNet.NetworkInterfaceType.Wireless80211:
                            return NetworkInterfaceType.Wireless80211;
                        case SysNet.NetworkInterfaceType.Wwanpp:
                        case SysNet.NetworkInterfaceType.Wwanpp2:
                            return NetworkInterfaceType.MobileBroadbandGsm;
                        default:
                            return NetworkInterfaceType.Ethernet;
                    }
                }
                return NetworkInterfaceType.None;
            }
        }
    }
}
