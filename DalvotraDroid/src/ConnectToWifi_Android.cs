/*
 * Joins a WPA network by name and key through the Android WifiManager and reports "error",
 * "success" or "failed" as a string. The network is added to the configured list and then looked
 * up again by its quoted SSID to get its id. Wi-Fi is then switched on, the current connection is
 * dropped and the new network is enabled.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Xamarin.Forms;
using Dalvotra.Droid;
using Android.OS;
using System.Linq;
using Plugin.SecureStorage;
using Dalvotra;
using Plugin.Fingerprint.Abstractions;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.ConnectToWifi_Android))]
namespace Dalvotra.Droid
{
    public class ConnectToWifi_Android : IConnectToWifi
    {
        public string ConnectToWifi(string ssid, string password)
        {
            var wifiManager = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
            // WifiConfiguration expects the SSID and passphrase wrapped in double quotes, so MyNet
            // becomes "MyNet"; the lookup below compares against this quoted form.
            var formattedSsid = "\"" + ssid + "\"";
            var formattedPassword = "\"" + password + "\"";
            
            var wifiConfig = new WifiConfiguration { Ssid = formattedSsid, PreSharedKey = formattedPassword };

            wifiManager.AddNetwork(wifiConfig);

            // If several saved entries share the SSID, the first one found is used.
            var availableWifiConfig = wifiManager.ConfiguredNetworks.FirstOrDefault(n => n.Ssid == formattedSsid);
            

            if (availableWifiConfig == null)
            {
                return "error";
            }

            wifiManager.SetWifiEnabled(true);

            wifiManager.Disconnect();

            // The second argument true asks Android to disable all other networks so the device
            // attaches to this one.
            var enableAnswer = wifiManager.EnableNetwork(availableWifiConfig.NetworkId, true);
            
            if (enableAnswer)
            {
                return "success";
            }
            return "failed";
        }
    }
}
