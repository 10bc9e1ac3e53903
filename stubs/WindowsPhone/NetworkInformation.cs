// Stand-in for Microsoft.Phone.Net.NetworkInformation: the device's network state, read from this
// machine's network interfaces, unless the phone is in flight mode.
using System;
using System.Linq;
using SysNet = System.Net.NetworkInformation;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
        /// <summary>Host and test hook: the phone's flight mode; while it is on, no network is available.</summary>
        public static bool FlightMode;

        public static bool IsNetworkAvailable
        {
            get { return !FlightMode && SysNet.NetworkInterface.GetIsNetworkAvailable(); }
        }
    }
}
