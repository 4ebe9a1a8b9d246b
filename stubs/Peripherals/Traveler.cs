// Stand-in for the maker's Traveler satellite antenna (no package): its indoor unit's Wi-Fi provisioning
// (…0004), indoor unit (…0007), outdoor unit (…0008) and OTA (…0009) services. It keeps the networks in
// reach and the one it joined, its power mode, the dish's state and angles, and answers in the formats
// Traveler.cs parses (big-endian; angles and satellites in hundredths of a degree).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Bluetooth.StandIn;

namespace Dalvotra.Peripherals
{
    public class Traveler : Device
    {
        public static readonly Guid Wifi = Uuid(0x00, 4), ScanResult = Uuid(0x01, 4), Ssid = Uuid(0x02, 4),
            Password = Uuid(0x03, 4), ProvisioningStatus = Uuid(0x04, 4), WifiControl = Uuid(0x05, 4);
        public static readonly Guid Idu = Uuid(0x00, 7), IduInfo = Uuid(0x01, 7), IduStatus = Uuid(0x02, 7),
            IduLifecycle = Uuid(0x03, 7), IduRequest = Uuid(0x04, 7);
        public static readonly Guid Odu = Uuid(0x00, 8), OduInfo = Uuid(0x01, 8), OduStatus = Uuid(0x02, 8),
            OduLifecycle = Uuid(0x03, 8), OduRequest = Uuid(0x04, 8);
        public static readonly Guid Ota = Uuid(0x00, 9), OtaInfo = Uuid(0x01, 9), OtaRequest = Uuid(0x02, 9),
            OtaStatus = Uuid(0x03, 9), OtaJobName = Uuid(0x04, 9);

        // The Wi-Fi networks in reach: SSID, security (0 open, 3 WPA2 AES), signal (dBm), password.
        static readonly (string ssid, byte security, int signal, string password)[] networks =
        {
            ("Lakeside RV Park", 3, -52, "campfire42"),
            ("Marina Guest", 0, -67, ""),
            ("Cabin 12", 3, -78, "northwoods")
        };

        // IDU status codes (TravHomePage's table).
        const int PressSearch = 4131, Searching = 4107, Raised = 4123, Stowing = 4118, Stowed = 4120,
            PoweredOff = 4101, PoweredOn = 4102;
        // ODU command and state codes.
        const int CommandInProgress = 10611, CommandComplete = 10614, OduSearching = 10625, OduStowing = 10626,
            OduStowed = 10627, OduReady = 10631;

        // Satellites the dish is set up for (degrees west) and its antenna id (0xE: DIRECTV SWM3).
        static readonly int[] satellites = { 101, 119, 110 };
        const int AntennaId = 0xE;

        readonly IReadOnlyList<PeripheralService> services;
        readonly object gate = new object();
        string pendingSsid;
        string joined;
        int powerMode;
        int iduStatus = PressSearch;
        int oduState = OduStowed;
        // Azimuth, elevation, skew (hundredths of a degree).
        readonly int[] angles = new int[3];
        Timer heartbeat;

        public Traveler(string address, string name, string serial) : base(address, name)
        {
            Serial = serial;
            services = new[]
            {
                new PeripheralService(Wifi, ScanResult, Ssid, Password, ProvisioningStatus, WifiControl),
                new PeripheralService(Idu, IduInfo, IduStatus, IduLifecycle, IduRequest),
                new PeripheralService(Odu, OduInfo, OduStatus, OduLifecycle, OduRequest),
                new PeripheralService(Ota, OtaInfo, OtaRequest, OtaStatus, OtaJobName)
            };
        }

        // 6fab02b8-092f-5491-b68e-4b3f + characteristic (1 byte) + service (3 bytes).
        static Guid Uuid(int characteristic, int service) => new Guid($"6fab02b8-092f-5491-b68e-4b3f{characteristic:x2}{service:x6}");

        public override IReadOnlyList<PeripheralService> Services => services;
        public override string Model => "TRAVELER";
        public override string Serial { get; }
        string Mac => Name.Substring(8);

        // While connected, the indoor unit reports its status, the dish's state and its angles every 2 s.
        protected override void Started() =>
            heartbeat = new Timer(_ => { lock (gate) Report(); }, null, 2000, 2000);

        protected override void Reset() => heartbeat?.Dispose();

        void Report()
        {
            SendIduStatus(iduStatus);
            SendOduStatus(CommandComplete, oduState);
            SendAngles();
        }

        protected override byte[] ReadValue(Guid service, Guid characteristic)
        {
            if (characteristic == OduInfo)
            {
                var data = new List<byte>();
                data.AddRange(BigEndian(AntennaId, 4));
                data.AddRange(new byte[] { 2, 3 }.Concat(BigEndian(14, 2)));          // ODU application 2.3.14
                data.AddRange(new byte[] { 1, 0 }.Concat(BigEndian(2, 2)));           // bootloader 1.0.2
                data.AddRange(BigEndian(0x21, 2));                                    // board id
                data.AddRange(BigEndian(3, 4));                                       // board revision
                data.AddRange(BigEndian(1001, 4));                                    // system id
                foreach (var satellite in satellites)
                    data.AddRange(BigEndian(-satellite * 100, 4));
                data.AddRange(BigEndian(0x0203000E, 4));                              // binary version 2.3.14
                return data.ToArray();
            }
            if (characteristic == OtaJobName)
                return Encoding.ASCII.GetBytes("trav_job_003002001_002003014");
            return null;
        }

        public override void Write(Guid service, Guid characteristic, byte[] value)
        {
            lock (gate)
            {
                if (characteristic == WifiControl && value.Length > 0)
                    WifiCommand(value[0]);
                else if (characteristic == Ssid)
                    pendingSsid = Encoding.ASCII.GetString(value);
                else if (characteristic == Password && value.Length > 0)
                    Join(value[0], Encoding.ASCII.GetString(value, 1, value.Length - 1));
                else if (characteristic == IduRequest && value.Length > 0)
                    IduCommand(value);
                else if (characteristic == OduRequest && value.Length > 0)
                    OduCommand(value);
                else if (characteristic == OtaRequest && value.Length > 0)
                    // No newer firmware for either unit: OTA idle, image idle; no ODU update (edt 1).
                    OtaReport();
            }
        }

        void WifiCommand(byte command)
        {
            if (command == 0x01)
            {
                // Network state: 02, 01 when joined (with internet), then the SSID.
                var data = new List<byte> { 0x02, (byte)(joined != null ? 0x01 : 0x00) };
                data.AddRange(Encoding.ASCII.GetBytes(joined ?? ""));
                Notify(Wifi, WifiControl, data.ToArray());
            }
            else if (command == 0x00)
            {
                // A scan: one record per network (signal magnitude, security, SSID), then "done".
                foreach (var network in networks)
                {
                    var data = new List<byte>(BigEndian(-network.signal, 2)) { network.security };
                    data.AddRange(Encoding.ASCII.GetBytes(network.ssid));
                    Notify(Wifi, ScanResult, data.ToArray());
                }
                Notify(Wifi, WifiControl, 0x00);
            }
        }

        // The password write starts joining the SSID written before it: connecting, then connected or failed.
        void Join(byte security, string password)
        {
            Notify(Wifi, WifiControl, 0x01, 0x00);
            var network = networks.FirstOrDefault(n => n.ssid == pendingSsid);
            bool ok = network.ssid != null && network.security == security && (network.security == 0 || network.password == password);
            if (ok)
                joined = network.ssid;
            Notify(Wifi, WifiControl, 0x01, (byte)(ok ? 0x01 : 0x02));
        }

        void IduCommand(byte[] value)
        {
            switch (value[0])
            {
                case 0x00 when value.Length >= 2:
                    powerMode = value[1];
                    SendIduStatus(iduStatus);
                    break;
                case 0x01:
                    string[] info = { Serial, "1.0.4", "3.2.1", Mac, Address.Replace(":", ""), "2026-03-02", "IDU7", "C2", "D1" };
                    for (int field = 0; field < info.Length; field++)
                        Notify(Idu, IduInfo, new[] { (byte)field }.Concat(Encoding.ASCII.GetBytes(info[field])).ToArray());
                    Report();
                    OtaReport();
                    break;
                case 0x02:
                    DropConnection();
                    break;
            }
        }

        void OduCommand(byte[] value)
        {
            switch (value[0])
            {
                case 0x01:
                    // Stow: the dish folds down flat.
                    SendIduStatus(Stowing);
                    SendOduStatus(CommandInProgress, OduStowing);
                    angles[0] = angles[1] = angles[2] = 0;
                    SendAngles();
                    oduState = OduStowed;
                    SendOduStatus(CommandComplete, oduState);
                    SendIduStatus(Stowed);
                    break;
                case 0x02:
                    SendIduStatus(PoweredOn);
                    break;
                case 0x03:
                    SendIduStatus(PoweredOff);
                    break;
                case 0x04 when value.Length >= 17:
                    Search(Int(value, 1) / 100.0, Int(value, 5) / 100.0, (short)(value[9] << 8 | value[10]));
                    break;
                case 0x05 when value.Length >= 5 && value[1] <= 2:
                    // Motor (0 AZ, 1 EL, 2 SK), absolute (0) or relative (1), hundredths of a degree.
                    int degrees = (short)(value[3] << 8 | value[4]);
                    angles[value[1]] = value[2] == 0 ? degrees : angles[value[1]] + degrees;
                    SendAngles();
                    SendOduStatus(CommandComplete, oduState);
                    break;
            }
        }

        // Points the dish at the primary satellite (-sat x 100, or -6150 for 61.5 W) from where the phone is.
        void Search(double latitude, double longitude, int primary)
        {
            SendIduStatus(Searching);
            SendOduStatus(CommandInProgress, OduSearching);
            double west = primary == -6150 ? 61.5 : -primary / 100.0;
            double lat = latitude * Math.PI / 180, delta = (longitude + west) * Math.PI / 180;
            double c = Math.Cos(delta) * Math.Cos(lat);
            double elevation = Math.Atan((c - 0.1512) / Math.Sqrt(1 - c * c)) * 180 / Math.PI;
            double azimuth = 180 + Math.Atan(Math.Tan(delta) / Math.Sin(lat)) * 180 / Math.PI;
            double skew = Math.Atan(Math.Sin(delta) / Math.Tan(lat)) * 180 / Math.PI;
            angles[0] = (int)Math.Round(azimuth * 100);
            angles[1] = (int)Math.Round(elevation * 100);
            angles[2] = (int)Math.Round(skew * 100);
            SendAngles();
            oduState = OduReady;
            SendOduStatus(CommandComplete, oduState);
            SendIduStatus(Raised);
        }

        void SendIduStatus(int status)
        {
            iduStatus = status;
            // 00, status, command source (2: the app).
            Notify(Idu, IduStatus, new byte[] { 0x00 }.Concat(BigEndian(status, 2)).Concat(BigEndian(2, 2)).ToArray());
        }

        void SendOduStatus(int command, int state) =>
            Notify(Odu, OduStatus, new byte[] { 0x01 }.Concat(BigEndian(command, 2)).Concat(BigEndian(state, 2)).Concat(BigEndian(0, 2)).ToArray());

        void SendAngles() =>
            Notify(Odu, OduStatus, new byte[] { 0x06 }.Concat(angles.SelectMany(a => BigEndian(a, 4))).ToArray());

        void OtaReport()
        {
            Notify(Ota, OtaInfo, new byte[12]);
            Notify(Ota, OtaStatus, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00);
        }

        static int Int(byte[] value, int at) => value[at] << 24 | value[at + 1] << 16 | value[at + 2] << 8 | value[at + 3];
    }
}
