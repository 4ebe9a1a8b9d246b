// Stand-in for the maker's signal meters (SLM Pro, SmartWave; no package): the spectrum analyzer
// service (0x7AF0), the configuration service (539E1F0A…) and the OTA service, over the TV stations in
// the air around it. It keeps its scan configuration, channel selection, amplifier, filter (auxiliary
// and LTE), power to an antenna on its output and sleep settings, and reports what it
// measures with them in the formats SLMPro.cs and SmartWave.cs parse.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Bluetooth.StandIn;

namespace Dalvotra.Peripherals
{
    public class Meter : Device
    {
        public static readonly Guid SpectrumAnalyzer = Short(0x7AF0);
        public static readonly Guid ScanConfiguration = Short(0xF5B7);
        public static readonly Guid ScanData = Short(0xBC7B);
        public static readonly Guid Logging = new Guid("f26ffcd9-501a-4564-b4bb-32892df2e639");
        public static readonly Guid Configuration = new Guid("539e1f0a-06a6-427a-9168-65abce80385b");
        public static readonly Guid Ota = new Guid("00060000-f8ce-11e4-abf4-0002a5d5c51b");
        public static readonly Guid Bootloader = new Guid("00060001-f8ce-11e4-abf4-0002a5d5c51b");

        // The stations within reach: RF channel -> level at the antenna (tenths of a dB).
        static readonly Dictionary<int, int> stations = new Dictionary<int, int>
        {
            [7] = 480, [9] = 455, [13] = 430, [20] = 610, [27] = 575, [33] = 520, [36] = 400, [44] = 465
        };

        readonly IReadOnlyList<PeripheralService> services;
        readonly object gate = new object();
        bool[] selected = new bool[52];
        // Counts the spectrum configurations and the ends of sweeping: a sweep runs while it is the latest.
        int sweeps;
        int battery = 87;
        // Amplifier stages (0x08 15 dB, 0x09 10 dB) -> bypassed.
        readonly Dictionary<byte, bool> bypassed = new Dictionary<byte, bool> { [0x08] = true, [0x09] = true };
        byte auxFilter = 0xFF;
        // The LTE filter (0x0B: 0x00 in, 0x01 bypassed), the power it gives an antenna on its output (0x06 on/off,
        // 0x07 voltage: 0x00 5 V, 0x01 12 V) and the minutes it waits before it sleeps (0x0A).
        byte lteFilter = 0x01, externalPower = 0x00, externalVoltage = 0xDD, sleepMinutes = 0x0E;

        public Meter(string address, string name, string model, string serial) : base(address, name)
        {
            Model = model;
            Serial = serial;
            // The spectrum analyzer comes before the configuration service: both hold 0xF5B7.
            services = new[]
            {
                new PeripheralService(SpectrumAnalyzer, ScanConfiguration, ScanData, Logging),
                new PeripheralService(Configuration, ScanConfiguration),
                new PeripheralService(Ota, Bootloader),
                InformationService()
            };
        }

        public override IReadOnlyList<PeripheralService> Services => services;

        // Its settings as its own display shows them.
        public string Settings
        {
            get
            {
                lock (gate)
                    return $"amplifier {(bypassed[0x08] ? bypassed[0x09] ? "off" : "10 dB" : "15 dB")}, filter {(auxFilter == 0x00 ? "612 MHz" : auxFilter == 0x01 ? "698 MHz" : "none")}, " +
                        $"LTE filter {(lteFilter == 0x00 ? "in" : "bypassed")}, antenna power {(externalPower == 0x01 ? externalVoltage == 0x01 ? "12 V" : "5 V" : "off")}, sleep code 0x{sleepMinutes:X2}";
            }
        }
        public override string Model { get; }
        public override string Serial { get; }

        public override void Write(Guid service, Guid characteristic, byte[] value)
        {
            if (value.Length == 0)
                return;
            if (service == SpectrumAnalyzer && characteristic == ScanConfiguration)
                Configure(value);
            else if (service == Configuration && characteristic == ScanConfiguration)
                Command(value);
        }

        void Configure(byte[] value)
        {
            lock (gate)
            {
                switch (value[0])
                {
                    case 0x00:
                        // Scanning stops; the channel selection is cleared.
                        selected = new bool[52];
                        sweeps++;
                        break;
                    case 0x01 when value.Length >= 13:
                        Sweeping(++sweeps, Int(value, 1), Int(value, 5), Int(value, 9));
                        break;
                    case 0x02 when value.Length >= 3:
                    case 0x0D when value.Length >= 3:
                        selected = new bool[52];
                        sweeps++;
                        for (int channel = Math.Max(2, (int)value[1]); channel <= Math.Min(51, (int)value[2]); channel++)
                            selected[channel] = true;
                        Summary();
                        break;
                    case 0x0E when value.Length >= 8:
                        // Channels 2-51, eight to a byte, the lowest on the high bit.
                        selected = new bool[52];
                        sweeps++;
                        for (int channel = 2; channel < 52; channel++)
                            selected[channel] = (value[1 + (channel - 2) / 8] & (0x80 >> ((channel - 2) % 8))) != 0;
                        Summary();
                        break;
                    case 0x08 when value.Length >= 2:
                    case 0x09 when value.Length >= 2:
                        bypassed[value[0]] = value[1] != 0;
                        break;
                    case 0xFF:
                        bypassed[0x08] = bypassed[0x09] = true;
                        break;
                    case 0x0A when value.Length >= 2:
                        auxFilter = value[1];
                        break;
                    case 0x0B when value.Length >= 2:
                        lteFilter = value[1];
                        break;
                    case 0x06 when value.Length >= 2:
                        externalPower = value[1];
                        break;
                    case 0x07 when value.Length >= 2:
                        externalVoltage = value[1];
                        break;
                }
            }
        }

        void Command(byte[] value)
        {
            switch (value[0])
            {
                case 0x02:
                    // Restarts into its bootloader.
                    DropConnection();
                    break;
                case 0x0A when value.Length >= 2:
                    lock (gate)
                        sleepMinutes = value[1];
                    break;
                case 0x04:
                    // Status: type, 0, battery %, 0, boost (0x00 on, 0x01 off).
                    lock (gate)
                        Notify(Configuration, ScanConfiguration, 0x04, 0x00, (byte)battery, 0x00, (byte)(bypassed[0x08] ? 0x01 : 0x00));
                    break;
            }
        }

        // The spectrum analyzer sweeps start..stop once a second until scanning stops, it is configured anew, it
        // is set to channels, or the phone disconnects.
        void Sweeping(int run, int start, int stop, int resolution)
        {
            new Thread(() =>
            {
                for (; ; Thread.Sleep(1000))
                    lock (gate)
                    {
                        if (sweeps != run)
                            return;
                        Sweep(start, stop, resolution);
                    }
            }) { IsBackground = true }.Start();
        }

        protected override void Reset()
        {
            lock (gate)
                sweeps++;
        }

        // One pass over start..stop: each notification carries two points, `resolution` apart.
        void Sweep(int start, int stop, int resolution)
        {
            if (resolution <= 0 || stop <= start)
                return;
            for (long frequency = start; frequency < stop; frequency += 2L * resolution)
            {
                var data = new List<byte> { 0x01 };
                data.AddRange(BigEndian(frequency, 4));
                data.Add(SpectrumLevel(frequency));
                data.Add(SpectrumLevel(frequency + resolution));
                Notify(SpectrumAnalyzer, ScanData, data.ToArray());
            }
        }

        // The selected channels with their measured levels: 0x0E, then channel, level (u16, tenths) each.
        void Summary()
        {
            var data = new List<byte> { 0x0E };
            for (int channel = 2; channel < 52; channel++)
                if (selected[channel])
                {
                    data.Add((byte)channel);
                    data.AddRange(BigEndian(Level(channel), 2));
                }
            Notify(SpectrumAnalyzer, ScanData, data.ToArray());
        }

        // The level the meter reads on a channel: the station's, plus the active amplifier stages, unless
        // the auxiliary filter (0x00 612 MHz, 0x01 698 MHz) cuts the channel off.
        int Level(int channel)
        {
            if (!stations.TryGetValue(channel, out var level))
                return 0;
            if ((auxFilter == 0x00 && channel >= 38) || (auxFilter == 0x01 && channel >= 52))
                return 0;
            return level + (bypassed[0x08] ? 0 : 150) + (bypassed[0x09] ? 0 : 100);
        }

        byte SpectrumLevel(long frequency)
        {
            int channel = Channel(frequency);
            return (byte)Math.Min(255, channel > 0 ? Math.Max(20, Level(channel) / 4) : 20);
        }

        // The RF channel whose 6 MHz band holds the frequency (Hz), 0 for none.
        static int Channel(long frequency)
        {
            long mhz = frequency / 1000000;
            if (mhz >= 54 && mhz < 72)
                return 2 + (int)(mhz - 54) / 6;
            if (mhz >= 76 && mhz < 88)
                return 5 + (int)(mhz - 76) / 6;
            if (mhz >= 174 && mhz < 216)
                return 7 + (int)(mhz - 174) / 6;
            if (mhz >= 470 && mhz < 698)
                return 14 + (int)(mhz - 470) / 6;
            return 0;
        }

        static int Int(byte[] value, int at) => value[at] << 24 | value[at + 1] << 16 | value[at + 2] << 8 | value[at + 3];
    }
}
