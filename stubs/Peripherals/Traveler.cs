// Stand-in for the maker's Traveler satellite antenna (no package): its indoor unit's Wi-Fi provisioning
// (…0004), indoor unit (…0007), outdoor unit (…0008) and OTA (…0009) services. It keeps the networks in
// reach and the one it joined, its power mode, antenna type, satellites, elevation calibration and firmware
// versions, the dish's state and angles, and answers in the formats Traveler.cs parses (big-endian; angles
// and satellites in hundredths of a degree).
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
        const int GetAntennaType = 4106, PressSearch = 4131, Searching = 4107, RaiseAntenna = 4121, Raised = 4123,
            Stowing = 4118, Stowed = 4120, NotStowed = 4127, PoweredOff = 4101, PoweredOn = 4102, HomeEl = 4140,
            HomeElWait = 4141, ElHomed = 4142, OduDownload = 4148;
        // ODU command and state codes.
        const int CommandInProgress = 10611, CommandComplete = 10614, Homing = 10620, Homed = 10621, Raising = 10622,
            OduSearching = 10625, OduStowing = 10626, OduStowed = 10627, OduReady = 10631;

        // The antenna types (ids) it can be set to, each with the satellites it searches (hundredths of a degree
        // west: primary, two alternates; 61.5 W for DISH's eastern arc).
        static readonly Dictionary<int, int[]> antennaSatellites = new Dictionary<int, int[]>
        {
            [0xE] = new[] { 10100, 9900, 10300 },   // DIRECTV SWM3
            [0xC] = new[] { 11900, 11000, 12900 },  // DISH WESTERN ARC
            [0x10] = new[] { 6150, 7200, 0 },       // DISH EASTERN ARC
            [0x11] = new[] { 9100, 8200, 0 },       // BELL
            [0xD] = new[] { 11100, 10700, 0 },      // SHAW
        };
        // As it leaves the factory: a DIRECTV SWM3 antenna, IDU application 3.2.1, ODU application 2.3.14.
        const int FactoryAntenna = 0xE;
        static readonly Version FactoryIdu = new Version(3, 2, 1), FactoryOdu = new Version(2, 3, 14);
        // The elevation of the backstop that an elevation calibration homes to, and how far a motor turns per
        // quarter second (hundredths of a degree).
        const int Backstop = 7000, Step = 300;
        // A firmware image is sent in 4096-byte blocks.
        const int ImageBlocks = 40;

        readonly IReadOnlyList<PeripheralService> services;
        readonly object gate = new object();
        string pendingSsid;
        string joined;
        int powerMode;
        int iduStatus;
        int oduState;
        // Azimuth, elevation, skew (hundredths of a degree).
        readonly int[] angles = new int[3];
        int antennaId;
        int[] satellites;
        bool elevationCalibrated;
        Version idu, odu;
        Timer heartbeat;
        // A command the ODU is carrying out: the dish turns toward target, then finish runs.
        Timer motion;
        int[] target;
        Action finish;
        // A firmware update in progress: the blocks still to send.
        Timer ota;
        int blocksLeft;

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
            Restore();
        }

        // 6fab02b8-092f-5491-b68e-4b3f + characteristic (1 byte) + service (3 bytes).
        static Guid Uuid(int characteristic, int service) => new Guid($"6fab02b8-092f-5491-b68e-4b3f{characteristic:x2}{service:x6}");

        public override IReadOnlyList<PeripheralService> Services => services;
        public override string Model => "TRAVELER";
        public override string Serial { get; }
        string Mac => Name.Substring(8);

        // Its state, as the tests read it.
        public string Joined { get { lock (gate) return joined; } }
        public int PowerMode { get { lock (gate) return powerMode; } }
        public int[] Angles { get { lock (gate) return (int[])angles.Clone(); } }
        public int AntennaId { get { lock (gate) return antennaId; } }
        public int[] Satellites { get { lock (gate) return (int[])satellites.Clone(); } }
        public bool ElevationCalibrated { get { lock (gate) return elevationCalibrated; } }
        public string IduVersion { get { lock (gate) return idu.ToString(); } }
        public string OduVersion { get { lock (gate) return odu.ToString(); } }

        // Puts the unit back as it left the factory (a test starts from a new unit): no network, normal power,
        // stowed, its factory antenna type and firmware, the elevation not calibrated.
        public void Restore()
        {
            lock (gate)
            {
                motion?.Dispose();
                ota?.Dispose();
                motion = ota = null;
                pendingSsid = joined = null;
                powerMode = 0;
                iduStatus = PressSearch;
                oduState = OduStowed;
                Array.Clear(angles, 0, 3);
                antennaId = FactoryAntenna;
                satellites = (int[])antennaSatellites[FactoryAntenna].Clone();
                elevationCalibrated = false;
                idu = FactoryIdu;
                odu = FactoryOdu;
            }
        }

        // The versions the maker's update server offers (DALVOTRA_TRAVELER_FIRMWARE "IDU,ODU"; unset: the
        // unit's own). The IDU learns of them only while its Wi-Fi has joined a network.
        (Version idu, Version odu) Offered()
        {
            var setting = (Environment.GetEnvironmentVariable("DALVOTRA_TRAVELER_FIRMWARE") ?? "").Split(',');
            if (joined == null || setting.Length != 2)
                return (idu, odu);
            return (Version.Parse(setting[0].Trim()), Version.Parse(setting[1].Trim()));
        }

        bool IduUpdate => Offered().idu > idu;
        bool OduUpdate => Offered().odu > odu;

        // While connected, the indoor unit reports its status, the dish's state and its angles every 2 s.
        protected override void Started() =>
            heartbeat = new Timer(_ => { lock (gate) Report(); }, null, 2000, 2000);

        protected override void Reset() => heartbeat?.Dispose();

        void Report()
        {
            SendIduStatus(iduStatus);
            SendOduStatus(motion != null ? CommandInProgress : CommandComplete, oduState);
            SendAngles();
        }

        protected override byte[] ReadValue(Guid service, Guid characteristic)
        {
            lock (gate)
            {
                if (characteristic == OduInfo)
                {
                    var data = new List<byte>();
                    data.AddRange(BigEndian(antennaId, 4));
                    data.AddRange(new[] { (byte)odu.Major, (byte)odu.Minor }.Concat(BigEndian(odu.Build, 2)));   // ODU application
                    data.AddRange(new byte[] { 1, 0 }.Concat(BigEndian(2, 2)));                                // bootloader 1.0.2
                    data.AddRange(BigEndian(0x21, 2));                                                         // board id
                    data.AddRange(BigEndian(3, 4));                                                            // board revision
                    data.AddRange(BigEndian(1001, 4));                                                         // system id
                    foreach (var satellite in satellites)
                        data.AddRange(BigEndian(-satellite, 4));
                    var image = Offered().odu;                                                                 // the ODU image the IDU holds
                    data.AddRange(BigEndian(image.Major << 24 | image.Minor << 16 | image.Build, 4));
                    return data.ToArray();
                }
                if (characteristic == OtaJobName)
                {
                    var offered = Offered();
                    return Encoding.ASCII.GetBytes($"trav_job_{Digits(offered.idu)}_{Digits(offered.odu)}");
                }
                return null;
            }
        }

        static string Digits(Version v) => $"{v.Major:000}{v.Minor:000}{v.Build:000}";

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
                    OtaCommand(value[0]);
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
            // Online, it tells its network state once it reaches the cloud, and what newer firmware the update
            // server offers.
            if (ok)
                After(1, () =>
                {
                    WifiCommand(0x01);
                    OtaReport();
                });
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
                    string[] info = { Serial, "1.0.4", idu.ToString(), Mac, Address.Replace(":", ""), "2026-03-02", "IDU7", "C2", "D1" };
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
                    Stop();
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
                    // The satellites to search for (-sat x 100 each, -6150 for 61.5 W) are kept; with the orbitals-only
                    // flag that is all, else it points the dish from the position it is sent.
                    for (int i = 0; i < 3; i++)
                        satellites[i] = -(short)(value[9 + 2 * i] << 8 | value[10 + 2 * i]);
                    if (value[16] == 0)
                        Search(Int(value, 1) / 100.0, Int(value, 5) / 100.0, satellites[0]);
                    break;
                case 0x05 when value.Length >= 5 && value[1] <= 2:
                    // Motor (0 AZ, 1 EL, 2 SK), absolute (0) or relative (1), hundredths of a degree.
                    int degrees = (short)(value[3] << 8 | value[4]);
                    var to = (int[])angles.Clone();
                    to[value[1]] = value[2] == 0 ? degrees : angles[value[1]] + degrees;
                    Move(to, RaiseAntenna, Raising, () => { oduState = OduReady; SendIduStatus(to[1] > 0 ? Raised : Stowed); });
                    break;
                case 0x06 when value.Length >= 2 && antennaSatellites.ContainsKey(value[1]):
                    // A new antenna type (provider): the ODU takes its id and satellites and restarts.
                    Stop();
                    antennaId = value[1];
                    satellites = (int[])antennaSatellites[antennaId].Clone();
                    SendIduStatus(GetAntennaType);
                    After(2, () => SendIduStatus(angles.All(a => a == 0) ? Stowed : NotStowed));
                    break;
                case 0x08:
                    // Elevation calibration: the dish rises to its backstop, then waits for the user to confirm it is there.
                    var up = (int[])angles.Clone();
                    up[1] = Backstop;
                    Move(up, HomeEl, Homing, () => { oduState = Homed; SendIduStatus(HomeElWait); });
                    break;
                case 0x09 when oduState == Homed:
                    // Confirmed: the backstop is its elevation reference from now on; then it stows.
                    elevationCalibrated = true;
                    SendIduStatus(ElHomed);
                    Move(new int[3], Stowing, OduStowing, () => { oduState = OduStowed; SendIduStatus(Stowed); });
                    break;
            }
        }

        // Starts turning the dish toward the angles given: in progress (with the angles) every quarter second
        // until it is there, then done and complete.
        void Move(int[] to, int status, int state, Action done)
        {
            Stop();
            target = to;
            finish = done;
            oduState = state;
            SendIduStatus(status);
            SendOduStatus(CommandInProgress, oduState);
            motion = new Timer(_ => { lock (gate) Turn(); }, null, 250, 250);
        }

        void Turn()
        {
            if (motion == null)
                return;
            for (int i = 0; i < 3; i++)
                angles[i] += Math.Max(-Step, Math.Min(Step, target[i] - angles[i]));
            SendAngles();
            if (!angles.SequenceEqual(target))
            {
                SendOduStatus(CommandInProgress, oduState);
                return;
            }
            Stop();
            finish();
            SendOduStatus(CommandComplete, oduState);
        }

        void Stop()
        {
            motion?.Dispose();
            motion = null;
        }

        // Runs later (seconds), under the lock.
        void After(double seconds, Action action)
        {
            Timer once = null;
            once = new Timer(_ => { lock (gate) action(); once.Dispose(); }, null, (int)(seconds * 1000), Timeout.Infinite);
        }

        // Points the dish at the primary satellite (hundredths of a degree west) from where the phone is.
        void Search(double latitude, double longitude, int primary)
        {
            Stop();
            SendIduStatus(Searching);
            SendOduStatus(CommandInProgress, OduSearching);
            double west = primary / 100.0;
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

        // OTA requests: 00 update the IDU, 01 the ODU, 03 all (the IDU first), 02 cancel; anything else, or
        // nothing newer to install, is answered with the OTA state.
        void OtaCommand(byte command)
        {
            if (command == 0x02)
            {
                ota?.Dispose();
                ota = null;
            }
            else if (ota == null && (command == 0x00 || command == 0x03) && IduUpdate)
            {
                blocksLeft = ImageBlocks;
                ota = new Timer(_ => { lock (gate) IduBlock(); }, null, 250, 250);
                return;
            }
            else if (ota == null && command == 0x01 && OduUpdate)
            {
                blocksLeft = ImageBlocks;
                SendIduStatus(OduDownload);
                ota = new Timer(_ => { lock (gate) OduBlock(); }, null, 250, 250);
                return;
            }
            OtaReport();
        }

        // The IDU downloads its image a few blocks at a time, then installs it and restarts (the phone's
        // connection drops).
        void IduBlock()
        {
            if (ota == null)
                return;
            blocksLeft = Math.Max(0, blocksLeft - 4);
            SendIduProgress(1);
            if (blocksLeft > 0)
                return;
            ota.Dispose();
            ota = null;
            idu = Offered().idu;
            After(1, DropConnection);
        }

        // The IDU passes the ODU's image on, then the ODU installs it and restarts.
        void OduBlock()
        {
            if (ota == null)
                return;
            blocksLeft = Math.Max(0, blocksLeft - 4);
            Notify(Ota, OtaStatus, BigEndian(0, 2).Concat(BigEndian(0, 2)).Concat(BigEndian((ImageBlocks - blocksLeft) * 100 / ImageBlocks, 2)).ToArray());
            if (blocksLeft > 0)
                return;
            ota.Dispose();
            ota = null;
            odu = Offered().odu;
            After(2, () => SendIduStatus(angles.All(a => a == 0) ? Stowed : NotStowed));
        }

        // IDU OTA state (2 active: a job is there) and image state, the image's size and the blocks left of it.
        void SendIduProgress(int image) =>
            Notify(Ota, OtaInfo, BigEndian(2, 2).Concat(BigEndian(image, 2)).Concat(BigEndian(ImageBlocks * 4096, 4)).Concat(BigEndian(blocksLeft, 4)).ToArray());

        void OtaReport()
        {
            if (IduUpdate)
            {
                blocksLeft = ImageBlocks;
                SendIduProgress(0);
            }
            else
                Notify(Ota, OtaInfo, new byte[12]);
            // ODU: 0 when a newer image is there for it, else 1.
            Notify(Ota, OtaStatus, 0x00, (byte)(OduUpdate ? 0x00 : 0x01), 0x00, 0x00, 0x00, 0x00);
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

        static int Int(byte[] value, int at) => value[at] << 24 | value[at + 1] << 16 | value[at + 2] << 8 | value[at + 3];
    }
}
