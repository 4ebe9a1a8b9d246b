/*
 * Wraps one Bluetooth peripheral as a scanning device. Commands are short byte arrays written to
 * control characteristics, and incoming notifications pass through one handler that dispatches
 * them by service and characteristic. Information reads fill a static record and the install-data
 * objects. Scan data goes to a ScanController, whose spectrum, channel-summary and single-channel
 * events are re-raised on the UI thread through static events. The first channel-summary update
 * also sends a JSON install report, once per instance. CompletedGattDiscovery must run after
 * discovery to enable notifications and start the information reads; in OTA mode only the
 * bootloader characteristic is used.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dalvotra.Interfaces;
using System.Runtime.CompilerServices;
using Dalvotra.Models.Bluetooth;
using Dalvotra.Models.Bluetooth.Interfaces;
using Dalvotra.Models.Scan;
using Dalvotra.Models.Dalvotra.Device.SLMPro;
using Dalvotra.Models.Dalvotra.Enums;
using Dalvotra.Models.Dalvotra.Constants;
using System.Threading;
using Newtonsoft.Json;
using System.Linq;
using Dalvotra.APIs.Models;
using Dalvotra.Models.TowerData;
using System.Text.RegularExpressions;
using System.Security;

namespace Dalvotra.Models.Dalvotra.Device.SmartWave
{
    /// <summary>
    /// Implements both the bootloader and device interfaces. Most state is per instance, but the
    /// device info, the scan switch and the data and boost events are static and shared by every
    /// instance.
    /// </summary>
    public class SmartWave :IOTABootloadable, IDalvotraDevice
    {
        //Install Data
        SmartWaveDataObject smartWaveDataObject;
        /// <summary>
        /// Compact form of the install data, with short property names, that is serialized and sent
        /// to the server; it is rebuilt from smartWaveDataObject on each summary update.
        /// </summary>
        DDSmartWaveDataObject ddSmartWaveDataObject;

        /// <summary>
        /// Each value is the raw byte sent after command 0x07 by SetExternalVoltage.
        /// </summary>
        public enum VoltageOption
        {
            OFF = 0xDD,
            FIVE = 0x00,
            TWELVE = 0x01,
        };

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

        /// <summary>
        /// The numeric value doubles as the command byte in SetAmpConfig, so changing a value
        /// changes what is written to the device.
        /// </summary>
        public enum AmpOption
        {
            PASS_THROUGH = 0xFF,
            TENdB = 0x09,
            FIFTEENdB = 0x08,
        }

        /// <summary>
        /// The value is sent as the byte after command 0x0A in SetAuxFilter.
        /// </summary>
        public enum AuxFilter
        {
            NO_FILTER = 0xFF,
            FILT_612 = 0x00,
            FILT_698 = 0x01
        }

        /// <summary>
        /// The value is cast to a byte and sent after command 0x0A on the short service by
        /// SetSleepTime.
        /// </summary>
        public enum SleepOption
        {
            FIVE_MINUTES = 5,
            TEN_MINUTES = 10,
            FIFTEEN_MINUTES = 14
        }

        /// <summary>
        /// Holds the raw ASCII strings read from the information service, including any NUL bytes
        /// present in the data.
        /// </summary>
        private struct SLMProDeviceInfo
        {
            //SLM Pro Info
            public string modelNumber;
            public string serialNumber;
            public string hardwareRevision;
            public string softwareRevision;
            public string firmwareRevision;
        };

        /// <summary>
        /// Raised with the raw payload of each notification from the OTA command characteristic.
        /// </summary>
        public event RecievedBootloaderMessage OnRecievedBootloaderMessage;
        /// <summary>
        /// Single-bit masks numbered from the most significant bit: one is 0x80 and eight is 0x01,
        /// the same order SetChannelsToDetect uses for channels within a byte.
        /// </summary>
        public const byte eight = 0x0001;
        public const byte seven = 0x0002;
        public const byte six = 0x0004;
        public const byte five = 0x0008;
        public const byte four = 0x0010;
        public const byte three = 0x0020;
        public const byte two = 0x0040;
        public const byte one = 0x0080;
        /// <summary>
        /// Raised only the first time CompletedGattDiscovery runs on this instance.
        /// </summary>
        public SetupComplete OnSetupComplete;
        /// <summary>
        /// Guards the install-data upload so it happens at most once per instance.
        /// </summary>
        bool smartWaveDataSent = false;
        public bool hasBoostFeature = false;
        /// <summary>
        /// Static, so subscribers hear boost status from any instance; it is raised for every
        /// status notification on the short service.
        /// </summary>
        public static event OnUpdateBoostStatus UpdatedBoostStatus;
        /// <summary>
        /// Static: every instance shares one record, and each constructor call replaces it with an
        /// empty one, so creating a new instance clears the values read for an earlier one.
        /// </summary>
        private static SLMProDeviceInfo deviceInfo;
        public static event UpdatedSpectralData OnUpdatedSpectralData;
        public static event UpdatedChannelSummaryData OnUpdatedChannelSummaryData;
        public static event UpdatedSingleChannelData OnUpdatedSingelChannelData;
        /// <summary>
        /// Static: disabling scan on one instance stops notification processing in every instance.
        /// </summary>
        public static bool scanEnabled = true;
        /// <summary>
        /// All reads, writes and notification subscriptions go through this peripheral.
        /// </summary>
        private Peripheral associatedPeripheral;
        bool setupComplete = false;
        /// <summary>
        /// Receives raw scan data from the notification handler; its events are re-raised
        /// statically in SetupHandlers.
        /// </summary>
        ScanController scanController;

        public DalvotraDevice Type
        {
            get { return DalvotraDevice.SmartWave; }
        }

        public string displayName ="Display Name";
        public bool boostEnabled = true;
        public string MacAddress { get; set; } = "";
        public string thumbnail { get; set; } = "N/A";
        public string DeviceID { get; set; } = "";
        public string Name { get; set; } = "";

        /// <summary>
        /// A lone 0x00 written to the long-service control characteristic, used to stop scanning
        /// and before a new configuration is sent.
        /// </summary>
        byte[] clearData = { 0x00 };

        /// <summary>
        /// Resets the shared static device info, then hooks the peripheral and scan-controller
        /// events; the constructor itself sends nothing to the device.
        /// </summary>
        public SmartWave(Peripheral associatedPeripheral, string deviceID)
        {
            this.associatedPeripheral = associatedPeripheral;
            DeviceID = deviceID;
            deviceInfo = new SLMProDeviceInfo();
            scanController = new ScanController();
            SetupHandlers();

            smartWaveDataObject = new SmartWaveDataObject();
            ddSmartWaveDataObject = new DDSmartWaveDataObject();
        }

        /// <summary>
        /// Returns the raw ASCII string, or null before the model-number value has been stored.
        /// </summary>
        public string GetModelNumber()
        {
            Console.WriteLine("Retrieve model number " + deviceInfo.modelNumber);
            return deviceInfo.modelNumber;
        }

        /// <summary>
        /// True when secure storage has a key equal to the raw serial number, so it depends on the
        /// serial having been read; the raw serial keeps any NUL bytes, so the stored key must
        /// match that form exactly.
        /// </summary>
        public bool GetBoostFeature()
        {
            bool hasSl34300 = Plugin.SecureStorage.CrossSecureStorage.Current.HasKey(  GetSerialNumber());

            if (hasSl34300)
            {
                return true;
            }
            return false;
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
        /// Both toggles set the static flag, so they affect every instance; while it is off, all
        /// incoming notifications are ignored, including OTA and boost status.
        /// </summary>
        public void EnableScan()
        {
            scanEnabled = true;
        }

        public void DisableScan()
        {
            scanEnabled = false;
        }

        /// <summary>
        /// Adds to a static event, so each call adds another subscription; a handler added twice
        /// runs twice, and nothing here removes it.
        /// </summary>
        public void SetSpectrumHandler(UpdatedSpectralData updatedSpectralData)
        {
            OnUpdatedSpectralData += updatedSpectralData;
            Console.WriteLine(string.Format("Handler Set {0}", updatedSpectralData));
        }

        void SetupHandlers()
        {
            // UUIDs are upper-cased because ProcessNewCharacteristicData compares them with the
            // upper-case literals in its switch using exact string equality.
            associatedPeripheral.OnNewCharacteristicValue += (string peripheralID, string serviceUuid, string characteristicUuid, byte[] data) => {
                Console.WriteLine("SLMPro: New Characteristic Data");

                if (scanEnabled)
                {
                    ProcessNewCharacteristicData(serviceUuid.ToUpper(), characteristicUuid.ToUpper(), data);
                }
            };

            // Spectrum updates are always posted to the UI thread, and the end flag is not passed
            // on.
            scanController.OnUpdatedSpectrumData += (List<ScanController.SpectrumScanDataPoint> spectralDataUpdate, bool end) =>
            {
                Console.WriteLine(string.Format("New Spectral Data at view model at SLMPro {0}", spectralDataUpdate.Count));

                Console.WriteLine("Call Handler");
    
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        OnUpdatedSpectralData?.Invoke(spectralDataUpdate);
                    });


   
            };

            // On each summary update, refreshes the install data, sends it if not yet sent, then
            // forwards the update to the UI thread.
            scanController.OnUpdatedChannelSummaryData += (List<ScanController.ChannelDataEntry> summaryChannelUpdate) =>
            {
                // When the phone has no last known location, fixed text is used instead, so the
                // coordinates are strings either way.
                var phoneLocation = App.towerDataManager.locationManager.lastKnownLocation;
                if (phoneLocation != null)
                {
                    
                    smartWaveDataObject.Latitude = phoneLocation.Latitude.ToString();
                    smartWaveDataObject.Longitude = phoneLocation.Longitude.ToString();
                }
                else
                {

                    
                     smartWaveDataObject.Latitude = "Phone location N/A";
                     smartWaveDataObject.Longitude = "Phone location N/A";

                }
                smartWaveDataObject.channels = summaryChannelUpdate;
                // Serial and firmware come from the information-service reads; if those have not
                // arrived yet, the report carries whatever these fields hold at this point.
                ddSmartWaveDataObject.FV = smartWaveDataObject.FirwareVersion;
                ddSmartWaveDataObject.SN = smartWaveDataObject.SerialNumber;
                ddSmartWaveDataObject.Lat = smartWaveDataObject.Latitude;
                ddSmartWaveDataObject.Long = smartWaveDataObject.Longitude;
                // Each channel entry is reduced to its channel and power under short names for the
                // compact report.
                List<ScanController.DDChannelDataEntry> chnlList = new List<ScanController.DDChannelDataEntry>();

                foreach (ScanController.ChannelDataEntry channelData in smartWaveDataObject.channels)
                {
                    ScanController.DDChannelDataEntry someChannel = new ScanController.DDChannelDataEntry() { Chnl = channelData.channel, Pow = channelData.power };
                    chnlList.Add(someChannel);
                }

                ddSmartWaveDataObject.Chnls = chnlList;
                // Towers are copied from the tower manager's local list as it stands when this
                // update arrives.
                List<DDTower> twrsList = new List<DDTower>();
                foreach(Tower tower in App.towerDataManager.localTowerData )
                {
                    DDTower someTower = new DDTower() { band = tower.band, CS = tower.callsign, dist = tower.distance, Chnl = tower.channel, Lat = tower.latitude,Long = tower.longitude,NW = tower.network, rfChnl = tower.rfchannel };
                    twrsList.Add(someTower);
                }
                ddSmartWaveDataObject.Twrs = twrsList;

                // The flag is set before serializing and sending, so a send that throws is not
                // attempted again by this instance.
                if (!smartWaveDataSent)
                {
                    smartWaveDataSent = true;
                    var dataToSend = JsonConvert.SerializeObject(ddSmartWaveDataObject);
                    IGetDalvotraServerInformation dalvotraServer = Xamarin.Forms.DependencyService.Get<IGetDalvotraServerInformation>();
                    dalvotraServer.SendInstallData(dataToSend, ddSmartWaveDataObject.SN);
                }

              



                Console.WriteLine("SLMPro: New Summary Channel Update");
                // The outer check only skips posting when no one is subscribed; the invoke inside
                // re-checks because subscribers can change before the UI thread runs it.
                if (OnUpdatedChannelSummaryData != null)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        OnUpdatedChannelSummaryData?.Invoke(summaryChannelUpdate);
                    });
                }
            };

            // Forwards single-channel updates to the UI thread, and only when a subscriber exists.
            scanController.OnUpdatedSingelChannelData += (ScanController.ChannelDataEntry singleChannelUpdate) =>
            {
                if (OnUpdatedSingelChannelData != null)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        OnUpdatedSingelChannelData?.Invoke(singleChannelUpdate);
                    });
                }
            };
        }

      

        /// <summary>
        /// Handles one incoming value: information-service values first, then scan, status and OTA
        /// traffic, chosen by service and characteristic.
        /// </summary>
        void ProcessNewCharacteristicData(string serviceUuid, string characteristicUuid, byte[] data)
        {

            if (!scanEnabled)
            {
                return;
            }


            Console.WriteLine("NewChar value for " +serviceUuid);

            if (serviceUuid == DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE && data != null)
            {
                if (characteristicUuid == DalvotraUUIDs.DALVOTRA_MODEL_NUMBER_CHAR_UUID)
                {
                    try
                    {

                        deviceInfo.modelNumber = Encoding.ASCII.GetString(data);
                        Console.WriteLine("Saved Model Number = " + deviceInfo.modelNumber);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Bad char data");
                    }

                }
                else if (characteristicUuid == DalvotraUUIDs.DALVOTRA_SERIAL_NUMBER_CHAR)
                {
                    try
                    {
                        Console.WriteLine("Serial Number: " + Encoding.ASCII.GetString(data));
                        deviceInfo.serialNumber = Encoding.ASCII.GetString(data);
                        // The install-data copy has NULs removed, is trimmed and is upper-cased;
                        // deviceInfo keeps the raw form that GetBoostFeature uses as a storage
                        // key.
                        smartWaveDataObject.SerialNumber = deviceInfo.serialNumber.Replace("\0", string.Empty).Trim().ToUpper();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Bad char data");
                    }


                }
                else if (characteristicUuid == DalvotraUUIDs.DALVOTRA_HARDWARE_REVISION_CHAR_UUID)
                {
                    try
                    {
                        Console.WriteLine("Hardware Revision: " + Encoding.ASCII.GetString(data));
                        deviceInfo.hardwareRevision = Encoding.ASCII.GetString(data);

                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Bad char data");
                    }

                }
                else if (characteristicUuid == DalvotraUUIDs.DALVOTRA_SOFTWARE_REVISION_CHAR_UUID)
                {
                    try
                    {
                        Console.WriteLine("Software Revision: " + Encoding.ASCII.GetString(data));
                        deviceInfo.softwareRevision = Encoding.ASCII.GetString(data);
                        // The software revision, not the firmware revision, feeds the install
                        // data's firmware field.
                        smartWaveDataObject.FirwareVersion = deviceInfo.softwareRevision;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Bad char data");
                    }

                }
                else if (characteristicUuid == DalvotraUUIDs.DALVOTRA_FIRMWARE_REVISION_CHAR_UUID)
                {
                    try
                    {
                        Console.WriteLine("Firmware Revision: " + Encoding.ASCII.GetString(data));
                        deviceInfo.firmwareRevision = Encoding.ASCII.GetString(data);

                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Bad char data");
                    }
                }
            }



            switch (serviceUuid)
            {
                case "00007AF0-0000-1000-8000-00805F9B34FB"://long service
                  
                   
                    switch (characteristicUuid)
                    {
                        case "0000F5B7-0000-1000-8000-00805F9B34FB":
                            break;
                        case "0000BC7B-0000-1000-8000-00805F9B34FB":
                            // Scan data goes straight to the ScanController, whose events are
                            // handled in SetupHandlers.
                            scanController.ProcesssNewScanData(data);

                            break;
                        case "F26FFCD9-501A-4564-B4BB-32892DF2E639":
                            break;
                    }
                    break;
                case "539E1F0A-06A6-427A-9168-65ABCE80385B": //short service
                    
                    switch (characteristicUuid)
                    {
                        case "0000F5B7-0000-1000-8000-00805F9B34FB":
                           
                            // Byte 4 of the status payload carries the boost state, so the payload
                            // needs at least five bytes. 0x01 means off and 0x00 means on; any
                            // other value keeps the current flag, but the event still fires.
                            if (data[4] == 0x01)
                            {
                                boostEnabled = false;
                            }
                            else if (data[4] == 0x00)
                            {
                                boostEnabled = true;
                            }

                            UpdatedBoostStatus?.Invoke(boostEnabled);
                            break;
                    }
                    break;
                case "00060000-F8CE-11E4-ABF4-0002A5D5C51B": //OTA service
                    
                    switch (characteristicUuid)
                    {
                        case "00060001-F8CE-11E4-ABF4-0002A5D5C51B": // OTA Command characteristic
                            // Bootloader replies are passed on unparsed to whoever handles the OTA
                            // exchange.
                            OnRecievedBootloaderMessage?.Invoke(data);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Removes every character outside 0x00–0x7F; for example "Abéc" becomes "Abc". Null or
        /// empty input gives an empty string.
        /// </summary>
        string StripUnicodeCharactersFromString(string inputValue)
        {
            if (string.IsNullOrEmpty(inputValue))
                return string.Empty;
            else
                return Regex.Replace(inputValue, @"[^\u0000-\u007F]", string.Empty);
        }

        /// <summary>
        /// Called after service discovery. In OTA mode only the bootloader command characteristic
        /// is subscribed; otherwise the scan-data and status characteristics are subscribed.
        /// </summary>
        public void CompletedGattDiscovery(bool otaMode)
        {
            Console.WriteLine("Rayzar: Completed Gatt Discovery");
            if (otaMode)
            {
                associatedPeripheral.EnableNotifications("00060000-F8CE-11E4-ABF4-0002A5D5C51B", "00060001-F8CE-11E4-ABF4-0002A5D5C51B");
            }
            else
            {
                associatedPeripheral.EnableNotifications("00007AF0-0000-1000-8000-00805F9B34FB", "0000BC7B-0000-1000-8000-00805F9B34FB");
                associatedPeripheral.EnableNotifications("539E1F0A-06A6-427A-9168-65ABCE80385B", "0000F5B7-0000-1000-8000-00805F9B34FB");
            }

            var configuration = new ScanController.ScanConfiguration();
            configuration.startFrequency = 50000000;
            configuration.stopFrequency = 820500000;
            configuration.scanResolution = 6000000;

            // The flag makes OnSetupComplete fire once per instance even if discovery completes
            // again.
            if (!setupComplete)
            {
                Console.WriteLine("SLMPro:  On setup complete");
                OnSetupComplete?.Invoke();
                setupComplete = true;
            }

            if (!otaMode)
            {
                // Blocks the calling thread for one second before the information reads; in OTA
                // mode no reads are made.
                Thread.Sleep(1000);
                ReadDeviceInformation();
            }
        }

        public void InitiatOtaMode()
        {
            Console.WriteLine("Prepare for OTA");
            // The device manager is told first, then 0x02 is written to the short-service control
            // characteristic.
            App.deviceManager.BeginOTAFor(this);
            associatedPeripheral.WriteValue("539E1F0A-06A6-427A-9168-65ABCE80385B", "0000F5B7-0000-1000-8000-00805F9B34FB", new byte[] { 0x02 });
        }

        public void SendBootloaderMessage(byte[] message)
        {
            // Writes the message unchanged to the OTA command characteristic; replies arrive
            // through OnRecievedBootloaderMessage.
            associatedPeripheral.WriteValue("00060000-F8CE-11E4-ABF4-0002A5D5C51B", "00060001-F8CE-11E4-ABF4-0002A5D5C51B", message);
        }

        public void Disconnect()
        {
            associatedPeripheral.Disconnect();
        }
        public void SetScanMode(ScanController.ScanMode scanMode)
        {
            // Disabled writes the clear byte to the device without changing the ScanController's
            // mode; the other modes are passed to the ScanController, and unknown values do
            // nothing.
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
                    associatedPeripheral.WriteValue("00007AF0-0000-1000-8000-00805F9B34FB", "0000F5B7-0000-1000-8000-00805F9B34FB", clearData);
                    //Turn off all scanning
                    break;
                default:
                    break;
            }
           
        }
        /// <summary>
        /// Returns keys 0 through 52 inclusive, which is 53 entries, each with value 1.
        /// </summary>
        Dictionary<int, int> AllChannels()
        {
            Dictionary<int, int> results = new Dictionary<int, int>();
            for (int i = 0; i <= 52; i++)
            {
                results[i] = 1;

            }

            return results;
        }

        /// <summary>
        /// Encodes the keys present as a channel bitmap, ignoring the values. Channels 2 to 51 map
        /// to seven bytes of eight channels each, with the last byte using only two bits. The
        /// lowest channel of each byte is in the top bit. Keys outside 2–51 have no effect.
        /// </summary>
        public void SetChannelsToDetect(Dictionary<int, int> channelList)
        {
            // Bit masks from most to least significant, indexed by the channel's offset within its
            // byte.
            List<byte> powers = new List<byte>();
            powers.Add(0x80);
            powers.Add(0x40);
            powers.Add(0x20);
            powers.Add(0x10);
            powers.Add(0x08);
            powers.Add(0x04);
            powers.Add(0x02);
            powers.Add(0x01);
            byte[] powerBytes = powers.ToArray();

            byte r1 = 0;
            // Example: keys 2, 3 and 10 give r1 = 0x80 | 0x40 = 0xC0 and r2 = 0x80.
            for (int chan = 2; chan < 10; chan++)
            {
                if (channelList.ContainsKey(chan))
                {
                    r1 |= powerBytes[chan - 2];
                }

            }
            byte r2 = 0;
            for (int chan = 10; chan < 18; chan++)
            {
                if (channelList.ContainsKey(chan))
                {
                    r2 |= powerBytes[chan - 10];
                }

            }

            byte r3 = 0;
            for (int chan = 18; chan < 26; chan++)
            {
                if (channelList.ContainsKey(chan))
                {
                    r3 |= powerBytes[chan - 18];
                }

            }

            byte r4 = 0;
            for (int chan = 26; chan < 34; chan++)
            {
                if (channelList.ContainsKey(chan))
                {
                    r4 |= powerBytes[chan - 26];
                }

            }

            byte r5 = 0;
            for (int chan = 34; chan < 42; chan++)
            {
                if (channelList.ContainsKey(chan))
                {
                    r5 |= powerBytes[chan - 34];
                }

            }

            byte r6 = 0;
            for (int chan = 42; chan < 50; chan++)
            {
                if (channelList.ContainsKey(chan))
                {
                    r6 |= powerBytes[chan - 42];
                }

            }

            byte r7 = 0;
            // Only channels 50 and 51 fall in this byte, as 0x80 and 0x40.
            for (int chan = 50; chan < 52; chan++)
            {
                if (channelList.ContainsKey(chan))
                {
                    r7 |= powerBytes[chan - 50];
                }

            }

            Console.WriteLine(String.Format("Channel Bytes: {0}, {1}, {2}, {3}, {4}, {5}, {6}", r1, r2, r3, r4, r5, r6, r7));


            // Command 0x0E followed by the seven bitmap bytes, eight bytes in all.
            byte[] data = { 0x0E, r1,r2,r3,r4,r5,r6,r7 };
            associatedPeripheral.WriteValue("00007AF0-0000-1000-8000-00805F9B34FB", "0000F5B7-0000-1000-8000-00805F9B34FB", data);
        }

        public void SetChannelScanRange(int startChannel, int endChannel)
        {
            // Command 0x02 with the start and end channels; each is cast to a byte, so only the
            // low eight bits are sent, for example 300 becomes 44.
            byte[] data = { 0x02, (byte)startChannel, (byte)endChannel };
            associatedPeripheral.WriteValue("00007AF0-0000-1000-8000-00805F9B34FB", "0000F5B7-0000-1000-8000-00805F9B34FB", data);

        }

        public void SetNewScanConfiguration(ScanController.ScanConfiguration configuration)
        {
            // Stops the current scan and updates the ScanController's configuration before the new
            // packet is sent.
            associatedPeripheral.WriteValue("00007AF0-0000-1000-8000-00805F9B34FB", "0000F5B7-0000-1000-8000-00805F9B34FB", clearData);
            scanController.SetScanConfiguration(configuration);
            List<byte> bytesToWrite = new List<byte>();
            // Packet: 0x01, then start, stop and resolution as four big-endian bytes each, then a
            // trailing 0x01, for 14 bytes in all. Example: a start of 50,000,000 is 0x02FAF080,
            // sent as 02 FA F0 80.
            bytesToWrite.Add(0x01);
            bytesToWrite.Add((byte)((int)(configuration.startFrequency) >> 24));
            bytesToWrite.Add((byte)((int)(configuration.startFrequency) >> 16));
            bytesToWrite.Add((byte)((int)(configuration.startFrequency) >> 8));
            bytesToWrite.Add((byte)(configuration.startFrequency));
            bytesToWrite.Add((byte)((int)(configuration.stopFrequency) >> 24));
            bytesToWrite.Add((byte)((int)(configuration.stopFrequency) >> 16));
            bytesToWrite.Add((byte)((int)(configuration.stopFrequency) >> 8));
            bytesToWrite.Add((byte)(configuration.stopFrequency));
            bytesToWrite.Add((byte)((int)(configuration.scanResolution) >> 24));
            bytesToWrite.Add((byte)((int)(configuration.scanResolution) >> 16));
            bytesToWrite.Add((byte)((int)(configuration.scanResolution) >> 8));
            bytesToWrite.Add((byte)(configuration.scanResolution));
            bytesToWrite.Add(0x01);
            associatedPeripheral.WriteValue("00007AF0-0000-1000-8000-00805F9B34FB", "0000F5B7-0000-1000-8000-00805F9B34FB", bytesToWrite.ToArray());
        }

        public void SetQuickSetting(ScanController.ScanConfiguration quickSetting)
        {
            // Quick settings go through the same clear-then-configure path.
            SetNewScanConfiguration(quickSetting);
        }

        public void SetExternalPower(bool active)
        {
            // Command 0x06 with 0x01 for on and 0x00 for off.
            byte[] data = { 0x06, (byte)(active ? 0x01 : 0x00) };
            associatedPeripheral.WriteValue("00007AF0-0000-1000-8000-00805F9B34FB", "0000F5B7-0000-1000-8000-00805F9B34FB", data);
        }

        //0 = 5V, 1 = 12V, 0xDD = off
        public void SetExternalVoltage(VoltageOption voltage)
        {
            byte[] data = { 0x07, (byte)voltage };
            associatedPeripheral.WriteValue("00007AF0-0000-1000-8000-00805F9B34FB", "0000F5B7-0000-1000-8000-00805F9B34FB", data);
        }

        public void SetAmpConfig(AmpOption amp, bool bypass)
        {
            // The amp option's own value is the command byte, followed by 0x01 when bypass is
            // requested and 0x00 otherwise.
            byte[] data = { (byte)amp, (byte)(bypass ? 0x01 : 0x00) };
            associatedPeripheral.WriteValue("00007AF0-0000-1000-8000-00805F9B34FB", "0000F5B7-0000-1000-8000-00805F9B34FB", data);
        }

        /// <summary>
        /// Uses the 15 dB stage and bypasses the 10 dB stage. The local flag is set before the
        /// writes and can be overwritten by the next status notification.
        /// </summary>
        public void EnableBoost()
        {
            boostEnabled = true;
            SetAmpConfig(AmpOption.FIFTEENdB, false);
            SetAmpConfig(AmpOption.TENdB, true);
        }

        /// <summary>
        /// Bypasses both amp stages.
        /// </summary>
        public void DisableBoost()
        {
            boostEnabled = false;
            SetAmpConfig(AmpOption.FIFTEENdB, true);
            SetAmpConfig(AmpOption.TENdB, true);
        }

        public void SetAuxFilter(AuxFilter auxFilter)
        {
            byte[] data = { 0x0A, (byte)auxFilter };
            associatedPeripheral.WriteValue("00007AF0-0000-1000-8000-00805F9B34FB", "0000F5B7-0000-1000-8000-00805F9B34FB", data);
        }

        public void SetBypassFilter(bool active)
        {
            // Inverted compared with the other switches: active sends 0x00 and inactive sends
            // 0x01.
            byte[] data = { 0x0B, (byte)(active ? 0x00 : 0x01) };
            associatedPeripheral.WriteValue("00007AF0-0000-1000-8000-00805F9B34FB", "0000F5B7-0000-1000-8000-00805F9B34FB", data);
        }

        public void SetInternalPower(bool active)
        {
            // Command 0x0C with 0x01 for on and 0x00 for off.
            byte[] data = { 0x0C, (byte)(active ? 0x01 : 0x00) };
            associatedPeripheral.WriteValue("00007AF0-0000-1000-8000-00805F9B34FB", "0000F5B7-0000-1000-8000-00805F9B34FB", data);
        }

        public void SetSleepTime(SleepOption sleepOption)
        {
            // Uses opcode 0x0A like SetAuxFilter, but writes it to the short service rather than
            // the long one.
            byte[] data = { 0x0A, (byte)sleepOption };
            associatedPeripheral.WriteValue("539E1F0A-06A6-427A-9168-65ABCE80385B", "0000F5B7-0000-1000-8000-00805F9B34FB", data);
        }

        public void ReadDeviceInformation()
        {
            // ProcessNewCharacteristicData has branches for model, serial and the three revisions,
            // but none for the manufacturer name.
            associatedPeripheral.ReadValue(DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE, DalvotraUUIDs.DALVOTRA_MANUFACTURER_NAME_CHAR_UUID);
            associatedPeripheral.ReadValue(DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE, DalvotraUUIDs.DALVOTRA_MODEL_NUMBER_CHAR_UUID);
            associatedPeripheral.ReadValue(DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE, DalvotraUUIDs.DALVOTRA_SERIAL_NUMBER_CHAR);
            associatedPeripheral.ReadValue(DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE, DalvotraUUIDs.DALVOTRA_HARDWARE_REVISION_CHAR_UUID);
            associatedPeripheral.ReadValue(DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE, DalvotraUUIDs.DALVOTRA_FIRMWARE_REVISION_CHAR_UUID);
            associatedPeripheral.ReadValue(DalvotraUUIDs.DALVOTRA_INFORMATION_SERVICE, DalvotraUUIDs.DALVOTRA_SOFTWARE_REVISION_CHAR_UUID);
        }
        public void GetStatus()
        {
            // Command 0x04 on the short-service control characteristic; the boost state is parsed
            // from notifications on that same characteristic in ProcessNewCharacteristicData.
            byte[] data = { 0x04 };
            associatedPeripheral.WriteValue("539E1F0A-06A6-427A-9168-65ABCE80385B", "0000F5B7-0000-1000-8000-00805F9B34FB", data);
           
        }
    }

}
