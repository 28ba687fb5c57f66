// Stand-in for the SimpleWifi package (a wrapper of the Windows WLAN API), which no registry here serves.
// It reports each network interface of this machine that is not loopback as an access point named after
// the interface, connected while the interface is up.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace SimpleWifi
{
    public class Wifi
    {
        public List<AccessPoint> GetAccessPoints()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(i => new AccessPoint(i.Name, i.OperationalStatus == OperationalStatus.Up))
                .ToList();
        }
    }

    public class AccessPoint
    {
        internal AccessPoint(string name, bool isConnected)
        {
            Name = name;
            IsConnected = isConnected;
        }

        public string Name { get; }

        public bool IsConnected { get; }
    }
}
