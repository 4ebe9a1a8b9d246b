/*
 * Decodes scan data packets from a device and raises events with spectrum points or per-channel
 * power. ProcesssNewScanData reads a leading function byte and routes the rest to one of four
 * decoders. The channel decoders check the mode set by SetScanMode to choose which event to raise.
 * The spectrum decoder uses the configuration from SetScanConfiguration to place its points and
 * detect the end of a sweep. Static presets and QuickSettings offer ready-made configurations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.Licensing;

namespace Dalvotra.Models.Scan
{
    public class ScanController
    {
        public struct ScanConfiguration
        {
            public int startFrequency;
            public int stopFrequency;
            public int scanResolution;
            public int scansPerFrequency;
        }

        public struct SpectrumScanDataPoint
        {
            public int frequency;
            public int power;
        }

        public struct ChannelDataEntry
        {
            public int channel;
            public int power;
        }

        public struct DDChannelDataEntry
        {
            public int Chnl;
            public int Pow;
        }

        public static int[] ScanResolutionOption = new[] { 6000000, 6000000, 6000000, 6000000, 6000000 };


        public static ScanConfiguration LowVHF = new ScanConfiguration
        {
            startFrequency = 50000000,
            stopFrequency = 90000000,
            scanResolution = 6000000,
            scansPerFrequency = 1
        };

        public static ScanConfiguration HighVHF = new ScanConfiguration
        {
            startFrequency = 170000000,
            stopFrequency = 220000000,
            scanResolution = 6000000,
            scansPerFrequency = 1
        };

        public static ScanConfiguration UHF = new ScanConfiguration
        {
            startFrequency = 450000000,
            stopFrequency = 700000000,
            scanResolution = 6000000,
            scansPerFrequency = 1
        };

        public static ScanConfiguration DefaultScanConfiguration = new ScanConfiguration
        {
            startFrequency = 122000000,
            stopFrequency = 820500000,
            scanResolution = 6000000,
            scansPerFrequency= 1,
        };

        public event UpdatedSpectrumData OnUpdatedSpectrumData;
        public event UpdatedChannelSummaryData OnUpdatedChannelSummaryData;
        public event UpdatedSingleChannelData OnUpdatedSingelChannelData;

        /// <summary>
        /// Static, so the mode is shared by every ScanController instance; setting it on one
        /// changes how all of them report channel data.
        /// </summary>
        private static ScanMode currentScanMode;
        private ScanConfiguration currentScanConfiguration;

        /// <summary>
        /// Keyed by channel, so a channel repeated within one packet keeps only its last entry; it
        /// is cleared at the start of each channel packet.
        /// </summary>
        private Dictionary<int, ChannelDataEntry> channelSummaryData = new Dictionary<int, ChannelDataEntry>();
        private List<SpectrumScanDataPoint> spectralData = new List<SpectrumScanDataPoint>();

        public struct QuickSetting
        {
            public string settingName;
            public ScanConfiguration configuration;
        }

        public enum QuickSettingOption
        {
            LowVHF,
            HighVHF,
            UHF,
            Default
        }

        /// <summary>
        /// Entries follow QuickSettingOption order, so (int)option indexes this array. Static
        /// fields initialize in text order, so the presets above must stay declared before this
        /// array, or it would copy zeroed configurations.
        /// </summary>
        public static QuickSetting[] QuickSettings = new QuickSetting[]
            {
                new QuickSetting {
                    settingName = "Low VHF",
                    configuration = LowVHF
                },
                new QuickSetting {
                    settingName = "High VHF",
                    configuration = HighVHF
                },
                new QuickSetting {
                    settingName = "UHF",
                    configuration = UHF
                },
                new QuickSetting {
                    settingName = "Default",
                    configuration = DefaultScanConfiguration
                }
            };

        public ScanController()
        {

        }

        /// <summary>
        /// Needs at least 6 bytes: a 32-bit big-endian frequency, then two power bytes for that
        /// frequency and the next step. For example, 00 0C 35 00 followed by 20 21 gives points at
        /// 800000 and at 800000 plus scanResolution.
        /// </summary>
        private void UpdateSpectrumData(byte[] data)
        {
            if (data.Length <= 5) return;

            Console.WriteLine("New Spectrum Data");

            var frequency = 0;
            frequency |= data[0] << 24;
            frequency |= data[1] << 16;
            frequency |= data[2] << 8;
            frequency |= data[3];
            // A new list per packet, so each event carries only this packet's two points.
            spectralData = new List<SpectrumScanDataPoint>();
            spectralData.Add(new SpectrumScanDataPoint
            {
                frequency = frequency,
                power = data[4]
            });

            spectralData.Add(new SpectrumScanDataPoint
            {
                frequency = frequency + currentScanConfiguration.scanResolution,
                power = data[5]
            });

            // The sweep is flagged complete once the second point reaches stopFrequency; with the
            // UHF preset, frequency 694000000 plus 6000000 reaches 700000000 and sets the flag.
            if (frequency + currentScanConfiguration.scanResolution >= currentScanConfiguration.stopFrequency)
            {
                OnUpdatedSpectrumData?.Invoke(spectralData, true);
            }
            else
            {
                OnUpdatedSpectrumData?.Invoke(spectralData, false);
            }
     
        }

     

        /// <summary>
        /// Decodes 3-byte entries: a channel, then a 16-bit big-endian value divided by 10 with
        /// integer division, so 05 01 2C gives channel 5 at power 30.
        /// </summary>
        private void UpdateChannelSummaryData(byte[] data)
        {
            if (data.Count() < 3) return;
            var result = new List<ChannelDataEntry>();

            channelSummaryData.Clear();
            // The loop stops before the last two bytes, so a trailing incomplete entry is ignored.
            for (int i = 0; i < data.Length-2; i+=3)
            {
                Console.WriteLine($"Data Count = {data.Count()}, i = {i}");
                if (data.Count() < i) {
                    return;
                }
                var newEntry = new ChannelDataEntry() { channel = data[i], power = ((data[i + 1] << 8 | data[i + 2]) / 10) };
                channelSummaryData[data[i]] = newEntry;
            }


            foreach (KeyValuePair<int, ChannelDataEntry> entry in channelSummaryData) {
                
                if (entry.Value.power >= 0) {
                    result.Add(entry.Value);
                }
                
            }

            

            foreach (var EntryItem in result) {
                Console.WriteLine("ScanController: Channel {0} Power {1}", EntryItem.channel, EntryItem.power);
            }
            Console.WriteLine($"ScanControllerScanMode: {currentScanMode}");
            // In SingleChannel mode only the first entry is raised; in SpectrumAnalyzer or
            // Disabled mode the decoded entries raise no event.
            if (currentScanMode == ScanMode.ChannelSummary)
            {   
                Console.WriteLine("New Channel Summary Data");
                OnUpdatedChannelSummaryData?.Invoke(result);
            }
            else if (currentScanMode == ScanMode.SingleChannel)
            {
                if(result.Count ==0)
                {
                    return;
                }

                foreach (var EntryItem in result)
                {
                    Console.WriteLine($"Single Channel Byte: {EntryItem.channel}");
                }
                Console.WriteLine($"New Single Channel Data {result.Count}");

                var newData = result.First();
                OnUpdatedSingelChannelData?.Invoke(newData);
            }

        }


        /// <summary>
        /// Decodes 2-byte entries of a channel and one power byte. An odd trailing byte is ignored,
        /// entries with power zero are dropped, and events follow the same mode rules as
        /// UpdateChannelSummaryData.
        /// </summary>
        private void UpdateChannelSummaryDataRssi(byte[] data)
        {
            var result = new List<ChannelDataEntry>();

            channelSummaryData.Clear();
            for (int i = 0; i < data.Length - 1; i += 2)
            {
                var newEntry = new ChannelDataEntry() { channel = data[i], power = data[i + 1] };
                channelSummaryData[data[i]] = newEntry;
            }


            foreach (KeyValuePair<int, ChannelDataEntry> entry in channelSummaryData)
            {
                if (entry.Value.power > 0)
                {
                    result.Add(entry.Value);
                }
            }

            foreach (var EntryItem in result)
            {
                Console.WriteLine("ScanController: Channel {0} Power {1}", EntryItem.channel, EntryItem.power);
            }

            Console.WriteLine($"ScanControllerScanMode: {currentScanMode}");
            if (currentScanMode == ScanMode.ChannelSummary)
            {
                Console.WriteLine("New Channel Summary Data");
                OnUpdatedChannelSummaryData?.Invoke(result);
            }
            else if (currentScanMode == ScanMode.SingleChannel)
            {
                if (result.Count == 0)
                {
                    return;
                }

                foreach (var EntryItem in result)
                {
                    Console.WriteLine($"Single Channel Byte: {EntryItem.channel}");
                }

                Console.WriteLine($"New Single Channel Data {result.Count}");

                var newData = result.First();
                OnUpdatedSingelChannelData?.Invoke(newData);
            }

        }

        /// <summary>
        /// Raises the single-channel event straight from the first two bytes, whatever the scan
        /// mode; shorter data is ignored.
        /// </summary>
        private void UpdateSingleChannelData(byte[] data)
        {
            if (data.Length < 2) return;
            Console.WriteLine("ScanController: Single Channel {0}, Power {1}", data[0], data[1]);
            var newData = new ChannelDataEntry() { channel = data[0], power = data[1] };
            OnUpdatedSingelChannelData?.Invoke(newData);
        }

        /// <summary>
        /// Byte 0 selects the decoder and is removed before the rest is passed on: 0x01 spectrum,
        /// 0x02 one-byte power entries, 0x0E two-byte power entries, 0x03 single channel, and other
        /// codes are ignored. The data must hold at least this byte, because indexing an empty list
        /// throws.
        /// </summary>
        public void ProcesssNewScanData(byte[] data)
        {
            var dataList = data.ToList();
            Console.WriteLine($"Recieved Scan Data Count: {data.Length}");

            foreach (var element in data) {

                Console.WriteLine($"SCAN DATA LOG:   DataByte {element:x}");
            }

            var functionByte = dataList[0];
            dataList.RemoveAt(0);

            switch (functionByte)
            {
                case 0x01:
                    UpdateSpectrumData(dataList.ToArray());
                    break;
                case 0x02:
                    UpdateChannelSummaryDataRssi(dataList.ToArray());
                    break;
                case 0x0E:
                    UpdateChannelSummaryData(dataList.ToArray());
                    break;
                case 0x03:
                    UpdateSingleChannelData(dataList.ToArray());
                    break;
            }
        }

        public void SetScanMode(ScanMode scanMode)
        {
            Console.WriteLine($"Scan Mode Updted to {scanMode}");
            currentScanMode = scanMode;
        }

        /// <summary>
        /// Must be called before spectrum data arrives, since UpdateSpectrumData uses
        /// scanResolution and stopFrequency. scanResolution must be nonzero or the step division
        /// throws; the Default preset gives (820500000 - 122000000) / 6000000 = 116 steps after
        /// integer division.
        /// </summary>
        public void SetScanConfiguration(ScanConfiguration configuration)
        {
            currentScanConfiguration = configuration;
            var totalSteps = (configuration.stopFrequency - configuration.startFrequency) / configuration.scanResolution;
            spectralData.Clear();
        }

        public void SetChannel(int channel)
        {

        }

        /// <summary>
        /// Selects which event, if any, channel packets raise; see UpdateChannelSummaryData.
        /// </summary>
        public enum ScanMode
        {
            SpectrumAnalyzer,
            SingleChannel,
            ChannelSummary,
            Disabled
        }
    }
}
