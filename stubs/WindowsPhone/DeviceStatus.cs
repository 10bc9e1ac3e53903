// Stand-in for Microsoft.Phone.Info: the device's name and memory, read from this machine and process.
using System;
using System.Diagnostics;

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        public static string DeviceName
        {
            get { return Environment.MachineName; }
        }

        public static long DeviceTotalMemory
        {
            get { return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes; }
        }

        public static long ApplicationCurrentMemoryUsage
        {
            get { return Process.GetCurrentProcess().WorkingSet64; }
        }

        public static long ApplicationPeakMemoryUsage
        {
            get { return Process.GetCurrentProcess().PeakWorkingSet64; }
        }
    }
}
