// Stand-in for Android.Net and Android.Net.Wifi of Mono.Android (not served): only the members
// Dalvotra calls. The phone's Wi-Fi keeps its list of configured networks; it joins none of them
// (the machine's own network is the phone's network).
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Net.Wifi
{
    public class WifiConfiguration : Java.Lang.Object
    {
        public string Ssid { get; set; }
        public string PreSharedKey { get; set; }
        public int NetworkId { get; internal set; } = -1;
    }

    public class WifiManager : Java.Lang.Object
    {
        internal static readonly WifiManager Instance = new WifiManager();

        readonly List<WifiConfiguration> configured = new List<WifiConfiguration>();

        WifiManager()
        {
        }

        public IList<WifiConfiguration> ConfiguredNetworks
        {
            get { lock (configured) return configured.ToList(); }
        }

        public int AddNetwork(WifiConfiguration config)
        {
            lock (configured)
            {
                config.NetworkId = configured.Count == 0 ? 0 : configured.Max(c => c.NetworkId) + 1;
                configured.Add(config);
                return config.NetworkId;
            }
        }

        public bool SetWifiEnabled(bool enabled) => true;

        public bool Disconnect() => true;

        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            lock (configured)
                return configured.Any(c => c.NetworkId == netId);
        }
    }
}
