/*
 * Drives one Traveler device over Bluetooth LE GATT. App requests become reads and writes of fixed
 * service and characteristic UUIDs, and incoming characteristic values are decoded into cached
 * fields, events, one-shot callbacks and static fields of several pages. The constructor routes
 * every value the peripheral reports into ProcessNewCharacteristicData. CompletedGattDiscovery
 * then enables notifications and reads the ODU info characteristic, and that reply marks setup
 * complete and asks for the IDU information. Requests that wait for a reply store a callback and
 * start a Xamarin.Forms timer of 15 or 30 seconds, which reports failure if the matching finished
 * flag is still false. Multi-byte integers go both ways in big-endian order through the private
 * byte helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Permissions;
using Dalvotra.Models.Bluetooth;
using Dalvotra.Models.Bluetooth.Interfaces;
using Dalvotra.Models.Dalvotra.Constants;
using Dalvotra.Models.Dalvotra.Enums;
using Dalvotra.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Location = Xamarin.Essentials.Location;

namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    /// <summary>
    /// Each instance wraps one peripheral, and every command goes through associatedPeripheral.
    /// Replies come back later through ProcessNewCharacteristicData, so most public methods return
    /// true at once without knowing whether the device acted on the write.
    /// </summary>
    public class Traveler : IDalvotraDevice
    {
        /// <summary>
        /// Result handed to GetNetworkState callbacks and to OnUpdateNetworkStatus. A timed-out
        /// check is also reported as Disconnected with an empty SSID, so a receiver cannot tell a
        /// timeout from a real disconnect by this value alone.
        /// </summary>
        public enum NetworkState
        {
            Connected,
            Disconnected
        }

        /// <summary>
        /// Strings from the device information service, each decoded as ASCII in
        /// ProcessNewCharacteristicData. A field stays null until its characteristic value arrives,
        /// so the matching Get accessor can return null.
        /// </summary>
        private struct TravelerDeviceInfo
        {
            public string modelNumber;
            public string serialNumber;
            public string hardwareRevision;
            public string softwareRevision;
            public string firmwareRevision;
        }

        /// <summary>
        /// One-shot callback for a single GetNetworkState call. It is nulled after the first
        /// report, either the status reply or the 15-second timeout, so the caller hears from only
        /// one of them. A later GetNetworkState or GetFirmwareRevision call replaces a callback
        /// that is still pending.
        /// </summary>
        private Func<Traveler.NetworkState, string, bool> _NetworkStateCallback;
        /// <summary>
        /// Set by UpdateODUInformation and called with true when ODU info arrives, or with false by
        /// CheckForODUInfo after 15 seconds. It is nulled after either call so it runs at most once
        /// per request.
        /// </summary>
        private Func<bool,bool> _oduInfoUpdateCompleteHandler;
        /// <summary>
        /// Set by GetOTAJobName and called with the ASCII job name on each job-name reply. It is
        /// not cleared afterwards, so every later reply on that characteristic calls it again.
        /// </summary>
        private Func<string,bool> _otaJobNameHandler;
        /// <summary>
        /// Members are assigned one at a time as tagged IDU info notifications arrive. Each tag
        /// byte selects which member receives the string.
        /// </summary>
        public IDUInformation iduInformation;
        /// <summary>
        /// Both state fields are updated only by the IDU firmware progress notification and are
        /// read back together through currentFirmwareState. Before any report they hold their enum
        /// defaults.
        /// </summary>
        private OTAState _otaState;
        private FirmwareImageState _imageState;
        private Func<bool> setupCompleteHandler;
        /// <summary>
        /// Set to true when an OTA state code of 2 arrives. No line in this class sets it back to
        /// false, so it stays true for the life of the instance.
        /// </summary>
        private bool firmwareUpdateAvailable = false;
        /// <summary>
        /// Mirrors the latest ODU firmware notification: true when its version status word is 0,
        /// false for any other value.
        /// </summary>
        private bool oduFirmwareVersionMismatch = false;
        /// <summary>
        /// Ensures the OTA job name is requested only on the first ACTIVE report, even though
        /// ACTIVE reports keep arriving during an update.
        /// </summary>
        private bool jobStatusRecieved = false;
        public string MacAddress { get; set; } = "";
        public string thumbnail { get; set; } = "N/A";
        /// <summary>
        /// Cleared by StartWiFiScan and set by the scan-done notification. CheckForIncompleteScan
        /// reads it to decide whether the scan timed out.
        /// </summary>
        private bool scanFinished { get; set; }
        /// <summary>
        /// Cleared by GetNetworkState and set by the network-state reply.
        /// CheckForIncompleteNetworkStatus reads it after 15 seconds.
        /// </summary>
        private bool networkCheckFinished { get; set; }
        /// <summary>
        /// Cleared by UpdateODUInformation and GetOTAJobName, and set when the ODU info reply has
        /// been fully decoded. CheckForODUInfo reads it to choose between doing nothing and
        /// reporting failure.
        /// </summary>
        private bool oduInfoRetrieved { get; set; }
        public string displayName = "Display Name";
        public bool boostEnabled = true;
        public Xamarin.Essentials.Location travLocation;
        /// <summary>
        /// Accumulates scan results keyed by SSID text. This class never clears it, so entries from
        /// earlier scans stay and are handed out again with later scan results.
        /// </summary>
        public ObservableCollection<WiFiScanRecord> ssidResults = new ObservableCollection<WiFiScanRecord>();
        /// <summary>
        /// These three strings are overwritten by HandleOTAJobName: the raw job name and the IDU
        /// and ODU versions taken from it, or "Unknown".
        /// </summary>
        public string jobAWSName = "N/A";
        public string jobIDU = "N/A";
        public string jobODU= "N/A";
        public DalvotraDevice Type => DalvotraDevice.Traveler;
        
        public string DeviceID { get; set; } = "";
        public string Name { get; set; } = "";

        /// <summary>
        /// Static, so every Traveler instance shares one copy. The constructor replaces it with an
        /// empty struct, which erases values gathered by any Traveler created earlier.
        /// </summary>
        private static TravelerDeviceInfo deviceInfo;
        private Peripheral associatedPeripheral;
        
        /// <summary>
        /// Static, so subscribers receive scan results from any instance. It is raised both when
        /// the device reports the scan done and when the 30-second timeout fires first.
        /// </summary>
        public static event ScanCompleted OnScanCompleted;
        public event NetworkStatusUpdated OnNetworkStatusUpdated;
        public event UpdateStatus OnUpdateStatus;
        public event UpdateCurrentAngles OnUpdateCurrentAngles;
        public event UpdateIDUStatus OnUpdateIDUStatus;
        public event UpdateNetworkStatus OnUpdateNetworkStatus;
        public event IDUUpdateAvailable OnIDUUpdateAvailable;
        public event FirmwareDownloadProgress OnFirmwareODUUpdateProgessChanged;
        public event FirmwareUpdateProgresss OnFirmwareIDUUpdateProgressChanged;

        /// <summary>
        /// Becomes true on the first ODU info reply and is never cleared. This lets
        /// OnSetupCompleted call a late-registered handler at once.
        /// </summary>
        private bool setupComplete;


        /// <summary>
        /// If setup has already finished, the handler runs immediately; otherwise it is stored and
        /// run when the first ODU info reply arrives. A new call replaces the stored handler, and
        /// the handler's return value is ignored.
        /// </summary>
        public void OnSetupCompleted(Func<bool> setupCompleteHandler)
        {
            this.setupCompleteHandler = setupCompleteHandler;
            if (setupComplete)
            {
                this.setupCompleteHandler?.Invoke();
            }
        }

        /// <summary>
        /// Subscribes to the peripheral's value events but sends nothing. Traffic starts when
        /// CompletedGattDiscovery enables notifications and issues the first read.
        /// </summary>
        public Traveler(Peripheral associatedPeripheral, string deviceID)
        {
            this.associatedPeripheral = associatedPeripheral;
            this.DeviceID = deviceID;
            deviceInfo = new TravelerDeviceInfo();
            this.SetupHandlers();
        }

        /// <summary>
        /// Returns the states last decoded from the IDU firmware progress characteristic. A code
        /// with no matching case leaves the earlier value, so the result can be older than the
        /// newest notification.
        /// </summary>
        public (FirmwareImageState, OTAState) currentFirmwareState()
        {
            return (_imageState, _otaState);
        }

        public bool isFirmwareUpdateAvailable()
        {
            return firmwareUpdateAvailable;
        }

        public bool isODUFirmwareUpdateAvailable()
        {
            return oduFirmwareVersionMismatch;
        }
        
        /// <summary>
        /// Reads the ODU info characteristic. The reply is handled in the ODU info case, which sets
        /// oduInfoRetrieved and calls the handler with true. The 15-second timer calls
        /// CheckForODUInfo, which reports false if no reply has come.
        /// </summary>
        public void UpdateODUInformation(Func<bool,bool> oduInfoUpdateCompleteHandler)
        {
            oduInfoRetrieved = false;
            _oduInfoUpdateCompleteHandler = oduInfoUpdateCompleteHandler;
            this.associatedPeripheral.ReadValue("6FAB02B8-092F-5491-B68E-4B3F00000008", "6FAB02B8-092F-5491-B68E-4B3F01000008");
            
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(15),CheckForODUInfo);
        }

        /// <summary>
        /// Returning false tells Xamarin.Forms Device.StartTimer not to repeat, so this check runs
        /// once per request. If the info already arrived, the handler has already been called and
        /// nulled, and nothing happens.
        /// </summary>
        public bool CheckForODUInfo()
        {
            if (!oduInfoRetrieved)
            {
                _oduInfoUpdateCompleteHandler?.Invoke(false);
                _oduInfoUpdateCompleteHandler = null;
                
            }
            return false;
        }
        
        /// <summary>
        /// Returns the cached value from the shared static deviceInfo without querying the device.
        /// It is null until the model number characteristic has been received.
        /// </summary>
        public string GetModelNumber()
        {
            Console.WriteLine("Retrieve model number " + deviceInfo.modelNumber);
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

        /// <summary>
        /// Also starts a network-state check whose callback only logs. That replaces any callback
        /// still waiting from GetNetworkState, so the earlier caller gets no report. The returned
        /// revision is the cached value, not one read now.
        /// </summary>
        public string GetFirmwareRevision()
        {
            GetNetworkState((state, ssid) => {
                Console.WriteLine(string.Format("State: {0}, SSID: {1}", state, ssid));
                return false;
            });
            return deviceInfo.firmwareRevision;
        }

        /// <summary>
        /// Fetches a position only when TravHomePage.currentLocation is null and location
        /// permission is already granted, waiting up to 10 seconds. Any failure is swallowed and
        /// the field stays null. The method returns true on every path, so the result says nothing
        /// about whether a location was stored, and the location goes to TravHomePage, not to
        /// travLocation.
        /// </summary>
        public async Task<bool> SetLocation()
        {
            if (TravHomePage.currentLocation == null)
            {
                var locationPermission = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
                if (locationPermission.Equals(Plugin.Permissions.Abstractions.PermissionStatus.Granted))
                {
                    try
                    {
                        var position = await Plugin.Geolocator.CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
                        if (position != null)
                        {
                            var location = new Xamarin.Essentials.Location(position.Latitude, position.Longitude);
                            TravHomePage.currentLocation = location;
                        }
                    }
                    catch
                    {
                        //Just do nothing at this point, most likely due to we didn't have permission
                        //to collect location. Just default.
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Writes the two bytes 1, 0 to the network control characteristic. The device answers on
        /// that same characteristic with first byte 2, which ProcessNewCharacteristicData turns
        /// into the callback and OnUpdateNetworkStatus. If networkCheckFinished is still false
        /// after 15 seconds, the timer reports Disconnected instead.
        /// </summary>
        public bool GetNetworkState(Func<Traveler.NetworkState, string, bool> networkStateCallback)
        {
            this._NetworkStateCallback = networkStateCallback;
            Console.WriteLine("Get Network State called");
            networkCheckFinished = false;
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000004", "6FAB02B8-092F-5491-B68E-4B3F05000004", new byte[] { 1, 0 });
            
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(15),CheckForIncompleteNetworkStatus);
            return true;
        }

        /// <summary>
        /// Writes the two bytes 0, 0 to the network control characteristic. Scan records then
        /// arrive one per notification on the scan characteristic, and a notification whose first
        /// byte is 0 marks the end. If that end marker has not arrived within 30 seconds, the timer
        /// raises OnScanCompleted with whatever has been collected.
        /// </summary>
        public bool StartWiFiScan()
        {
            Console.WriteLine("Scan Started");
            scanFinished = false;
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000004", "6FAB02B8-092F-5491-B68E-4B3F05000004", new byte[] { 0, 0 });
            
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(30),CheckForIncompleteScan);
            return true;
        }

        /// <summary>
        /// Sends the same 0, 0 payload as StartWiFiScan. It neither resets scanFinished nor starts
        /// a timer.
        /// </summary>
        public bool StopWiFiScan()
        {
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000004", "6FAB02B8-092F-5491-B68E-4B3F05000004", new byte[] { 0, 0 });
            return true;
        }

        /// <summary>
        /// Encoding.ASCII replaces characters outside 0 to 127 with '?', so such an SSID reaches
        /// the device altered. The bytes are sent raw with no length prefix or terminator, and a
        /// null ssid throws before any write.
        /// </summary>
        public bool SetSSID(string ssid)
        {
            byte [] valueBytes = System.Text.Encoding.ASCII.GetBytes(ssid.ToCharArray());
            
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000004", "6FAB02B8-092F-5491-B68E-4B3F02000004", valueBytes);
            Console.WriteLine(ssid);
            return true;
        }

        /// <summary>
        /// The payload is a one-byte security flag followed by the ASCII password. For example,
        /// password "abc" with a security value of 2 gives 02 61 62 63. The cast keeps only the low
        /// 8 bits of the enum value.
        /// </summary>
        public bool SetNetworkPassword(string password, SecurityType security)
        {
            byte [] valueBytes = System.Text.Encoding.ASCII.GetBytes(password.ToCharArray());
            
            //Prepend Flag Bytes
            byte[] dataPayload = new byte[valueBytes.Length + 1];
            valueBytes.CopyTo(dataPayload, 1);
            dataPayload[0] = (byte) security;
        
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000004", "6FAB02B8-092F-5491-B68E-4B3F03000004", dataPayload);
            
            return true;
        }

        /// <summary>
        /// Runs once, because it returns false to the timer. On timeout it reports Disconnected
        /// with an empty SSID and clears the callback, so a reply arriving later no longer reaches
        /// that caller.
        /// </summary>
        public bool CheckForIncompleteNetworkStatus()
        {
            if (!networkCheckFinished)
            {
                Console.WriteLine("Network check timed out");
                this._NetworkStateCallback?.Invoke(Traveler.NetworkState.Disconnected, "");
                _NetworkStateCallback = null;
            }
            return false;
        }


        /// <summary>
        /// Runs once per scan. If no end marker arrived, it raises OnScanCompleted with a copy of
        /// ssidResults. It does not set scanFinished.
        /// </summary>
        public bool CheckForIncompleteScan()
        {
            if (!scanFinished)
            {
                Console.WriteLine("Scan timed out");
                // ToList gives subscribers a snapshot, so records added to ssidResults by later
                // notifications do not change the list they received.
                var matchingSSids = ssidResults.ToList();
                OnScanCompleted?.Invoke(matchingSSids);
            }
            return false;
        }

        /// <summary>
        /// The confirm and cancel methods each write a two-byte command to the OTA control
        /// characteristic, and the first byte selects the action: 0x00 here, 0x01 in
        /// confirmODUUpdate, 0x03 in confirmUpdateAll and 0x02 in cancelFirmwareUpgrade. All of
        /// them log the same text.
        /// </summary>
        public void confirmIDUUpdate()
        {
            Console.WriteLine("Get IDU Information");
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000009", "6FAB02B8-092F-5491-B68E-4B3F02000009", new byte[] { 0x00, 0x00});
        }
        
        public void confirmODUUpdate()
        {
            Console.WriteLine("Get IDU Information");
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000009", "6FAB02B8-092F-5491-B68E-4B3F02000009", new byte[] { 0x01, 0x00});
        }
        
        public void confirmUpdateAll()
        {
            Console.WriteLine("Get IDU Information");
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000009", "6FAB02B8-092F-5491-B68E-4B3F02000009", new byte[] { 0x03, 0x00});
        }

        public void cancelFirmwareUpgrade()
        {
            Console.WriteLine("Get IDU Information");
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000009", "6FAB02B8-092F-5491-B68E-4B3F02000009", new byte[] { 0x02, 0x00});
        }

        /// <summary>
        /// Reads the job-name characteristic. The reply is passed to the stored handler in the OTA
        /// service case. This method also clears oduInfoRetrieved, so a CheckForODUInfo timer still
        /// pending will report false unless ODU info arrives again before it fires.
        /// </summary>
        public void GetOTAJobName(Func<string, bool> otaJobNameHandler)
        {
            oduInfoRetrieved = false;
            this._otaJobNameHandler = otaJobNameHandler;
            this.associatedPeripheral.ReadValue("6FAB02B8-092F-5491-B68E-4B3F00000009", "6FAB02B8-092F-5491-B68E-4B3F04000009");
        }

        /// <summary>
        /// Splits the job name on underscores and needs exactly four parts. Part 2 holds the IDU
        /// version and part 3 the ODU version, each as nine characters in three groups of three.
        /// Leading zeros are dropped per group, keeping at least one character. For example,
        /// "a_b_001012100_002000015" gives jobIDU "1.12.100" and jobODU "2.0.15". A null name
        /// throws at Split.
        /// </summary>
        public bool HandleOTAJobName(string jobName)
        {
            jobAWSName = jobName;
            string[] components = jobAWSName.Split('_');
            if (components.Length != 4)
            {
                jobIDU = "Unknown";
                jobODU = "Unknown";
            }
            else
            {
                // Each side is checked on its own, so a bad IDU part sets only jobIDU to "Unknown"
                // and the ODU part is still parsed. The groups are not checked to be digits.
                var idu = components[2];
                string[] iduParts = new[] {"", "", ""};
                if (idu.Length != 9)
                {
                    jobIDU = "Unknown";
                }
                else
                {
                    iduParts[0] = idu.Substring(0, 3);
                    iduParts[1] = idu.Substring(3, 3);
                    iduParts[2] = idu.Substring(6, 3);
                    string major = "";
                    // "000" matches the first test and keeps its last "0". "015" matches only the
                    // second test and becomes "15". "100" is kept whole.
                    if (iduParts[0].StartsWith("00"))
                    {
                        major = iduParts[0].Substring(2, 1);
                    }
                    else if(iduParts[0].StartsWith("0"))
                    {
                        major = iduParts[0].Substring(1, 2);
                    }
                    else
                    {
                        major = iduParts[0];
                    }
                    string minor = "";
                    if (iduParts[1].StartsWith("00"))
                    {
                        minor = iduParts[1].Substring(2, 1);
                    }
                    else if(iduParts[1].StartsWith("0"))
                    {
                        minor = iduParts[1].Substring(1, 2);
                    }
                    else
                    {
                        minor = iduParts[1];
                    }
                    string patch = "";
                    if (iduParts[2].StartsWith("00"))
                    {
                        patch = iduParts[2].Substring(2, 1);
                    }
                    else if(iduParts[2].StartsWith("0"))
                    {
                        patch = iduParts[2].Substring(1, 2);
                    }
                    else
                    {
                        patch = iduParts[2];
                    }
                    jobIDU = string.Format("{0}.{1}.{2}", major, minor, patch);
                }
                
                // Same three-group rule as the IDU part. For example, "010203004" gives
                // "10.203.4".
                var odu = components[3];
                string[] oduParts = new[] {"", "", ""};
                if (odu.Length != 9)
                {
                    jobODU = "Unknown";
                }
                else
                {
                    oduParts[0] = odu.Substring(0, 3);
                    oduParts[1] = odu.Substring(3, 3);
                    oduParts[2] = odu.Substring(6, 3);
                    string major = "";
                    if (oduParts[0].StartsWith("00"))
                    {
                        major = oduParts[0].Substring(2, 1);
                    }
                    else if(oduParts[0].StartsWith("0"))
                    {
                        major = oduParts[0].Substring(1, 2);
                    }
                    else
                    {
                        major = oduParts[0];
                    }
                    string minor = "";
                    if (oduParts[1].StartsWith("00"))
                    {
                        minor = oduParts[1].Substring(2, 1);
                    }
                    else if(oduParts[1].StartsWith("0"))
                    {
                        minor = oduParts[1].Substring(1, 2);
                    }
                    else
                    {
                        minor = oduParts[1];
                    }
                    string patch = "";
                    if (oduParts[2].StartsWith("00"))
                    {
                        patch = oduParts[2].Substring(2, 1);
                    }
                    else if(oduParts[2].StartsWith("0"))
                    {
                        patch = oduParts[2].Substring(1, 2);
                    }
                    else
                    {
                        patch = oduParts[2];
                    }
                    jobODU = string.Format("{0}.{1}.{2}", major, minor, patch);
                }
                
                
            }
            return true;
        }

        /// <summary>
        /// Writes 0x01 to the IDU control characteristic. The answers come back on the IDU info
        /// characteristic, each prefixed with the tag byte handled in the IDU info case.
        /// </summary>
        public bool GetIDUInformation()
        {
            Console.WriteLine("Get IDU Information");
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000007", "6FAB02B8-092F-5491-B68E-4B3F04000007", new byte[] { 0x01});
            return true;
        }

        /// <summary>
        /// Uses the same IDU control characteristic as GetIDUInformation and RequestDisconnect. The
        /// first byte selects the command (0x00 here, followed by the power mode's low byte; 0x02
        /// for RequestDisconnect).
        /// </summary>
        public bool SetIDUPowerModes(PowerModes powerMode)
        {
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000007", "6FAB02B8-092F-5491-B68E-4B3F04000007", new byte[]{0x00, (byte)powerMode});
            return true;
        }

        /// <summary>
        /// Asks the device over GATT to disconnect, while Disconnect drops the link from the phone
        /// side.
        /// </summary>
        public void RequestDisconnect()
        {
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000007", "6FAB02B8-092F-5491-B68E-4B3F04000007", new byte[]{0x02});
        }

        #region ODU Connectivity Control

        /// <summary>
        /// The ODU commands share one characteristic, and the first byte is the opcode: 0x01 stow,
        /// 0x02 power up, 0x03 power down with a mode byte, 0x04 search, 0x05 motor move, 0x06
        /// provider, 0x08 and 0x09 elevation calibration.
        /// </summary>
        public bool StartStow()
        {
            Console.WriteLine("Stow Started");
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000008", "6FAB02B8-092F-5491-B68E-4B3F04000008", new byte[] { 0x01 });
            
            return true;
        }

        public bool ODUPowerUp()
        {
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000008", "6FAB02B8-092F-5491-B68E-4B3F04000008", new byte[] { 0x02 });
            return true;
        }

        /// <summary>
        /// Payload is 0x03 followed by the low byte of the power mode value.
        /// </summary>
        public bool ODUPowerDown(PowerModes powerMode)
        {
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000008", "6FAB02B8-092F-5491-B68E-4B3F04000008", new byte[]{0x03, (byte)powerMode});
            return true;
        }

        /// <summary>
        /// The request (0x08) and confirmation (0x09) are separate writes. Only one write is sent
        /// per call, and nothing here waits for the device between them.
        /// </summary>
        public bool RequestElevationCalibration()
        {
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000008", "6FAB02B8-092F-5491-B68E-4B3F04000008", new byte[]{0x08});
            return true;
        }

        public bool ConfirmElevationCalibration()
        {
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000008", "6FAB02B8-092F-5491-B68E-4B3F04000008", new byte[]{0x09});
            return true;
        }

        /// <summary>
        /// Builds a 17-byte payload: opcode 0x04, latitude and longitude as big-endian Int32
        /// hundredths of a degree, three big-endian Int16 satellite values, then two flag bytes. A
        /// null location sends zeros for both coordinates.
        /// </summary>
        public void StartSearch(int searchType, SatelliteConfig sattelliteConfig, Xamarin.Essentials.Location location, bool lastKnownLocation = false, bool orbitalsOnly = false)
        {

            Console.WriteLine("Search Started");

            int intLatitude = 0;
            int intLongitude = 0;
            if (location != null)
            {
                // The cast truncates toward zero. For example, latitude 45.678 becomes 4567 (bytes
                // 00 00 11 D7), and longitude -122.33 becomes -12233 (bytes FF FF D0 37).
                intLatitude = (int) (location.Latitude * 100);
                intLongitude = (int) (location.Longitude * 100);
            }

            List<byte> searchBytes = new List<byte>();
            searchBytes.Add(0x04);
            searchBytes.AddRange(GetBytesForInt32(intLatitude).ToArray());
            searchBytes.AddRange(GetBytesForInt32(intLongitude).ToArray());
            
            // When the primary value's text is exactly "6150", it is multiplied by -1; any other
            // primary is multiplied by -100. For example, 110 becomes -11000 and is sent as D5 08,
            // while 6150 becomes -6150 and is sent as E7 FA. Only the low 16 bits are written, so
            // a product outside -32768 to 32767 wraps.
            if (sattelliteConfig.Primary.ToString().Equals("6150"))
            {
                searchBytes.AddRange(GetBytesForInt16(sattelliteConfig.Primary * -1));
            }
            else
            {
                searchBytes.AddRange(GetBytesForInt16(sattelliteConfig.Primary * -100));   
            }
            
            // The two alternates always use the -100 factor, with the same 16-bit truncation as
            // the primary.
            searchBytes.AddRange(GetBytesForInt16(sattelliteConfig.AltOne * -100));
            searchBytes.AddRange(GetBytesForInt16(sattelliteConfig.AltTwo * -100));

            // Each flag becomes 1 or 0, in the order last-known-location and then orbitals-only.
            searchBytes.Add((byte)(lastKnownLocation ? 1 : 0));
            searchBytes.Add((byte)(orbitalsOnly ? 1 : 0));

            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000008", "6FAB02B8-092F-5491-B68E-4B3F04000008", searchBytes.ToArray());
        }

        /// <summary>
        /// Converts degrees to hundredths in an Int16 and sends the high byte before the low byte
        /// after the opcode, motor and movement bytes. For example, 12.5 becomes 1250 (04 E2), and
        /// -3.25 becomes -325 (FE BB). Values beyond about plus or minus 327.67 degrees do not fit
        /// in Int16.
        /// </summary>
        public void moveMotorCommand(MotorMovement movement, Motor motor, double degrees)
        {
            var correctedValue = (Int16) (degrees * 100);
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000008", "6FAB02B8-092F-5491-B68E-4B3F04000008", new byte[]{0x05, (byte) motor, (byte) movement, (byte)((correctedValue & 0xFF00) >> 8), (byte)(correctedValue & 0x00FF)});
        }

        /// <summary>
        /// Payload is opcode 0x06 followed by the low byte of the provider value.
        /// </summary>
        public bool UpdateProvider(Provider provider)
        {
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000008", "6FAB02B8-092F-5491-B68E-4B3F04000008", new byte[] { 0x06, (byte)provider });
            return true;
        }

        /// <summary>
        /// Writes only the single byte 0x06, the opcode UpdateProvider uses, with no second byte.
        /// </summary>
        public bool SendCurrentTime()
        {
            associatedPeripheral.WriteValue("6FAB02B8-092F-5491-B68E-4B3F00000008", "6FAB02B8-092F-5491-B68E-4B3F04000008", new byte[] { 0x06 });
            return true;
        }
        #endregion

        /// <summary>
        /// Drops the peripheral ID and forwards service, characteristic and data. Read results and
        /// notifications both arrive through this one subscription.
        /// </summary>
        private void SetupHandlers()
        {
            associatedPeripheral.OnNewCharacteristicValue += (peripheralID, serviceUuid, characteristicUuid, data) => ProcessNewCharacteristicData(serviceUuid, characteristicUuid, data);
        }

        /// <summary>
        /// Works in two stages. First, device information strings are matched against TravelerUUIDs
        /// constants by exact string comparison. Then the uppercased service UUID picks a case, and
        /// the characteristic UUID picks a decoder inside it. Each decoder checks the minimum
        /// length before indexing, and short or unknown payloads are ignored.
        /// </summary>
        private void ProcessNewCharacteristicData(string serviceUuid, string characteristicUuid, byte[] data)
        {
            
            Console.WriteLine("NewChar value for " + characteristicUuid);

            // This comparison is case-sensitive, unlike the uppercased switch below, so the
            // incoming UUID text must match the constants exactly. Encoding.ASCII turns bytes
            // above 127 into '?'.
            if (serviceUuid == TravelerUUIDs.DALVOTRA_INFORMATION_SERVICE && data != null && characteristicUuid != TravelerUUIDs.DALVOTRA_MANUFACTURER_NAME_CHAR_UUID && characteristicUuid != TravelerUUIDs.DALVOTRA_MANUFACTURER_NAME_CHAR_UUID)
            {
                if (characteristicUuid == TravelerUUIDs.DALVOTRA_MODEL_NUMBER_CHAR_UUID)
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
                else if (characteristicUuid == TravelerUUIDs.DALVOTRA_SERIAL_NUMBER_CHAR)
                {
                    try
                    {
                        Console.WriteLine("Serial Number: " + Encoding.ASCII.GetString(data));
                        deviceInfo.serialNumber = Encoding.ASCII.GetString(data);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Bad char data");
                    }
                }
                else if (characteristicUuid == TravelerUUIDs.DALVOTRA_HARDWARE_REVISION_CHAR_UUID)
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
                else if (characteristicUuid == TravelerUUIDs.DALVOTRA_SOFTWARE_REVISION_CHAR_UUID)
                {
                    try
                    {
                        Console.WriteLine("Software Revision: " + Encoding.ASCII.GetString(data));
                        deviceInfo.softwareRevision = Encoding.ASCII.GetString(data);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Bad char data");
                    }
                }
                else if (characteristicUuid == TravelerUUIDs.DALVOTRA_FIRMWARE_REVISION_CHAR_UUID)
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
            
            // The first stage already skips null data. This return keeps the switch below from
            // reading data.Length on a null array.
            if (data == null)
            {
                return;
            }

            // Uppercasing lets UUIDs reported in lower case still match the upper-case literals
            // below.
            switch (serviceUuid.ToUpper())
            {
                #region Network service
                case "6FAB02B8-092F-5491-B68E-4B3F00000004":

                var characteristicValue = characteristicUuid.ToUpper();
                switch (characteristicValue)
                {
                    // Scan record layout: bytes 0 and 1 hold the signal, big-endian; byte 2 the
                    // security type; the rest the ASCII SSID. For example, 00 3C 02 'H' 'o' 'm'
                    // 'e' gives signal 60, stored as -60, security 2 and SSID "Home". A three-byte
                    // record yields an empty SSID.
                    case "6FAB02B8-092F-5491-B68E-4B3F01000004":
                    {
                        if (data.Length < 3)
                        {
                            break;
                        }
                        int signal = ((System.Convert.ToInt32(data[0] << 8)) | System.Convert.ToInt32(Convert.ToChar(data[1])));
                        int security = data[2];
                        byte[] ssidBytes = new byte[data.Length-3];
                        System.Array.Copy(data, 3, ssidBytes, 0, data.Length-3);

                        try
                        {
                            Console.WriteLine("New SSID: " + Encoding.ASCII.GetString(ssidBytes));
                            var ssidString = Encoding.ASCII.GetString(ssidBytes);
                            var newScanRecord = new WiFiScanRecord{signal = signal*-1, security=security, ssid=ssidString};
                            Console.WriteLine("New SSID: " + newScanRecord.ssid);
                            // Matching is by exact SSID text, and the first record seen is kept
                            // with its original signal, so a stronger later reading of the same
                            // network is not stored.
                            bool foundEntry = false;
                            foreach (var record in ssidResults)
                            {
                                if (record.ssid.Equals(newScanRecord.ssid))
                                {
                                    foundEntry = true;
                                }
                            }
                            if(!foundEntry)
                                ssidResults.Add(newScanRecord);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Bad char data");
                        }
                    
                        break;
                    }
                        
                    // The first byte says what the device is reporting on the control
                    // characteristic: 0 ends a scan, 1 gives connection progress, and 2 answers a
                    // GetNetworkState request.
                    case "6FAB02B8-092F-5491-B68E-4B3F05000004":
                    {
                        if (data.Length < 1)
                        {
                            break;
                        }
                        switch (data[0])
                        {
                            // Setting scanFinished makes the pending 30-second timer do nothing,
                            // so subscribers get one OnScanCompleted per scan unless the timer
                            // fired first.
                            case 0:
                                Console.WriteLine("Scan done");
                                scanFinished = true;

                                var matchingSSids = ssidResults.ToList();
                    
                                OnScanCompleted?.Invoke(matchingSSids);
                                break;
                            // The second byte maps 0, 1 and 2 to Connecting, Connected and
                            // ConnectionFailed, and other values are ignored. Only a failure also
                            // raises OnUpdateNetworkStatus with Disconnected and changes
                            // TravHomePage.hasWifi.
                            case 1:
                                if (data.Length < 2)
                                {
                                    break;
                                }
                                switch(data[1])
                                {
                                    case 0:
                                        OnNetworkStatusUpdated?.Invoke(NetworkStatus.Connecting);
                                        break;
                                    case 1:
                                        OnNetworkStatusUpdated?.Invoke(NetworkStatus.Connected);
                                        break;
                                    case 2:
                                        OnNetworkStatusUpdated?.Invoke(NetworkStatus.ConnectionFailed);
                                        OnUpdateNetworkStatus?.Invoke(NetworkState.Disconnected, "");
                                        TravHomePage.hasWifi = TravHomePage.wifiState.NoConnnection;
                                        break;
                                }
                                break;
                            // Byte 1 equal to 0x01 means Connected, any other value Disconnected,
                            // and the SSID runs from byte 2 to the end. For example, 02 01 'A' 'B'
                            // reports Connected "AB" and sets hasWifi to hasInternet, and 02 00
                            // reports Disconnected "" and sets it to isConnected. The callback is
                            // cleared before the event is raised, so it fires once.
                            case 2:
                                if (data.Length < 2)
                                {
                                    break;
                                }
                                networkCheckFinished = true;
                                byte[] ssidBytes = new byte[data.Length-2];
                                System.Array.Copy(data, 2, ssidBytes, 0, data.Length-2);
                                var ssidString = Encoding.ASCII.GetString(ssidBytes);
                                
                                this._NetworkStateCallback?.Invoke(data[1] == 0x01 ? NetworkState.Connected : Traveler.NetworkState.Disconnected, ssidString);
                                this._NetworkStateCallback = null;
                                
                                OnUpdateNetworkStatus?.Invoke(data[1] == 0x01 ? NetworkState.Connected : Traveler.NetworkState.Disconnected, ssidString);
                                if (data[1].Equals(0x01))
                                {
                                    TravHomePage.hasWifi = TravHomePage.wifiState.hasInternet;
                                }
                                else
                                {
                                    TravHomePage.hasWifi = TravHomePage.wifiState.isConnected;
                                }
                                break;
                        }
                        break;
                    }
                }
                break;
                #endregion
                #region IDU service
                case "6FAB02B8-092F-5491-B68E-4B3F00000007":
                {
                    switch (characteristicUuid.ToUpper())
                    {
                        #region IDU status
                        // Status layout: byte 0 must be 0x00, bytes 1 and 2 hold the status word
                        // and bytes 3 and 4 the command source, both unsigned big-endian. For
                        // example, 00 00 07 followed by the source bytes raises OnUpdateIDUStatus
                        // with "7". A source value with no case leaves TravHomePage.commandSource
                        // unchanged.
                        case "6FAB02B8-092F-5491-B68E-4B3F02000007":
                        {
                            if (data.Length > 0 && data[0] == 0x00)
                            {
                                if (data.Length < 5)
                                {
                                    break;
                                }
                                int idu= GetIntFromInt16Bytes(new List<byte>() {data[1], data[2]});
                                switch ((CommandSource) GetIntFromInt16Bytes(new List<byte>() {data[3], data[4]}))
                                {
                                    case CommandSource.NONE:
                                        TravHomePage.commandSource = "";
                                        break;
                                    case CommandSource.IDUFP:
                                        TravHomePage.commandSource = "IDU: ";
                                        break;
                                    case CommandSource.APP:
                                        TravHomePage.commandSource = "App: ";
                                        break;
                                    case CommandSource.IDUBP:
                                        TravHomePage.commandSource = "IDU: ";
                                        break;
                                    case CommandSource.USERCL:
                                        TravHomePage.commandSource = "Cmd Line: ";
                                        break;
                                    case CommandSource.CLOUD:
                                        TravHomePage.commandSource = "Cloud: ";
                                        break;
                                    case CommandSource.INVALID:
                                        TravHomePage.commandSource = "Invalid: ";
                                        break;
                                }
                                Console.WriteLine(string.Format("IDU Status =========>: {0}", idu));
                                OnUpdateIDUStatus?.Invoke(idu.ToString());
                                break;
                            }

                            break;
                        }
                        #endregion

                        #region IDU info
                        // Byte 0 is a tag from 0x00 to 0x08, and the rest is an ASCII value stored
                        // in the matching iduInformation member. Most tags are also copied into
                        // static page fields, tag 0x00 only into iduInformation, and tag 0x02 into
                        // both version fields. Unknown tags are ignored, and a one-byte payload
                        // stores an empty string.
                        case "6FAB02B8-092F-5491-B68E-4B3F01000007":
                        {
                            if (data.Length < 1)
                            {
                                break;
                            }
                            var iduInfoBytes = new byte[data.Length - 1];
                            Array.Copy(data, 1, iduInfoBytes, 0, data.Length - 1);
                            var iduInfoString = Encoding.ASCII.GetString(iduInfoBytes);
                            switch (data[0])
                            {
                                case 0x00:
                                    this.iduInformation.serialNumber = iduInfoString;
                                    Console.WriteLine("IDU Info -> Serial Number: " + Encoding.ASCII.GetString(iduInfoBytes));
                                    break;
                                case 0x01:
                                    this.iduInformation.bootloaderVersion = iduInfoString;
                                    Console.WriteLine("IDU Info -> Bootloader Version: " + Encoding.ASCII.GetString(iduInfoBytes));
                                    TravAboutPage.IDUBootVer = iduInfoString;
                                    break;
                                case 0x02:
                                    this.iduInformation.applicationVersion = iduInfoString;
                                    Console.WriteLine("IDU Info -> Application Version: " + Encoding.ASCII.GetString(iduInfoBytes));
                                    TravAboutPage.IDUVer = iduInfoString;
                                    TravUpdateCheckPage.IDUVer = iduInfoString;
                                    break;
                                case 0x03:
                                    this.iduInformation.macAddress = iduInfoString;
                                    Console.WriteLine("IDU Info -> Mac Address: " + Encoding.ASCII.GetString(iduInfoBytes));
                                    TravAboutPage.IDUMac = iduInfoString;
                                    break;
                                case 0x04:
                                    this.iduInformation.btMacAddress = iduInfoString;
                                    Console.WriteLine("IDU Info -> BT Mac Address: " + Encoding.ASCII.GetString(iduInfoBytes));
                                    TravAboutPage.BTMac = iduInfoString;
                                    break;
                                case 0x05:
                                    this.iduInformation.boardTestDate = iduInfoString;
                                    Console.WriteLine("IDU Info -> Board Test Date: " + Encoding.ASCII.GetString(iduInfoBytes));
                                    TravAboutPage.IDUBoardTestDate = iduInfoString;
                                    break;
                                case 0x06:
                                    this.iduInformation.boardID = iduInfoString;
                                    Console.WriteLine("IDU Info -> Board ID: " + Encoding.ASCII.GetString(iduInfoBytes));
                                    TravAboutPage.IDUBoardID = iduInfoString;
                                    break;
                                case 0x07:
                                    this.iduInformation.boardConfigID = iduInfoString;
                                    Console.WriteLine("IDU Info -> Board Config ID: " + Encoding.ASCII.GetString(iduInfoBytes));
                                    TravAboutPage.IDUBoardConfigID = iduInfoString;
                                    break;
                                case 0x08:
                                    this.iduInformation.displayBoardConfigID = iduInfoString;
                                    Console.WriteLine("IDU Info -> Display Board Config ID: " + Encoding.ASCII.GetString(iduInfoBytes));
                                    TravAboutPage.IDUDisplayBoardConfigID = iduInfoString;
                                    break;
                                default:
                                    break;
                            }

                            break;
                        }
                        #endregion
                    }   

                    break;
                }
                #endregion
                #region OTA service
                case "6FAB02B8-092F-5491-B68E-4B3F00000009":
                {
                        switch (characteristicUuid.ToUpper())
                    {
                        #region IDU firmware progress
                        case "6FAB02B8-092F-5491-B68E-4B3F01000009":
                        {
                            // Layout: bytes 0 to 3 hold the OTA and image state words, bytes 4 to
                            // 7 the image size and bytes 8 to 11 the blocks left, all big-endian.
                            if (data.Length < 12)
                            {
                                break;
                            }
                            // GetIntFromInt16Bytes reads both bytes as unsigned, so otaStateCode and
                            // imageStateCode range from 0 to 65535. Values with no matching case leave
                            // the previous state unchanged.
                            Int32 otaStateCode = GetIntFromInt16Bytes(new List<byte>() {data[0], data[1]});
                            Int32 imageStateCode = GetIntFromInt16Bytes(new List<byte>() {data[2], data[3]});
                            Int32 imageSize = GetIntFromInt32Bytes(new List<byte>() {data[4], data[5], data[6], data[7]});
                            Int32 blocksLeft = GetIntFromInt32Bytes(new List<byte>() {data[8], data[9], data[10], data[11]});
                            // Progress is computed as (imageSize - blocksLeft × 4096) / imageSize. For
                            // example, imageSize = 100000 and blocksLeft = 12 gives 100000 - 49152 = 50848,
                            // which is 0.508 and is reported as 50. This is float math, so an imageSize of
                            // 0 does not throw.
                            float bytesDone = imageSize - (blocksLeft * 4096f);
                            Console.WriteLine(string.Format("Download = {0}", bytesDone));
                            float progress = bytesDone / (float)imageSize;
                            // Code 2 (ACTIVE) sets firmwareUpdateAvailable and raises
                            // OnIDUUpdateAvailable on every report. Only the first ACTIVE report
                            // requests the job name, with HandleOTAJobName as the handler.
                            switch (otaStateCode)
                            {
                                case -1:
                                    _otaState = OTAState.UNKOWN;
                                    break;
                                case 0:
                                    _otaState = OTAState.NOT_READY;
                                    break;
                                case 1:
                                    _otaState = OTAState.READY;
                                    break;
                                case 2:
                                    _otaState = OTAState.ACTIVE;
                                    this.firmwareUpdateAvailable = true;
                                    this.OnIDUUpdateAvailable?.Invoke(true);
                                    if (!jobStatusRecieved)
                                    {
                                        jobStatusRecieved = true;
                                        GetOTAJobName(this.HandleOTAJobName);
                                    }
                                    break;
                                case 3:
                                    _otaState = OTAState.SHUTTING_DOWN;
                                    break;
                            }
                            switch (imageStateCode)
                            {
                                case 0:
                                    _imageState = FirmwareImageState.UNKNOWN;
                                    break;
                                case 1:
                                    _imageState = FirmwareImageState.TESTING;
                                    break;
                                case 2:
                                    _imageState = FirmwareImageState.ACCEPTED;
                                    break;
                                case 3:
                                    _imageState = FirmwareImageState.REJECTED;
                                    break;
                                case 4:
                                    _imageState = FirmwareImageState.ABORTED;
                                    break;
                            }
                            // Raised once per valid notification after both states are updated, so
                            // handlers see the new states. Multiplying by 100 and casting
                            // truncates, so 0.508 is reported as 50.
                            this.OnFirmwareIDUUpdateProgressChanged?.Invoke((int)(progress * 100), _imageState, _otaState);
                            break;
                        }
                        #endregion

                        #region ODU firmware progress
                        // Layout: three unsigned big-endian words for version status, a second
                        // status word and progress. The progress word is passed to the event
                        // unscaled.
                        case "6FAB02B8-092F-5491-B68E-4B3F03000009":
                        {
                            if (data.Length < 6)
                            {
                                break;
                            }
                            Int32 oduVersionStatus = GetIntFromInt16Bytes(new List<byte>() { data[0], data[1] });
                            Int32 sdm = GetIntFromInt16Bytes(new List<byte>() { data[2], data[3] });
                            Int32 oduProgress = GetIntFromInt16Bytes(new List<byte>() { data[4], data[5] });
                            if (oduVersionStatus == 0)
                                this.oduFirmwareVersionMismatch = true;
                            else
                                this.oduFirmwareVersionMismatch = false;
                            this.OnFirmwareODUUpdateProgessChanged?.Invoke(oduProgress);
                            break;
                        }
                        #endregion

                        #region OTA job name
                        // The whole payload is decoded as ASCII with no length check, and an empty
                        // payload yields "". The stored handler is not cleared, so each reply
                        // calls it.
                        case "6FAB02B8-092F-5491-B68E-4B3F04000009":
                        {
                            byte[] jobBytes = new byte[data.Length];
                            System.Array.Copy(data, 0, jobBytes, 0, data.Length);
                            string jobString = Encoding.ASCII.GetString(jobBytes);
                            this._otaJobNameHandler?.Invoke(jobString);
                            break;
                        }
                        #endregion
                    }   

                    break;
                }
                #endregion
                #region ODU COMMAND + INFO SERVICE
                // ODU COMMAND + INFO SERVICE
                case "6FAB02B8-092F-5491-B68E-4B3F00000008":
                {
                    switch (characteristicUuid.ToUpper())
                        {
                            #region ODU STATUS CHAR
                            //ODU STATUS CHAR
                            case "6FAB02B8-092F-5491-B68E-4B3F02000008":
                                if (data.Length < 1)
                                {
                                    break;
                                }
                                switch (data[0])
                            {
                                case 0x00:
                                    if (data.Length < 3)
                                    {
                                        break;
                                    }
                                    // This subtype raises the same OnUpdateIDUStatus event, with
                                    // the same log text, as the IDU status characteristic, so
                                    // subscribers cannot tell which service sent the value.
                                    int odu = GetIntFromInt16Bytes(new List<byte> { data[1], data[2] });
                                    Console.WriteLine(string.Format("IDU Status =========>: {0}", odu));
                                    OnUpdateIDUStatus?.Invoke(odu.ToString());
                                    break;
                                case 0x01:
                                    {
                                        if (data.Length < 7)
                                        {
                                            break;
                                        }
                                        Int32 odus = GetIntFromInt16Bytes(new List<byte>() { data[1], data[2] });
                                        Int32 osdi = GetIntFromInt16Bytes(new List<byte>() { data[3], data[4] });
                                        Int32 oses = GetIntFromInt16Bytes(new List<byte>() { data[5], data[6] });
                                            Console.WriteLine(string.Format("ODU status =========> {0}, state status: {1}, error status: {2}", odus, osdi, oses));
                                        // Words come from bytes 1 and 2, 3 and 4, and 5 and 6, in
                                        // that order into ODUStatus, StateStatus and ErrorStatus.
                                        // For example, 01 00 03 00 00 00 0A gives "3", "0" and
                                        // "10".
                                        OnUpdateStatus?.Invoke(new DisplayStatus
                                        {
                                            ODUStatus = odus.ToString(),
                                            ErrorStatus = oses.ToString(),
                                            StateStatus = osdi.ToString()
                                        });
                                        break;
                                    }
                                case 0x02:
                                    {
                                        if (data.Length < 13)
                                        {
                                            break;
                                        }
                                        int odum1 = GetIntFromInt32Bytes(new List<byte>() { data[1], data[2], data[3], data[4] });
                                        int odum2 = GetIntFromInt32Bytes(new List<byte>() { data[5], data[6], data[7], data[8] });
                                        int odum3 = GetIntFromInt32Bytes(new List<byte>() { data[9], data[10], data[11], data[12] });
                                        break;
                                    }
                                case 0x03:
                                    {
                                        if (data.Length < 17)
                                        {
                                            break;
                                        }
                                        int odu_state = GetIntFromInt32Bytes(new List<byte>() { data[1], data[2], data[3], data[4] });
                                        int odu_bits = GetIntFromInt32Bytes(new List<byte>() { data[5], data[6], data[7], data[8] });
                                        int skew_ticks = GetIntFromInt32Bytes(new List<byte>() { data[9], data[10], data[11], data[12] });
                                        int skew_deg = GetIntFromInt32Bytes(new List<byte>() { data[13], data[14], data[15], data[16] });
                                        break;
                                    }
                                    case 0x04:
                                    {
                                        if (data.Length < 13)
                                        {
                                            break;
                                        }
                                        int odu_state = GetIntFromInt32Bytes(new List<byte>() { data[1], data[2], data[3], data[4] });
                                        int odu_bits = GetIntFromInt32Bytes(new List<byte>() { data[5], data[6], data[7], data[8] });
                                        int ele_ticks = GetIntFromInt32Bytes(new List<byte>() { data[9], data[10], data[11], data[12] });
                                        break;
                                    }
                                    case 0x05:
                                    {
                                        if (data.Length < 17)
                                        {
                                            break;
                                        }
                                        int odu_state = GetIntFromInt32Bytes(new List<byte>() { data[1], data[2], data[3], data[4] });
                                        int odu_bits = GetIntFromInt32Bytes(new List<byte>() { data[5], data[6], data[7], data[8] });
                                        int azi_ticks = GetIntFromInt32Bytes(new List<byte>() { data[9], data[10], data[11], data[12] });
                                        int azi_deg = GetIntFromInt32Bytes(new List<byte>() { data[13], data[14], data[15], data[16] });
                                        break;
                                    }
                                    case 0x06:
                                    {
                                            if (data.Length < 13)
                                            {
                                                break;
                                            }
                                            // Angles are big-endian Int32 hundredths of a degree.
                                            // Byte 0 lands in the sign bit, so negative values
                                            // decode correctly. For example, 00 00 46 50 becomes
                                            // 180 and FF FF FC 18 becomes -10.
                                            int oduAzi = GetIntFromInt32Bytes(new List<byte>() { data[1], data[2], data[3], data[4] });
                                            int oduEle = GetIntFromInt32Bytes(new List<byte>() { data[5], data[6], data[7], data[8] });
                                            int oduSkew= GetIntFromInt32Bytes(new List<byte>() { data[9], data[10], data[11], data[12] });

                                        float azimuth = ((float)oduAzi) / 100;
                                        float elevation = ((float)oduEle) / 100;
                                            float skew = ((float)oduSkew) / 100;
                                            
                                            Console.WriteLine(string.Format("Current angles =========> az: {0}, el: {1}, sk: {2}", oduAzi, oduEle, oduSkew));

                                            // The event is raised on the main thread so handlers
                                            // can update the UI. Angles are formatted with
                                            // float.ToString, so the decimal separator follows the
                                            // current culture.
                                            Xamarin.Forms.Device.BeginInvokeOnMainThread(()=> 
                                            OnUpdateCurrentAngles?.Invoke(new CurrentAngles
                                            {
                                                //ODU Movement Angles//
                                                AZ = azimuth.ToString(),
                                                EL = elevation.ToString(),
                                                SK = skew.ToString()
                                            }
                                            ));
                                        break;
                                    }
                                                                  
                                default:
                                    break;
                            }
                            break;
                        #endregion
                            
                            #region ODU INFO CHAR
                            //ODU INFO CHAR
                            case "6FAB02B8-092F-5491-B68E-4B3F01000008":
                            {
                                Console.WriteLine("ODU Info recieved ============> ");
                                // The ODU info record needs at least 38 bytes. Shorter replies are
                                // dropped without calling _oduInfoUpdateCompleteHandler, so the
                                // caller then gets false from the 15-second timer.
                                if (data.Length < 38)
                                {
                                    break;
                                }
                                // Layout: antenna ID in bytes 0 to 3; app version as major, minor
                                // and a 16-bit patch in bytes 4 to 7; bootloader version the same
                                // way in bytes 8 to 11; board ID in 12 and 13; board revision,
                                // system ID, three satellites and the binary version as 32-bit
                                // words from byte 14 to 37.
                                Int32 antennaID = GetIntFromInt32Bytes(new List<byte> {data[0], data[1], data[2], data[3]});
                                Int32 appMajor = data[4];
                                Int32 appMinor = data[5];
                                Int32 appPatch = GetIntFromInt16Bytes(new List<byte> {data[6], data[7]});
                                Int32 bootMajor = data[8];
                                Int32 bootMinor = data[9];
                                Int32 bootPatch = GetIntFromInt16Bytes(new List<byte> {data[10], data[11]});
                                Int32 board_id = GetIntFromInt16Bytes(new List<byte> {data[12], data[13]});
                                Int32 board_rev = GetUIntFromUInt32Bytes(new List<byte>() {data[14], data[15], data[16], data[17]});

                                Int32 system_id = GetUIntFromUInt32Bytes(new List<byte>() {data[18], data[19], data[20], data[21]});
                                // Satellites are stored as signed values scaled by -100, and
                                // integer division truncates toward zero. For example, raw FF FF
                                // D5 08 is -11000 and gives 110, the inverse of the scaling
                                // StartSearch applies.
                                Int32 PrimarySatellite = GetUIntFromUInt32Bytes(new List<byte>() {data[22], data[23], data[24], data[25]});
                                Int32 Alt1Satellite = GetUIntFromUInt32Bytes(new List<byte>() {data[26], data[27], data[28], data[29]});
                                Int32 Alt2Satellite = GetUIntFromUInt32Bytes(new List<byte>() {data[30], data[31], data[32], data[33]});

                                Int32 binaryVersion = GetUIntFromUInt32Bytes(new List<byte>() {data[34], data[35], data[36], data[37]});

                                Console.WriteLine(string.Format("Primary: {0}, Alt1: {1}, Alt2: {2}", PrimarySatellite / -100, Alt1Satellite / -100, Alt2Satellite / -100));
                                Console.WriteLine(string.Format("Antenna ID: {0}", antennaID));
                                Console.WriteLine(string.Format("Application Version: {0}.{1}.{2}", appMajor, appMinor, appPatch));
                                Console.WriteLine(string.Format("Bootloader Verison: {0}.{1}.{2}", bootMajor, bootMinor, bootPatch));
                                Console.WriteLine(string.Format("Board ID: {0}", board_id));
                                Console.WriteLine(string.Format("Board Revsion: {0}", board_rev));
                                Console.WriteLine(string.Format("System ID: {0}", system_id));

                                TravAboutPage.ANTID = antennaID;
                                TravAboutPage.ODUVer = string.Format("{0}.{1}.{2}", appMajor, appMinor, appPatch);
                                TravUpdateCheckPage.ODUVer = string.Format("{0}.{1}.{2}", appMajor, appMinor, appPatch);
                                TravAboutPage.BootVer = string.Format("{0}.{1}.{2}", bootMajor, bootMinor, bootPatch);
                                // The "X" format prints the board ID in upper-case hex, so 418
                                // appears as "1A2".
                                TravAboutPage.BoardID = board_id.ToString("X");
                                TravAboutPage.BoardRev = board_rev.ToString();
                                TravAboutPage.SystemID = system_id.ToString();

                                // The top byte gives major, the next byte minor and the low 16
                                // bits patch. For example, 0x0102000A becomes "1.2.10".
                                byte major = (byte)((binaryVersion & 0xFF000000) >> 24);
                                byte minor = (byte)((binaryVersion & 0x00FF0000) >> 16);
                                UInt16 patch = (UInt16)(binaryVersion & 0x0000FFFF);
                                TravAboutPage.ODUBinaryVersion = string.Format("{0}.{1}.{2}", major, minor, patch);
                                TravAboutPage.Satellites = string.Format("{0}, {1}, {2}", PrimarySatellite / -100, Alt1Satellite / -100, Alt2Satellite / -100);
                                TravHomePage.satelliteConfig = new SatelliteConfig
                                {
                                    Primary = PrimarySatellite / -100,
                                    AltOne = Alt1Satellite / -100,
                                    AltTwo = Alt2Satellite / -100
                                };

                                // Five antenna IDs each set a display name, a provider string and
                                // a model number. Any other ID sets the first two to "UNKNOWN" and
                                // leaves the model number as it was.
                                if (antennaID.Equals(0xC))
                                {
                                    TravWifiSetupBasePage._displayName = "DISH WESTERN ARC";
                                    TravSettingsPage.antennaProvider = "DISH WESTERN ARC";
                                    TravAboutPage.ModelNumber = "SK2DISH WA";
                                }
                                else if (antennaID.Equals(0xD))
                                {
                                    TravWifiSetupBasePage._displayName = "SHAW";
                                    TravSettingsPage.antennaProvider = "SHAW";
                                    TravAboutPage.ModelNumber = "SK2SHAW";
                                }
                                else if (antennaID.Equals(0xE))
                                {
                                    TravWifiSetupBasePage._displayName = "DIRECTV SWM3";
                                    TravSettingsPage.antennaProvider = "DIRECTV SWM3"; 
                                    TravAboutPage.ModelNumber = "SK2SWM3";
                                }
                                else if (antennaID.Equals(0x10))
                                {
                                    TravWifiSetupBasePage._displayName = "DISH EASTERN ARC";
                                    TravSettingsPage.antennaProvider = "DISH EASTERN ARC";
                                    TravAboutPage.ModelNumber = "SK2DISH EA";
                                }
                                else if (antennaID.Equals(0x11))
                                {
                                    TravWifiSetupBasePage._displayName = "BELL";
                                    TravSettingsPage.antennaProvider = "BELL"; 
                                    TravAboutPage.ModelNumber = "SK2BELL";
                                }
                                else
                                {
                                    TravWifiSetupBasePage._displayName = "UNKNOWN";
                                    TravSettingsPage.antennaProvider = "UNKNOWN";
                                }
                                // Setup completion fires only on the first ODU info reply. Later
                                // replies still refresh every field above.
                                if (!setupComplete)
                                {
                                    setupComplete = true;
                                    setupCompleteHandler?.Invoke();
                                }
                                // The flag is set before the handler runs, so a pending
                                // CheckForODUInfo timer will not report false. Each reply also
                                // requests IDU information again, while the update handler is
                                // called once and then cleared.
                                oduInfoRetrieved = true;
                                GetIDUInformation();
                                _oduInfoUpdateCompleteHandler?.Invoke(true);
                                _oduInfoUpdateCompleteHandler = null;
                                
                                
                                
                                break;
                            }
                            #endregion
                        }

                        break;
                }
                #endregion
                    
                default:
                    break;
            }
        }
        

        /// <summary>
        /// Big-endian: the most significant byte goes first. For example, 4567 gives 00 00 11 D7,
        /// and -12233 gives FF FF D0 37.
        /// </summary>
        private List<byte> GetBytesForInt32(int value)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add(0x00);
            bytes.Add(0x00);
            bytes.Add(0x00);
            bytes.Add(0x00);

            bytes[0] = (byte)((value & 0xFF000000) >> 24);
            bytes[1] = (byte)((value & 0x00FF0000) >> 16);
            bytes[2] = (byte)((value & 0x0000FF00) >> 8);
            bytes[3] = (byte) (value & 0x000000FF);

            return bytes;
        }

        /// <summary>
        /// Keeps only the low 16 bits, high byte first. For example, -11000 gives D5 08, while
        /// 70000 (0x11170) loses its top bits and gives 11 70.
        /// </summary>
        private List<byte> GetBytesForInt16(int value)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add(0x00);
            bytes.Add(0x00);
            
            bytes[0] = (byte)((value & 0x0000FF00) >> 8);
            bytes[1] = (byte) (value & 0x000000FF);

            return bytes;
        }

        /// <summary>
        /// Reads four bytes big-endian into a signed int. A first byte of 0x80 or more gives a
        /// negative result, so 80 00 00 00 gives int.MinValue. The list must hold at least four
        /// bytes.
        /// </summary>
        private int GetIntFromInt32Bytes(List<byte> bytes)
        {
            return (Convert.ToInt32(bytes[0])) << 24 |
                   (Convert.ToInt32(bytes[1])) << 16 |
                   (Convert.ToInt32(bytes[2])) << 8 |
                Convert.ToInt32(bytes[3]);
        }

        /// <summary>
        /// Produces the same signed int as GetIntFromInt32Bytes for any input, so FF FF D5 08
        /// decodes to -11000. The satellite scaling in the ODU info case relies on this.
        /// </summary>
        private int GetUIntFromUInt32Bytes(List<byte> bytes)
        {
            return ((int) Convert.ToUInt32(bytes[0])) << 24 |
                   ((int) Convert.ToUInt32(bytes[1])) << 16 |
                   ((int) Convert.ToUInt32(bytes[2])) << 8 |
                   (int) Convert.ToUInt32(bytes[3]);
        }

        /// <summary>
        /// Both bytes are taken as unsigned, so the result ranges from 0 to 65535 and FF FF gives
        /// 65535 rather than -1.
        /// </summary>
        private int GetIntFromInt16Bytes(List<byte> bytes)
        {
            return (Convert.ToInt32(bytes[0])) << 8 |
                   Convert.ToInt32(bytes[1]);
        }

        /// <summary>
        /// Removes every character outside U+0000 to U+007F, so "Café" becomes "Caf". Null or empty
        /// input returns an empty string.
        /// </summary>
        private string StripUnicodeCharactersFromString(string inputValue)
        {
            if (string.IsNullOrEmpty(inputValue)) return string.Empty;

            return Regex.Replace(inputValue, @"[^\u0000-\u007F]", string.Empty);
        }

        /// <summary>
        /// Enables notifications on seven characteristics across the network, ODU, IDU and OTA
        /// services, then reads the ODU info characteristic. That reply marks setup complete and
        /// calls GetIDUInformation, whose answers come back on the IDU info characteristic enabled
        /// here.
        /// </summary>
        public void CompletedGattDiscovery(bool otaMode)
        {
            associatedPeripheral.EnableNotifications("6FAB02B8-092F-5491-B68E-4B3F00000004", "6FAB02B8-092F-5491-B68E-4B3F05000004");
            associatedPeripheral.EnableNotifications("6FAB02B8-092F-5491-B68E-4B3F00000004", "6FAB02B8-092F-5491-B68E-4B3F01000004");


            associatedPeripheral.EnableNotifications("6FAB02B8-092F-5491-B68E-4B3F00000008",
                "6FAB02B8-092F-5491-B68E-4B3F02000008");
            associatedPeripheral.EnableNotifications("6FAB02B8-092F-5491-B68E-4B3F00000007",
                "6FAB02B8-092F-5491-B68E-4B3F02000007");
            associatedPeripheral.EnableNotifications("6FAB02B8-092F-5491-B68E-4B3F00000007",
                "6FAB02B8-092F-5491-B68E-4B3F01000007");
            associatedPeripheral.EnableNotifications(
                "6FAB02B8-092F-5491-B68E-4B3F00000009", "6FAB02B8-092F-5491-B68E-4B3F03000009");
            associatedPeripheral.EnableNotifications(
                "6FAB02B8-092F-5491-B68E-4B3F00000009", "6FAB02B8-092F-5491-B68E-4B3F01000009");


            associatedPeripheral.ReadValue("6FAB02B8-092F-5491-B68E-4B3F00000008",
                "6FAB02B8-092F-5491-B68E-4B3F01000008");
        }

        /// <summary>
        /// Only writes a log line; nothing is sent to the peripheral.
        /// </summary>
        public void InitiatOtaMode()
        {
            Console.WriteLine("Prepare for OTA");
        }

        /// <summary>
        /// Closes the link through the peripheral directly. RequestDisconnect instead asks the
        /// device to disconnect with a GATT write.
        /// </summary>
        public void Disconnect()
        {
            associatedPeripheral.Disconnect();
        }
    }
}
