// Stand-in for the devices around the phone (no package): DALVOTRA_BLE names the device kinds within
// reach ("slmpro,smartwave,traveler"; unset: none), and Update puts exactly those in the Android
// Bluetooth stand-in's Peripherals. Each kind is one device, kept for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth.StandIn;

namespace Dalvotra.Peripherals
{
    public static class Nearby
    {
        static readonly Dictionary<string, Func<IPeripheral>> kinds = new Dictionary<string, Func<IPeripheral>>
        {
            ["slmpro"] = () => new Meter("D0:5F:B8:4C:21:07", "SLM PRO", "SLM-PRO", "SP20417"),
            ["smartwave"] = () => new Meter("00:17:1A:0B:0C:0D", "SW30871-00171A0B0C0D", "TH-3000", "00171A0B0C0D"),
            ["traveler"] = () => new Traveler("00:17:1A:0E:0F:10", "TV40012-00171A0E0F10", "TV40012"),
        };
        static readonly Dictionary<string, IPeripheral> devices = new Dictionary<string, IPeripheral>();

        // The device of a kind, once the phone has started with it in reach (null before).
        public static IPeripheral Get(string kind)
        {
            lock (devices)
                return devices.TryGetValue(kind, out var device) ? device : null;
        }

        public static void Update()
        {
            var wanted = (Environment.GetEnvironmentVariable("DALVOTRA_BLE") ?? "")
                .Split(',').Select(k => k.Trim().ToLowerInvariant()).Where(k => k.Length > 0).ToList();
            var unknown = wanted.FirstOrDefault(k => !kinds.ContainsKey(k));
            if (unknown != null)
                throw new ArgumentException($"DALVOTRA_BLE: no device kind \"{unknown}\" (slmpro, smartwave, traveler)");
            lock (devices)
                foreach (var kind in kinds.Keys)
                {
                    if (!devices.TryGetValue(kind, out var device))
                        devices[kind] = device = kinds[kind]();
                    if (wanted.Contains(kind))
                        Android.Bluetooth.StandIn.Peripherals.Add(device);
                    else
                        Android.Bluetooth.StandIn.Peripherals.Remove(device);
                }
        }
    }
}
