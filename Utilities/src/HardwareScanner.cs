using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Hardware_Scanner
{
    /// <summary>
    /// Describes this machine's hardware, so that the core server can tell when it changes.
    /// </summary>
    public static class HardwareScanner
    {
        /// <summary>
        /// The processor count, the OS architecture and the sorted MAC addresses of the network
        /// interfaces: the same on every call on the same hardware.
        /// </summary>
        public static string getHardwareString()
        {
            var macAddresses = NetworkInterface.GetAllNetworkInterfaces()
                .Select(networkInterface => networkInterface.GetPhysicalAddress().ToString())
                .Where(mac => mac.Length > 0)
                .OrderBy(mac => mac, StringComparer.Ordinal);

            return Environment.ProcessorCount + ";" + RuntimeInformation.OSArchitecture + ";" + string.Join(",", macAddresses);
        }
    }
}
