/*
 * Finds the device's local IPv4 address by scanning its network adapters, and registers itself
 * with the Xamarin.Forms dependency service so shared code can get it through IIPAddressManager.
 */
using Plugin.CurrentActivity;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Android.Widget;
using Dalvotra.Models;
using Dalvotra.Utility;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.IPAddressManager_Android))]
namespace Dalvotra.Droid
{
    class IPAddressManager_Android : IIPAddressManager
    {
        /// <summary>
        /// Returns the last IPv4 address found on an Ethernet or Wi-Fi adapter, or "Invalid" when
        /// there is none.
        /// </summary>
        public string GetIPAddress()
        {
            String ipAddress = "Invalid";

            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                // Adapters of any other type, such as loopback, are skipped entirely.
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet || adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    var addressList = adapter.GetIPProperties().UnicastAddresses;
                    foreach (var address in addressList)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // Each match overwrites the previous one, and IPv6 addresses are
                            // ignored, so the adapter listed last wins.
                            ipAddress = address.Address.ToString();
                        }
                    }
                }
            }
            return ipAddress;
        }



    }
}
