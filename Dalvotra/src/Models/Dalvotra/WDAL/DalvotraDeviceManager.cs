/*
 * Turns Bluetooth LE peripherals reported by a BLEManager into SmartWave, Traveler or SLMPro
 * device objects and raises found, connected and disconnected events for them. The advertised name
 * picks the device type: in targeted scans the caller's product picks the class and the MAC in the
 * name must match, and in other scans a server lookup by MAC decides it. Three dictionaries keyed
 * by peripheral ID hold raw peripherals, created devices and connected devices, and the BLE
 * callbacks move entries between them. A targeted search arms a timer that reports null unless a
 * connection arrives first. Setting PreOTA makes the next device created by discovery reconnect in
 * OTA mode and raise OnDeviceReadyForUpdate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalvotra.Models.Bluetooth;
using Dalvotra.Models.Bluetooth.DataStructures;
using Dalvotra.Models.Bluetooth.Interfaces;
using Dalvotra.Models.Dalvotra.Device.SLMPro;
using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Dalvotra.Models.Dalvotra.Device.Traveler;
using Xamarin.Forms;

namespace Dalvotra.Models.Dalvotra.WDAL
{
    public delegate void ConnectedDalvotraDevice(IDalvotraDevice device);
    public delegate void DisconnectedDalvotraDevice(IDalvotraDevice device);

    /// <summary>
    /// Targetted makes discovery connect only to a device whose MAC matches TargetMacAddress. Any
    /// other mode, including Inactive, takes the server-lookup path and reports devices through
    /// OnFoundDalvotraDevice.
    /// </summary>
    public enum ScanMode
    {
        Inactive,
        AutoConnect,
        Targetted,
        UserInitiated
    }

    public class DalvotraDeviceManager
    {
        public event FoundDalvotraDevice OnFoundDalvotraDevice;
        public event ConnectedDalvotraDevice OnConnectedDalvotraDevice;
        public event DisconnectedDalvotraDevice OnDisconnectedDalvotraDevice;
        public event DeviceReadyForUpdate OnDeviceReadyForUpdate;
        private event ConnectedToTargetDevice OnConnectedToTargetDevice;
        /// <summary>
        /// One-shot callback: the next disconnect outside PreOTA invokes it and then clears it. Its
        /// bool result is ignored.
        /// </summary>
        public Func<bool> _disconnectHandler;
        
        /// <summary>
        /// Filled by the connect callback and emptied per ID on disconnect. GetConnectedDevices
        /// reads from this map.
        /// </summary>
        private Dictionary<String, IDalvotraDevice> connectedDalvotraDevices = new Dictionary<String, IDalvotraDevice>();
        /// <summary>
        /// Seen-set for discovery: an ID already here is skipped, so each peripheral is handled
        /// once until a disconnect or RemoveDevices removes it.
        /// </summary>
        private Dictionary<String, PeripheralData> discoveredBluetoothDevices = new Dictionary<String, PeripheralData>();
        /// <summary>
        /// Devices created during discovery, looked up when BLE reports a connection. An entry is
        /// dropped once GATT discovery completes for a connected device.
        /// </summary>
        private Dictionary<String, IDalvotraDevice> discoveredDalvotraDevices = new Dictionary<String, IDalvotraDevice>();

        public IDalvotraDevice selectedDalvotraDevice;

        private BLEManager bleManager = new BLEManager();
        
        public ScanMode scanMode = ScanMode.Inactive;

        private string TargetMacAddress;
        /// <summary>
        /// Set only by HandleTargettedConnection. The search timeout reads it to decide whether to
        /// report failure.
        /// </summary>
        private bool didConnect = false;
        /// <summary>
        /// Each search increments this and its timer captures the new value, so only the latest
        /// search's timer can fire. For example, search A gets 1 and search B, started 5 s later,
        /// gets 2; when A's timer runs at 10 s it sees 1 != 2 and returns false without calling the
        /// timeout.
        /// </summary>
        private int searchGeneration = 0;
        /// <summary>
        /// Set in the non-targeted discovery path and cleared by resetFoundDevice 250 ms later.
        /// </summary>
        private bool deviceFound = false;
        public TargettedProduct product;

        /// <summary>
        /// The single handler that ConnectDalvotraDevice last added to OnConnectedDalvotraDevice,
        /// kept so the next call can detach it.
        /// </summary>
        private ConnectedDalvotraDevice currentConnectionHandler = null;
        

        /// <summary>
        /// Normal is the default. BeginOTAFor moves to PreOTA and HandleOtaConnection moves to OTA.
        /// Any state other than Normal is passed as true to CompletedGattDiscovery.
        /// </summary>
        public enum DeviceManagerState
        {
            PreOTA = 0,
            OTA = 1,
            PostOTA = 2,
            Normal = 3,
        };

        private DeviceManagerState deviceManagerState = DeviceManagerState.Normal;
        
        public DalvotraDeviceManager()
        {
            // The BLE callbacks are wired here, before any scan can start, so no discovery is
            // missed.
            SetupEventHandlers();
        }

        public bool SetupForDisconnect(Func<bool> disconnectHandler)
        {
            // Replaces any handler already set. It stays until it fires once or RemoveDisconnect
            // clears it.
            _disconnectHandler = disconnectHandler;
            return true;
        }

        public bool RemoveDisconnect()
        {
            _disconnectHandler = null;
            return true;
        }
        /// <summary>
        /// Returns a new list, so changing it does not affect the connected-device map.
        /// </summary>
        public List<IDalvotraDevice> GetConnectedDevices()
        {
            List<IDalvotraDevice> list = new List<IDalvotraDevice>();

            foreach (KeyValuePair<String, IDalvotraDevice> entry in connectedDalvotraDevices)
            {
                list.Add(entry.Value);
            }


            return list;
        }
        
        /// <summary>
        /// The order matters: the seen-set is cleared so peripherals found earlier are processed
        /// again, and the target and callback are stored before scanning starts so early
        /// discoveries can match them. A null MacAddress throws at ToLower.
        /// </summary>
        public void SearchAndConnectTo(string MacAddress, ConnectedToTargetDevice connectedToTargetDevice, TargettedProduct targettedProduct )
        {
            product = targettedProduct;
            didConnect = false;
            RemoveDevices();
            TargetMacAddress = MacAddress.ToLower();
            OnConnectedToTargetDevice = connectedToTargetDevice;
            FindDalvotraDevices(ScanMode.Targetted);
            int generation = ++searchGeneration;
            // StartTimer repeats only while its callback returns true. Both outcomes here return
            // false, so this runs once after 10 s.
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(10), () => generation == searchGeneration ? SearchAndConnectTimeout() : false);
        }

        /// <summary>
        /// Same as SearchAndConnectTo but with an 8-second timeout.
        /// </summary>
        public void waitForReconnection(string MacAddress, ConnectedToTargetDevice connectedToTargetDevice, TargettedProduct targettedProduct)
        {
            product = targettedProduct;
            didConnect = false;
            RemoveDevices();
            TargetMacAddress = MacAddress.ToLower();
            OnConnectedToTargetDevice = connectedToTargetDevice;
            FindDalvotraDevices(ScanMode.Targetted);
            int generation = ++searchGeneration;
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(8), () => generation == searchGeneration ? SearchAndConnectTimeout() : false);
        }

        public void RemoveDevices()
        {
            // Clears only the raw peripheral seen-set; created and connected devices stay.
            discoveredBluetoothDevices.Clear();
        }
        
        /// <summary>
        /// Reports failure to the caller as a null device. Scanning is not stopped here.
        /// </summary>
        private bool SearchAndConnectTimeout()
        {
            if (!didConnect)
            {
                OnConnectedToTargetDevice?.Invoke(null);
            }
            return false;
        }

        private void SetupEventHandlers()
        {
            
            // The ID is recorded before the name check, so a peripheral with no name is also never
            // revisited until it is removed from the seen-set.
            bleManager.OnDisoveredPeripheral += async (PeripheralData peripheral) =>
            {
                if (discoveredBluetoothDevices.ContainsKey(peripheral.ID)) return;
                discoveredBluetoothDevices[peripheral.ID] = peripheral;
                IDalvotraDevice dalvotraDevice = null;
                
                if (peripheral.name == null) return;
                // A peripheral advertising exactly "UKNOWN" becomes a SmartWave that is reported
                // as found in every scan mode, with no MAC check.
                if (peripheral.name == "UKNOWN")
                {
                    SmartWave device = new SmartWave(new Bluetooth.Peripheral(peripheral.ID, peripheral.name, bleManager), peripheral.ID);
                    OnFoundDalvotraDevice?.Invoke(device);
                    dalvotraDevice = device;
                    discoveredDalvotraDevices[peripheral.ID] = device;
                }
                else if (peripheral.name.Length.Equals(20))
                {
                    //  Determine which type of device
                    if(scanMode == ScanMode.Targetted)
                    {
                        // In targeted mode the product argument, not a server lookup, chooses the
                        // class. Names of exactly 20 characters carry a 12-character MAC at
                        // offsets 8 to 19, which is compared with TargetMacAddress. The device is
                        // stored even when the MAC does not match.
                        if(TargetMacAddress != null && TargetMacAddress != null)
                        {
                            if(product.Equals(TargettedProduct.Smartwave))
                            {
                                SmartWave device = new SmartWave(new Bluetooth.Peripheral(peripheral.ID, peripheral.name, bleManager), peripheral.ID);
                                device.MacAddress = peripheral.name.Substring(8, 12);
                                device.Name = "Dalvotra Device";
                                device.thumbnail = "N/A";
                                if (device.MacAddress.Equals(TargetMacAddress, StringComparison.OrdinalIgnoreCase))
                                {
                                    // This only issues the connect request. Success arrives later
                                    // through OnConnectedPeripheral, which invokes
                                    // HandleTargettedConnection.
                                    ConnectDalvotraDevice(device, new ConnectedDalvotraDevice(HandleTargettedConnection));
                                }
                                discoveredDalvotraDevices[peripheral.ID] = device;
                                // One-shot timer: resetFoundDevice returns false.
                                Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(250), resetFoundDevice);
                            }
                            else
                            {
                                Traveler device = new Traveler(new Bluetooth.Peripheral(peripheral.ID, peripheral.name, bleManager), peripheral.ID);
                                device.MacAddress = peripheral.name.Substring(8, 12);
                                device.Name = "Dalvotra Device";
                                device.thumbnail = "N/A";
                                if (device.MacAddress.Equals(TargetMacAddress, StringComparison.OrdinalIgnoreCase))
                                {
                                    ConnectDalvotraDevice(device, new ConnectedDalvotraDevice(HandleTargettedConnection));
                                }
                                discoveredDalvotraDevices[peripheral.ID] = device;
                                Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(250), resetFoundDevice);
                            }
                        }
                    }
                    else
                    {
                        deviceFound = true;
                        String serial = peripheral.name.Substring(0, 7);
                        String mac = peripheral.name.Substring(8, 12);


                        // Only MACs starting with this prefix are looked up on the server. Any
                        // other name just schedules the deviceFound reset.
                        if (mac.StartsWith("00171A", StringComparison.OrdinalIgnoreCase))
                        {
                            // The lookup runs on a worker thread through Task.Run and is awaited,
                            // so the rest of this handler continues only after the server answers,
                            // and other BLE events may be handled meanwhile.
                            QRDetailsV2 result = await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetQRDetails(mac));
                            // A null id or the literal "error" counts as a failed lookup, and no
                            // device is created.
                            if(result.id != null && !result.id.Equals("error"))
                            {
                                if (result.variant != null)
                                {
                                    if (result.qrCodeType != null && result.qrCodeType.description != null && result.qrCodeType.description.onboarding_processes != null && result.qrCodeType.description.onboarding_processes.Length > 0)
                                    {

                                        // The first onboarding process chooses the class: "BLE"
                                        // (case-sensitive) gives a SmartWave, "Travler" (any case)
                                        // gives a Traveler, and anything else creates nothing.
                                        if (result.qrCodeType.description.onboarding_processes[0].Equals("BLE"))
                                        {
                                            SmartWave device = new SmartWave(new Bluetooth.Peripheral(peripheral.ID, peripheral.name, bleManager), peripheral.ID);
                                            device.MacAddress = peripheral.name.Substring(8, 12);
                                            device.Name = "Dalvotra Device";
                                            device.thumbnail = "N/A";
                                            // The placeholder name and thumbnail set above stay
                                            // unless the server supplies a short_title or a
                                            // thumbnail filename.
                                            if (result.variant.product != null && result.variant.product.short_title != null)
                                            {
                                                device.Name = result.variant.product.short_title;
                                            }
                                            if (result.variant.product != null && result.variant.product.thumbnail != null && result.variant.product.thumbnail.filename != null)
                                            {
                                                device.thumbnail = result.variant.product.thumbnail.filename;
                                            }
                                            // scanMode is read again after the await, so a
                                            // targeted search started while the lookup was pending
                                            // makes this device connect on a MAC match instead of
                                            // being reported.
                                            if (scanMode == ScanMode.Targetted)
                                            {
                                                if (TargetMacAddress != null && TargetMacAddress != null && device.MacAddress.Equals(TargetMacAddress, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    ConnectDalvotraDevice(device, new ConnectedDalvotraDevice(HandleTargettedConnection));
                                                }
                                            }
                                            else
                                            {
                                                OnFoundDalvotraDevice?.Invoke(device);
                                            }
                                            dalvotraDevice = device;
                                            discoveredDalvotraDevices[peripheral.ID] = device;
                                            Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(250), resetFoundDevice);
                                        }
                                        else if (result.qrCodeType.description.onboarding_processes[0].Equals("Travler", StringComparison.OrdinalIgnoreCase))
                                        {
                                            Traveler device = new Traveler(new Bluetooth.Peripheral(peripheral.ID, peripheral.name, bleManager), peripheral.ID);
                                            device.MacAddress = peripheral.name.Substring(8, 12);
                                            device.Name = "Dalvotra Device";
                                            device.thumbnail = "N/A";
                                            if (result.variant.product != null && result.variant.product.short_title != null)
                                            {
                                                device.Name = result.variant.product.short_title;
                                            }
                                            if (result.variant.product != null && result.variant.product.thumbnail != null && result.variant.product.thumbnail.filename != null)
                                            {
                                                device.thumbnail = result.variant.product.thumbnail.filename;
                                            }
                                            if (scanMode == ScanMode.Targetted)
                                            {
                                                if (TargetMacAddress != null && TargetMacAddress != null && device.MacAddress.Equals(TargetMacAddress, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    ConnectDalvotraDevice(device, new ConnectedDalvotraDevice(HandleTargettedConnection));
                                                }
                                            }
                                            else
                                            {
                                                OnFoundDalvotraDevice?.Invoke(device);
                                            }
                                            discoveredDalvotraDevices[peripheral.ID] = device;
                                            Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(250), resetFoundDevice);
                                        }
                                        else
                                        {
                                            Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(250), resetFoundDevice);
                                            //  If neither
                                        }
                                    }
                                    else
                                    {
                                        Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(250), resetFoundDevice);
                                    }
                                }
                                else
                                {
                                    Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(250), resetFoundDevice);
                                }
                            }
                            else
                            {
                                Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(250), resetFoundDevice);
                            }
                        }
                        else
                        {
                            // Every exit from the non-targeted path schedules the reset, so
                            // deviceFound always returns to false 250 ms later, whatever the
                            // lookup gave.
                            Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(250), resetFoundDevice);
                        }
                    }
                    
                }
                
                // This check does not depend on the 20-character branch. SLM devices are reported
                // in every mode, and in targeted mode they also connect when their MacAddress
                // matches.
                if (peripheral.name == "SLM PRO" || peripheral.name == "SLM")
                {
                    SLMPro device = new SLMPro(new Bluetooth.Peripheral(peripheral.ID, peripheral.name, bleManager), peripheral.ID);
                    OnFoundDalvotraDevice?.Invoke(device);
                    if (scanMode == ScanMode.Targetted && device.MacAddress.Equals(TargetMacAddress, StringComparison.OrdinalIgnoreCase))
                        ConnectDalvotraDevice(device, new ConnectedDalvotraDevice(HandleTargettedConnection));
                    dalvotraDevice = device;
                    discoveredDalvotraDevices[peripheral.ID] = device;
                }
                // dalvotraDevice is non-null only when this handler created a SmartWave or an
                // SLMPro. In PreOTA, scanning stops, this thread blocks for 2 s, the BLE manager
                // switches to OTA mode, and the device is connected with the OTA handler.
                if (deviceManagerState == DeviceManagerState.PreOTA && dalvotraDevice != null)
                {
                    bleManager.StopScan();
                    System.Console.WriteLine("Try to reconnect dalvotra devices");
                    System.Threading.Thread.Sleep(2000);
                    bleManager.EnableOtaMode();
                    ConnectDalvotraDevice(dalvotraDevice, new ConnectedDalvotraDevice(HandleOtaConnection));
                }
                
            };

            bleManager.OnConnectedPeripheral += (String peripheralID) =>
            {
                // Connections for peripherals with no created device are ignored.
                if (!discoveredDalvotraDevices.ContainsKey(peripheralID)) return;
                System.Console.WriteLine("DalvotraDeviceManager: Connected " + peripheralID);
                // The map update and the event run on the main thread, so subscribers, including
                // the handler added by ConnectDalvotraDevice, run there.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    connectedDalvotraDevices[peripheralID] = discoveredDalvotraDevices[peripheralID];
                    OnConnectedDalvotraDevice?.Invoke(connectedDalvotraDevices[peripheralID]);
                });

            };

            bleManager.OnPeripheralDisconnected += (String peripheralID) =>
            {
                // Removing the ID from the seen-set lets the same peripheral be processed again
                // when it advertises next.
                if (discoveredBluetoothDevices.ContainsKey(peripheralID))
                {
                    discoveredBluetoothDevices.Remove(peripheralID);
                }
                if (connectedDalvotraDevices.ContainsKey(peripheralID))
                {
                    connectedDalvotraDevices.Remove(peripheralID);
                }

                if (deviceManagerState == DeviceManagerState.PreOTA)
                {
                    // In PreOTA a disconnect restarts scanning, so the device is found again and
                    // the discovery handler makes the OTA connection.
                    FindDalvotraDevices(ScanMode.UserInitiated);
                }
                else
                {
                    System.Console.WriteLine("PERIPHERAL DISCONNECTED");
                    if(_disconnectHandler != null)
                    {
                        _disconnectHandler?.Invoke();
                        // Cleared after one call, so SetupForDisconnect must be called again
                        // before a later disconnect can be handled.
                        _disconnectHandler = null;
                    }
                }
            };

            bleManager.OnNewCharacteristicValue += (String peripheralID, String serviceUuid, String characteristicUuid, Byte[] data) =>
            {
 
            };
            bleManager.OnWroteCharacteristicValue += (PeripheralData peripheral, String characteristicUuid) =>
            {

            };
            bleManager.OnUpdatedCharacteristicNotificationState += (PeripheralData peripheral, String characteristicUuid) =>
            {

            };
            bleManager.OnCompletedGattDiscovery += (String peripheralID) =>
            {
                if(connectedDalvotraDevices.ContainsKey(peripheralID))
                {
                    System.Console.WriteLine("DalvotraDeviceManager: Completed Gatt Discovery");
                    // The flag tells the device whether an OTA flow is in progress.
                    connectedDalvotraDevices[peripheralID].CompletedGattDiscovery(deviceManagerState != DeviceManagerState.Normal);
                    if (discoveredDalvotraDevices.ContainsKey(peripheralID))
                    {
                        // After this, a later connect event for this ID is ignored until discovery
                        // creates the device again.
                        discoveredDalvotraDevices.Remove(peripheralID);
                    }
                }
                
            };
        }



        /// <summary>
        /// Returns false so the 250 ms timer that calls it fires only once.
        /// </summary>
        public bool resetFoundDevice()
        {
            deviceFound = false;
            return false;
        }

        public void HandleOtaConnection(IDalvotraDevice device)
        {
            selectedDalvotraDevice = device;
            // The event is invoked directly, without a null check, so a subscriber must be
            // attached before the OTA connection completes.
            OnDeviceReadyForUpdate(device);
            deviceManagerState = DeviceManagerState.OTA;
        }

        private void HandleTargettedConnection(IDalvotraDevice device)
        {
            // Setting didConnect first keeps the pending timeout from also reporting null.
            // Scanning then stops and the device goes to the caller's callback.
            didConnect = true;
            StopSearch();
            OnConnectedToTargetDevice?.Invoke(device);
        }

        public void BeginOTAFor(IDalvotraDevice dalvotraDevice)
        {
            // Only the state changes. The next device that discovery creates, or the rescan after
            // a disconnect, drives the OTA connection.
            deviceManagerState = DeviceManagerState.PreOTA;
        }

        public void FindDalvotraDevices(ScanMode mode)
        {
            // The mode is set before scanning starts so the discovery callbacks read the new
            // value.
            scanMode = mode;
            bleManager.StartScan(null);
        }

        public void StopSearch()
        {
            bleManager.StopScan();
            // Setting Inactive puts any discoveries still in flight on the non-targeted path.
            scanMode = ScanMode.Inactive;
        }

        public void ConnectDalvotraDevice(IDalvotraDevice dalvotraDevice, ConnectedDalvotraDevice connectedDalvotraDevice)
        {
            // Detaching the previous handler keeps at most one such subscription. The one added
            // here still fires for any later connection, of any device, until the next call
            // replaces it.
            if (currentConnectionHandler != null)
            {
                OnConnectedDalvotraDevice -= currentConnectionHandler;
            }
            currentConnectionHandler = connectedDalvotraDevice;
            OnConnectedDalvotraDevice += connectedDalvotraDevice;
            System.Console.WriteLine("DalvotraDeviceManager: Attempt Connection To " + dalvotraDevice);
            // selectedDalvotraDevice is set after the connect request is issued.
            bleManager.ConnectPeripheral(dalvotraDevice.DeviceID);
            selectedDalvotraDevice = dalvotraDevice;
        }

        public void DisconnectDalvotraDevice(IDalvotraDevice dalvotraDevice)
        {
           
            // Map cleanup and disconnect callbacks happen later, when BLE reports the
            // disconnection through OnPeripheralDisconnected.
            bleManager.Disconnect(dalvotraDevice.DeviceID);
        }
    }
}
