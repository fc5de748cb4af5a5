using System.Linq;
using System.Net.NetworkInformation;

namespace ProdLib_Common
{
    /// <summary>
    /// Identifies this machine for the activation check.
    /// </summary>
    public static class NetworkAdapter
    {
        /// <summary>
        /// The physical address of the first working non-loopback adapter as hex digits (e.g.
        /// "00155D012A3F"), or "" when there is none.
        /// </summary>
        public static string GetMacAddress()
        {
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length > 0)
                .OrderByDescending(n => n.OperationalStatus == OperationalStatus.Up)
                .FirstOrDefault();
            return adapter == null ? "" : adapter.GetPhysicalAddress().ToString();
        }

        /// <summary>
        /// Machine name and MAC address, as written.
        /// </summary>
        public static string GetHostID_Without_ToLower()
        {
            return System.Environment.MachineName + "-" + GetMacAddress();
        }

        public static string GetHostID()
        {
            return GetHostID_Without_ToLower().ToLower();
        }
    }
}
