/*
 * Wraps one Bluetooth peripheral as a spectrum-analyzer device. Setter methods encode commands as
 * short byte arrays and write them to configuration characteristics, while notifications and read
 * replies come back through one handler that routes them by service and characteristic. Scan data
 * goes to a ScanController, whose events are re-raised as static events on the UI thread. After
 * GATT discovery, CompletedGattDiscovery enables either OTA or scan-data notifications, raises
 * OnSetupComplete once, and then requests the device-information strings that the getters return.
 * Device information and the three data events are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dalvotra.Interfaces;
using Dalvotra.Models.Bluetooth;
using Dalvotra.Models.Bluetooth.Interfaces;
using Dalvotra.Models.Scan;
using Dalvotra.Models.Dalvotra.Constants;
using static Dalvotra.Models.Scan.ScanController;

namespace Dalvotra.Models.Dalvotra.Device.SLMPro 
{
    public class SLMPro : IOTABootloadable, IDalvotraDevice
    {

        public event RecievedBootloaderMessage OnRecievedBootloaderMessage;
        /// <summary>
        /// Static: a handler added here, directly or through SetSpectrumHandler, receives data from
        /// every SLMPro instance and stays attached after that instance is gone unless it is
        /// removed.
        /// </summary>
        public static event UpdatedSpectralData OnUpdatedSpectralData;
        public static event UpdatedChannelSummaryData OnUpdatedChannelSummaryData;
        public static event UpdatedSingleChannelData OnUpdatedSingelChannelData;
        public string MacAddress { get; set; } = "";

        public string thumbnail { get; set; } = "N/A";
        public string DeviceID { get; set; } = "";
        public string Name { get; set; } = "";

        public global::Dalvotra.Models.Dalvotra.Enums.DalvotraDevice Type => global::Dalvotra.Models.Dalvotra.Enums.DalvotraDevice.SLMPro;
       
        /// <summary>
        /// Every read, write, notification and disconnect goes through this peripheral, which only
        /// the constructor sets.
        /// </summary>
        Peripheral associatedPeripheral;

        /// <summary>
        /// Raised at most once per instance, from CompletedGattDiscovery. As a public delegate
        /// field, callers assign or combine it directly.
        /// </summary>
        public SetupComplete OnSetupComplete;
        /// <summary>
        /// Static and replaced by each constructor call, so the getters report what the most
        /// recently constructed SLMPro has read. Its strings stay null until the read replies
        /// arrive.
        /// </summary>
        static SLMProDeviceInfo deviceInfo;
        bool setupComplete;
        /// <summary>
        /// Receives the raw scan notifications and keeps the scan mode and configuration; its
        /// events feed the static events above.
        /// </summary>
        ScanController scanController;


        public SLMPro(Peripheral associatedPeripheral, string deviceID)
        {
            this.associatedPeripheral = associatedPeripheral;
            // DeviceID doubles as the MAC address; the two start equal and differ only if a caller
            // later sets one of them.
            this.DeviceID = deviceID;
            this.MacAddress = deviceID;
            deviceInfo = new SLMProDeviceInfo();
            scanController = new ScanController();
            // Must come after the assignments above, because it subscribes to events on
            // associatedPeripheral and scanController and would throw if either were still null.
            SetupHandlers();
        }


        public string GetModelNumber()
        {
            System.Console.WriteLine("Retrieve model number " + deviceInfo.modelNumber);
            return deviceInfo.modelNumber;
        }

        public string GetSerialNumber()
        {
            return deviceInfo.serialNumber;
        }

        public string GetHardwareRevision()
        {
            return deviceInfo.hardwareRevision;
        }

        public string GetSoftwareRevision()
        {
            return deviceInfo.softwareRevision;
        }

        public string GetFirmwareRevision()
        {
            return deviceInfo.firmwareRevision;
        }


        /// <summary>
        /// Adds to the static event, so passing the same handler twice delivers each update twice.
        /// </summary>
        public void SetSpectrumHandler(UpdatedSpectralData updatedSpectralData) {
            OnUpdatedSpectralData += updatedSpectralData;
            Console.WriteLine($"Handler Set {updatedSpectralData}");
        }

        void SetupHandlers ()
        {

            // Identifiers are uppercased because the constants in DalvotraUUIDs are uppercase and
            // == compares strings ordinally. The peripheral ID is dropped.
            associatedPeripheral.OnNewCharacteristicValue += delegate (string peripheralID, string serviceUuid, string characteristicUuid, byte[] data)
            {
                ProcessNewCharacteristicData(serviceUuid.ToUpper(), characteristicUuid.ToUpper(), data);
            };


            // Unlike the two handlers below, this one posts to the main thread even when nobody is
            // subscribed; the ?.Invoke inside then does nothing.
            scanController.OnUpdatedSpectrumData += delegate (List<ScanController.SpectrumScanDataPoint> spectralDataUpdate, bool end)
            {
                System.Console.WriteLine($"New Spectral Data at view model at SLMPro {spectralDataUpdate.Count}");
                System.Console.WriteLine("Call Handler");
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    OnUpdatedSpectralData?.Invoke(spectralDataUpdate);
                });
            };

            scanController.OnUpdatedChannelSummaryData += delegate (List<ScanController.ChannelDataEntry> summaryChannelUpdate)
            {
                System.Console.WriteLine("SLMPro: New Summary Channel Update");
                // Returning early skips posting work when there are no subscribers. The ?. inside
                // still covers the last handler being removed before the posted lambda runs.
                if (OnUpdatedChannelSummaryData == null) return;
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    OnUpdatedChannelSummaryData?.Invoke(summaryChannelUpdate);
                });
            };

            scanController.OnUpdatedSingelChannelData += delegate (ScanController.ChannelDataEntry singleChannelUpdate)
            {
                if (OnUpdatedSingelChannelData == null) return;
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    OnUpdatedSingelChannelData?.Invoke(singleChannelUpdate);
                });
            };

        }

        /// <summary>
        /// The information-service check is a separate if, so the spectrum, configuration and OTA
        /// chain below is still evaluated afterwards, and only one branch of that chain can match a
        /// given service. Matching uses the platform-dependent information-service strings, so once
        /// uppercased an incoming identifier must be in the same short or long form.
        /// </summary>
        void ProcessNewCharacteristicData(string serviceUuid, string characteristicUuid, byte[] data)
        {

            if (serviceUuid == DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE)
            {
                if (characteristicUuid == DalvotraUUIDs.DALVOTRA_MANUFACTURER_NAME_CHAR_UUID)
                {

                }

                else if (characteristicUuid == DalvotraUUIDs.DALVOTRA_MODEL_NUMBER_CHAR_UUID)
                {
                    // Bytes are decoded as ASCII, so any byte above 0x7F becomes '?' in the stored
                    // string.
                    deviceInfo.modelNumber = Encoding.ASCII.GetString(data);
                    System.Console.WriteLine("Saved Model Number = " + deviceInfo.modelNumber);

                }

                else if (characteristicUuid == DalvotraUUIDs.DALVOTRA_SERIAL_NUMBER_CHAR)
                {
                    System.Console.WriteLine("Serial Number: " + Encoding.ASCII.GetString(data));
                    deviceInfo.serialNumber = Encoding.ASCII.GetString(data);

                }

                else if (characteristicUuid == DalvotraUUIDs.DALVOTRA_HARDWARE_REVISION_CHAR_UUID)
                {
                    System.Console.WriteLine("Hardware Revision: " + Encoding.ASCII.GetString(data));
                    deviceInfo.hardwareRevision = Encoding.ASCII.GetString(data);
                }

                else if (characteristicUuid == DalvotraUUIDs.DALVOTRA_SOFTWARE_REVISION_CHAR_UUID)
                {
                    System.Console.WriteLine("Software Revision: " + Encoding.ASCII.GetString(data));
                    deviceInfo.softwareRevision = Encoding.ASCII.GetString(data);
                }

                else if (characteristicUuid == DalvotraUUIDs.DALVOTRA_FIRMWARE_REVISION_CHAR_UUID)
                {
                    System.Console.WriteLine("Firmware Revision: " + Encoding.ASCII.GetString(data));
                    deviceInfo.firmwareRevision = Encoding.ASCII.GetString(data);
                }
            }

            System.Console.WriteLine("NewChar value for " + serviceUuid);

            //Spectrum Analyzer Service
            if (serviceUuid == DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE) {

                // The value is passed unparsed to ScanController; the events subscribed in
                // SetupHandlers are raised by that controller.
                if (characteristicUuid == DalvotraUUIDs.DALVOTRA_SCAN_DATA_CHAR)
                {
                    //New data starting!
                    scanController.ProcesssNewScanData(data);
                }
            }

            //Configuration Service
            else if (serviceUuid == DalvotraUUIDs.DALVOTRA_CONFIGURATION_SERVICE)
            {
                //Configuration Charateristic
                if (characteristicUuid == DalvotraUUIDs.DALVOTRA_CONFIGURATION_CHAR)
                {
                    // A first byte of 0x04 matches the 0x04 command that GetStatus writes to this
                    // characteristic. Such a value must be at least three bytes long, and byte 2
                    // is logged as the battery status. This characteristic's identifier equals the
                    // scan configuration characteristic's, so only the service check above tells
                    // them apart.
                    if (data[0] == 0x04)
                    {
                        System.Console.WriteLine($"Updated battery status to {data[2]}");
                    }
                }
            }

            //OTA Service
            else if (serviceUuid == DalvotraUUIDs.DALVOTRA_OTA_SERVICE)
            {
                if (characteristicUuid == DalvotraUUIDs.DALVOTRA_BOOTLOADER_CHARACTERISTIC)
                {
                    // Notifications here are enabled by CompletedGattDiscovery when otaMode is
                    // true. The raw bytes go unchanged to the OTA subscriber.
                    OnRecievedBootloaderMessage?.Invoke(data);
                }
            }
        }

        //Sent when we complete Gatt discovery of the SLMPro
        public void CompletedGattDiscovery (bool otaMode)
        {
            System.Console.WriteLine("Rayzar: Completed Gatt Discovery");
            //Subscribe SLMPro's interesting characteristics
            if (otaMode)
            {
                // The two modes are exclusive: in OTA mode this method does not enable scan-data
                // notifications, and in normal mode it does not enable bootloader notifications.
                associatedPeripheral.EnableNotifications(DalvotraUUIDs.DALVOTRA_OTA_SERVICE, DalvotraUUIDs.DALVOTRA_BOOTLOADER_CHARACTERISTIC);
            }
            else
            {
                associatedPeripheral.EnableNotifications(DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE, DalvotraUUIDs.DALVOTRA_SCAN_DATA_CHAR);
            }

            // setupComplete is per instance. A repeated discovery on the same object enables
            // notifications again but does not raise OnSetupComplete a second time.
            if (!setupComplete)
            {
                System.Console.WriteLine("SLMPro:  On setup complete");
                OnSetupComplete?.Invoke();
                setupComplete = true;
            }

            // Blocks the calling thread for one second before the six information reads are
            // issued; the replies arrive later through ProcessNewCharacteristicData.
            System.Threading.Thread.Sleep(1000);
            this.ReadDeviceInformation();
        }




        public void InitiatOtaMode()
        {
            System.Console.WriteLine("Prepare for OTA");

            // The device manager is notified before the 0x02 command is written to the
            // configuration characteristic.
            App.deviceManager.BeginOTAFor(this);

            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_CONFIGURATION_SERVICE, DalvotraUUIDs.DALVOTRA_CONFIGURATION_CHAR, new byte[] { 0x02 });

        }


        //Write message to OTA_BOOTLOADER Characteristic
        public void SendBootloaderMessage(byte[] message)
        {
            // Adds no framing and does no splitting; the caller supplies the complete message
            // bytes.
            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_OTA_SERVICE, DalvotraUUIDs.DALVOTRA_BOOTLOADER_CHARACTERISTIC, message);
        }


        public void Disconnect()
        {
            associatedPeripheral.Disconnect();
        }


        /// <summary>
        /// Bit masks named from the most significant bit down: one is 0x80 and eight is 0x01. In
        /// SetChannelsToDetect, the lowest channel of each group of eight therefore lands in the
        /// top bit.
        /// </summary>
        public const byte eight = 0x01;
        public const byte seven = 0x02;
        public const byte six = 0x04;
        public const byte five = 0x08;
        public const byte four = 0x10;
        public const byte three = 0x20;
        public const byte two = 0x40;
        public const byte one = 0x80;


        /// <summary>
        /// A single zero byte. Written to the scan configuration characteristic, it is the clear
        /// command used by SetScanMode(Disabled) and SetNewScanConfiguration.
        /// </summary>
        private byte[] clearData = new byte[] { 0x00 };
        //Set the new scanning mode for the SLMPro
        public void SetScanMode(ScanController.ScanMode scanMode)
        {
            // ChannelSummary, SingleChannel and SpectrumAnalyzer change only the local
            // ScanController. Disabled is the only case that writes to the device, and it leaves
            // the ScanController mode as it was.
            switch (scanMode)
            {
              
                    case ScanController.ScanMode.ChannelSummary:

                        AllChannels();

                        scanController.SetScanMode(ScanController.ScanMode.ChannelSummary);
                        break;

                    case ScanController.ScanMode.SingleChannel:
                        scanController.SetScanMode(ScanController.ScanMode.SingleChannel);
                        break;

                    case ScanController.ScanMode.SpectrumAnalyzer:
                        scanController.SetScanMode(ScanController.ScanMode.SpectrumAnalyzer);
                        break;

                case ScanController.ScanMode.Disabled:
                    associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE, DalvotraUUIDs.DALVOTRA_SCAN_CONFIGURATION_CHAR, clearData);
                    break;

            }
        }

        /// <summary>
        /// Returns keys 0 through 52 inclusive, 53 entries, each mapped to 1.
        /// </summary>
        private Dictionary<int, int> AllChannels()
        {
            Dictionary<int, int> channelList = new Dictionary<int, int>();

            for (int i = 0; i <= 52; i++) channelList[i] = 1;

            return channelList;
        }

        /// <summary>
        /// Only key presence counts; the values are ignored. Channels 2 to 51 are packed eight per
        /// byte, lowest channel in the top bit, into seven bytes after the 0x0E opcode, so each
        /// call writes eight bytes. Keys outside 2 to 51 are ignored, and an empty dictionary sends
        /// seven zero bytes. Example: keys {2, 3, 11} give UHF1 = 0x80 | 0x40 = 0xC0, UHF2 = 0x40
        /// (11 − 10 = 1, mask two), and 0x00 for the rest.
        /// </summary>
        public void SetChannelsToDetect(Dictionary<int, int> channelList)
        {
            List<byte> bytes = new List<byte> { one, two, three, four, five, six, seven, eight };

            byte UHF1 = 0x00;
            for (int channel = 2; channel < 10; channel++)
            {
                if (channelList.ContainsKey(channel))
                {
                    UHF1 = (byte)(UHF1 | bytes.ToArray()[channel - 2]);
                }
            }

            byte UHF2 = 0x00;
            for (int channel = 10; channel < 18; channel++)
            {
                if (channelList.ContainsKey(channel))
                {
                    UHF2 = (byte)(UHF2 | bytes.ToArray()[channel - 10]);
                }
            }

            byte UHF3 = 0x00;
            for (int channel = 18; channel < 26; channel++)
            {
                if (channelList.ContainsKey(channel))
                {
                    UHF3 = (byte)(UHF3 | bytes.ToArray()[channel - 18]);
                }
            }

            byte UHF4 = 0x00;
            for (int channel = 26; channel < 34; channel++)
            {
                if (channelList.ContainsKey(channel))
                {
                    UHF4 = (byte)(UHF4 | bytes.ToArray()[channel - 26]);
                }
            }

            byte UHF5 = 0x00;
            for (int channel = 34; channel < 42; channel++)
            {
                if (channelList.ContainsKey(channel))
                {
                    UHF5 = (byte)(UHF5 | bytes.ToArray()[channel - 34]);
                }
            }


            byte UHF6 = 0x00;
            for (int channel = 42; channel < 50; channel++)
            {
                if (channelList.ContainsKey(channel))
                {
                    UHF6 = (byte)(UHF6 | bytes.ToArray()[channel - 42]);
                }
            }

            byte UHF7 = 0x00;
            // This byte covers only channels 50 and 51, so only its top two bits, 0x80 and 0x40,
            // can be set.
            for (int channel = 50; channel < 52; channel++)
            {
                if (channelList.ContainsKey(channel))
                {
                    UHF7 = (byte)(UHF7 | bytes.ToArray()[channel - 50]);
                }
            }
            Console.WriteLine(string.Format("Channel Bytes: {0}, {1}, {2}, {3}, {4}, {5}, {6}", UHF1, UHF2, UHF3, UHF4, UHF5, UHF6, UHF7));

            byte[] bytes1 = new byte[] {0x0E, UHF1, UHF2, UHF3, UHF4, UHF5, UHF6, UHF7 };

            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE, DalvotraUUIDs.DALVOTRA_SCAN_CONFIGURATION_CHAR, bytes1);
        }


        //Enter channel summary alternative channel range
        public void SetChannelScanRange(int startChannel, int endChannel)
        {
            // Opcode 0x0D followed by the two channel numbers. Each cast keeps only the low eight
            // bits, so values must stay within 0 to 255; 256 would be sent as 0.
            byte[] bytes = new byte[] { 0x0D, (byte)startChannel, (byte)endChannel};
            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE, DalvotraUUIDs.DALVOTRA_SCAN_CONFIGURATION_CHAR, bytes);
        }




        //Set the new scan configuration for the SLMPro
        public void SetNewScanConfiguration(ScanController.ScanConfiguration configuration)
        {
            //Clear Device Scan Settings
            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE, DalvotraUUIDs.DALVOTRA_SCAN_CONFIGURATION_CHAR, clearData);

            // The write order is the clear byte, then the configuration payload. The
            // ScanController is updated between the two writes.
            scanController.SetScanConfiguration(configuration);

           
            List<byte> data = new List<byte>();

            // Payload layout, 14 bytes: opcode 0x01, then start, stop and resolution as 32-bit
            // big-endian values, then a trailing 0x01. Example: a startFrequency of 470000000 is
            // 0x1C03A180 and goes out as 1C 03 A1 80.
            data.Add(0x01);
            data.Add((byte)((configuration.startFrequency >> 24) & 0xFF));
            data.Add((byte)((configuration.startFrequency >> 16) & 0xFF));
            data.Add((byte)((configuration.startFrequency >> 8) & 0xFF));
            data.Add((byte)(configuration.startFrequency & 0xFF));
            data.Add((byte)((configuration.stopFrequency >> 24) & 0xFF));
            data.Add((byte)((configuration.stopFrequency >> 16) & 0xFF));
            data.Add((byte)((configuration.stopFrequency >> 8) & 0xFF));
            data.Add((byte)(configuration.stopFrequency & 0xFF));
            data.Add((byte)((configuration.scanResolution >> 24) & 0xFF));
            data.Add((byte)((configuration.scanResolution >> 16) & 0xFF));
            data.Add((byte)((configuration.scanResolution >> 8) & 0xFF));
            data.Add((byte)(configuration.scanResolution & 0xFF));
            data.Add(0x01);

            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE, DalvotraUUIDs.DALVOTRA_SCAN_CONFIGURATION_CHAR, data.ToArray());
        }

        public void SetQuickSetting(ScanController.ScanConfiguration quickSetting)
        {
           
            // A quick setting goes through the same clear-then-configure sequence, with no extra
            // handling.
            SetNewScanConfiguration(quickSetting);


        }

        public void SetExternalPower(bool active) {
            // Opcode 0x06 followed by 1 for on or 0 for off.
            byte[] data = new byte[] { 0x06, (active) ? (byte)0x01 : (byte)0x00 };
            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE, DalvotraUUIDs.DALVOTRA_SCAN_CONFIGURATION_CHAR, data);
        }

        public void SetExternalVoltage(VoltageOption voltage)
        {
            // The enum value is the payload byte, so OFF sends 221 (0xDD), FIVE sends 0 and TWELVE
            // sends 1. Changing an enum value changes what the device receives.
            byte[] data = new byte[] { 0x07, (byte)voltage};
            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE, DalvotraUUIDs.DALVOTRA_SCAN_CONFIGURATION_CHAR, data);
        }

        public enum VoltageOption
        {
            OFF = 221,
            FIVE = 0,
            TWELVE = 1
        }

        public void SetAmpConfig(AmpOption amp, bool bypass)
        {
            // The first byte is the AmpOption value itself (0xFF, 0x08 or 0x09) rather than a
            // fixed opcode. It is followed by 1 for bypass or 0 otherwise.
            byte[] data = new byte[] { (byte)amp, (bypass) ? (byte)0x01 : (byte)0x00};
            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE, DalvotraUUIDs.DALVOTRA_SCAN_CONFIGURATION_CHAR, data);
        }

        public enum AmpOption
        {
            PASS_THROUGH = 0xFF,
            FIFTEENdB = 0x08,
            TENdB = 0x09
        }

        public void SetAuxFilter(AuxFilter auxFilter)
        {
            // Opcode 0x0A on the scan configuration characteristic. SetSleepTime also uses 0x0A
            // but writes to the configuration service, and the service is what distinguishes the
            // two.
            byte[] data = new byte[] { 0x0A, (byte)auxFilter};
            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE, DalvotraUUIDs.DALVOTRA_SCAN_CONFIGURATION_CHAR, data);
        }

        public enum AuxFilter
        {
            NO_FILTER = 255,
                FILT_612 = 0,
                FILT_698 = 1
        }

        public void SetBypassFilter(bool active)
        {
            // Inverted flag: active sends 0x00 and inactive sends 0x01, unlike the other boolean
            // setters here.
            byte[] data = new byte[] { 0x0B, (active) ? (byte)0x00 : (byte)0x01};
            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE, DalvotraUUIDs.DALVOTRA_SCAN_CONFIGURATION_CHAR, data);
        }

        public void SetInternalPower(bool active)
        {
            byte[] data = new byte[] { 0x0C, (active) ? (byte)0x01 : (byte)0x00 };
            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_SPECTRUMANALYZER_SERVICE, DalvotraUUIDs.DALVOTRA_SCAN_CONFIGURATION_CHAR, data);
        }



        public void SetSleepTime(SleepOption sleepOption)
        {
            // The second byte is the SleepOption value itself: 0x05, 0x0A or 0x0E.
            byte[] data = new byte[] { 0x0A, (byte)sleepOption };
            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_CONFIGURATION_SERVICE, DalvotraUUIDs.DALVOTRA_CONFIGURATION_CHAR, data);
        }

        public enum SleepOption
        {
            FIVE_MINUTES = 0x05,
            TEN_MINUTES = 0x0A,
            FIFTEEN_MINUTES = 0x0E

        }
        /// <summary>
        /// PowerUnits and TuningUnits have no assigned byte values, and no method in this class
        /// sends them.
        /// </summary>
        public enum PowerUnits
        {
            MILLIWATTS,
            MILLIVOLTS,
            MICROVOLTS

        }

        public enum TuningUnits
        {
            RFChannel,
            MHz

        }

        public void ReadDeviceInformation()
        {
            // Six reads issued back to back with no waiting. Each reply is matched by its
            // characteristic, so the order of arrival does not matter.
            associatedPeripheral.ReadValue(DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE, DalvotraUUIDs.DALVOTRA_MANUFACTURER_NAME_CHAR_UUID);
            associatedPeripheral.ReadValue(DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE, DalvotraUUIDs.DALVOTRA_MODEL_NUMBER_CHAR_UUID);
            associatedPeripheral.ReadValue(DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE, DalvotraUUIDs.DALVOTRA_SERIAL_NUMBER_CHAR);
            associatedPeripheral.ReadValue(DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE, DalvotraUUIDs.DALVOTRA_HARDWARE_REVISION_CHAR_UUID);
            associatedPeripheral.ReadValue(DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE, DalvotraUUIDs.DALVOTRA_FIRMWARE_REVISION_CHAR_UUID);
            associatedPeripheral.ReadValue(DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE, DalvotraUUIDs.DALVOTRA_SOFTWARE_REVISION_CHAR_UUID);
        }

        public void GetStatus()
        {
            // The 0x04 branch in ProcessNewCharacteristicData shows how a returned value is read.
            byte[] data = new byte[] { 0x04 };
            associatedPeripheral.WriteValue(DalvotraUUIDs.DALVOTRA_CONFIGURATION_SERVICE, DalvotraUUIDs.DALVOTRA_CONFIGURATION_CHAR, data);
        }

        /// <summary>
        /// A mutable struct kept in a static field. Statements such as deviceInfo.modelNumber = …
        /// change the field in place; the compiler would reject that if deviceInfo were exposed
        /// through a property.
        /// </summary>
        struct SLMProDeviceInfo
        {
            public string modelNumber;
            public string serialNumber;
            public string hardwareRevision;
            public string softwareRevision;
            public string firmwareRevision;
        }
       
    }
}
