/*
 * Runs Bluetooth LE scanning and connection management on Android and passes peripheral events on
 * to shared listeners. The class is its own scan callback, so scan results arrive in OnScanResult.
 * That method records each new device address in discoveredPeripherals and raises
 * OnDiscoveredPeripheral once per address per scan. ConnectPeripheral builds a BLEPeripheral from
 * a recorded result, subscribes to its events and, once the connection succeeds, moves the entry
 * into connectedPeripherals. Reads, writes and notification requests are routed by address to that
 * peripheral. Its disconnection, discovery and value events are raised again through this
 * controller's own events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Java.Util;
using Xamarin.Forms;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Dalvotra.Models.Bluetooth.DataStructures;
using Dalvotra.Models.Bluetooth.Interfaces;

namespace Dalvotra.Droid.Bluetooth
{
    /// <summary>
    /// Derives from ScanCallback so the same instance can be passed to StartScan and StopScan;
    /// Android stops the scan tied to that exact callback object.
    /// </summary>
    public class BLECentralController : ScanCallback, IBLECentralController
    {
        private Task scanTask;
        /// <summary>
        /// Set by EnableOTAMode and copied onto the target peripheral before every WriteValue; no
        /// method here sets it back to false.
        /// </summary>
        private bool otaMode = false;
        private bool performingScan = false;
        private bool bleReady = false;
        private bool pendingScanRequest = false;
        protected BluetoothManager bleManager;
        protected BluetoothAdapter bleAdapter;
        public event DiscoveredPeripheral OnDiscoveredPeripheral;
        public event ConnectedPeripheral OnConnectedPeripheral;
        public event PeripheralDisconnected OnPeripheralDisconnected;
        public event CompletedGattDiscovery OnCompletedGattDiscovery;
        public event NewCharacteristicValue OnNewCharacteristicValue;
        public event BLEReady OnBleReady;

        public void EnableOTAMode()
        {
            otaMode = true;
        }

        /// <summary>
        /// Keyed by device address. Entries are added only from the success callback in
        /// ConnectPeripheral and removed in HandlePeripheralDisconnection.
        /// </summary>
        private Dictionary<string, BLEPeripheral> connectedPeripherals = new Dictionary<string, BLEPeripheral>();
        /// <summary>
        /// Results of the current scan, keyed by device address. It serves as the de-duplication
        /// set for OnScanResult and as the lookup for ConnectPeripheral, so a device must be seen
        /// in a scan before it can be connected.
        /// </summary>
        private Dictionary<string, ScanResult> discoveredPeripherals = new Dictionary<string, ScanResult>();

        public int scanInterval = 10000;

        /// <summary>
        /// Takes the adapter from the application context's BluetoothManager. The coarse location
        /// check only logs its outcome, and construction goes on either way.
        /// </summary>
        public BLECentralController()
        {
            Context context = Android.App.Application.Context;

            bleManager = (BluetoothManager)context.GetSystemService(Context.BluetoothService);
            bleAdapter = bleManager.Adapter;
            if (ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted)
            {
                Console.WriteLine("BLECentralController: We do have required permissions");
            }
            else
            {
                Console.WriteLine("BLECentralController: Do not have required permissions");
            }
        }

        private void SetupHandlers()
        {
          
        }
        public override void OnScanFailed([GeneratedEnum] ScanFailure errorCode)
        {
            base.OnScanFailed(errorCode);
            // Clearing the flag lets the next StartScan call start a new scan.
            performingScan = false;
            Console.WriteLine("BLECentralController: scan falied " + errorCode);
        }

        /// <summary>
        /// Reports each address once per scan. When a device is seen twice, the second result is
        /// logged and dropped, and the first ScanResult is the one kept for connecting.
        /// </summary>
        public override void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
            base.OnScanResult(callbackType, result); 
            if (discoveredPeripherals.ContainsKey(result.Device.Address)) { // Peripheral already known
                Console.WriteLine("Don't report " + result.Device.Name);
                return;
            }
            Console.WriteLine("Report " + result.Device.Name);
            discoveredPeripherals[result.Device.Address] = result;
            // The result is stored before this check, so a device found while nobody listens can
            // still be connected. It is not reported again until the next StartScan clears the
            // dictionary.
            if (OnDiscoveredPeripheral != null) { // If we have the event handler listeing
                //Create new peripheral data
                PeripheralData discoveredPeripheral = new PeripheralData()
                {
                    name = result.Device.Name,
                    ID = result.Device.Address
                };
                //Invoke Event
                OnDiscoveredPeripheral(discoveredPeripheral);
            }
        }

        async private Task StartScanning()
        {
            Console.WriteLine("BLECentralController: Start scanning for BLE Devices");
            BluetoothLeScanner scanner = bleAdapter.BluetoothLeScanner;
            // Without a scanner, the flag set by StartScan is cleared here so that a later
            // StartScan can try again.
            if (scanner == null)
            {
                performingScan = false;
                return;
            }
            // From here on, results arrive asynchronously through OnScanResult and OnScanFailed on
            // this object.
            scanner.StartScan(this);
        }

        /// <summary>
        /// Calls made while a scan is marked as running are ignored. StopScan, ConnectPeripheral,
        /// OnScanFailed or a missing scanner must clear the flag before a new scan can start. Each
        /// new scan forgets earlier results, so every device is reported again.
        /// </summary>
        public void StartScan()
        {
            if (performingScan == false)
            {
                performingScan = true;
                Console.WriteLine("BLECentralController: Start Scanning");
                discoveredPeripherals.Clear();
                scanTask = StartScanning();
            }
        }

        public void StopScan()
        {
            Console.WriteLine("BLECentralController: Stop scanning");
            performingScan = false;
            // When the adapter has no scanner, the null-conditional call skips the stop, but the
            // flag has already been cleared.
            bleAdapter.BluetoothLeScanner?.StopScan(this);
        }

        /// <summary>
        /// Scanning is stopped before connecting. An ID that is not in discoveredPeripherals
        /// returns silently and raises no event.
        /// </summary>
        public void ConnectPeripheral(string peripheralID)
        {
            Console.WriteLine("BLEManager: Connect");
            performingScan = false;
            bleAdapter.BluetoothLeScanner?.StopScan(this);
            if (!discoveredPeripherals.ContainsKey(peripheralID))
            {
                return;
            }
            // The three subscriptions are made before Connect so that no event from the new link
            // is missed; HandlePeripheralDisconnection removes them again.
            BLEPeripheral newPeripheral = new BLEPeripheral(discoveredPeripherals[peripheralID].Device);
            newPeripheral.OnCompletedGattDiscovery += HandleGattDiscoveryCompleted;
            newPeripheral.OnDisconnected += HandlePeripheralDisconnection;
            newPeripheral.OnCharValueUpdate += HandleCharValueUpdate;
            // The peripheral stores this lambda and runs it from its connection callback. On
            // success the entry moves from the discovered dictionary to the connected one before
            // OnConnectedPeripheral fires, so a listener can call WriteValue or ReadValue straight
            // away.
            newPeripheral.Connect((Boolean success) =>
            {
                if (success)
                {
                    connectedPeripherals[peripheralID] = newPeripheral;
                    discoveredPeripherals.Remove(peripheralID);
                    OnConnectedPeripheral?.Invoke(peripheralID);
                }
                return false;
            });
            
        }
        /// <summary>
        /// Passes the disconnection on and removes the entry. The unsubscribe and removal steps sit
        /// inside the listener check, so they run only while something listens to
        /// OnPeripheralDisconnected.
        /// </summary>
        private void HandlePeripheralDisconnection(string peripheralid)
        {
            if (OnPeripheralDisconnected != null)
            {
                OnPeripheralDisconnected(peripheralid);
                if (connectedPeripherals.ContainsKey(peripheralid))
                {
                    connectedPeripherals[peripheralid].OnCharValueUpdate -= HandleCharValueUpdate;
                    connectedPeripherals[peripheralid].OnCompletedGattDiscovery -= HandleGattDiscoveryCompleted;
                    connectedPeripherals[peripheralid].OnDisconnected -= HandlePeripheralDisconnection;
                    connectedPeripherals.Remove(peripheralid);
                }
                if (discoveredPeripherals.ContainsKey(peripheralid))
                {
                    discoveredPeripherals.Remove(peripheralid);
                }
            }
        }

        /// <summary>
        /// Passes the event on unchanged; if no listener is attached, it is dropped.
        /// </summary>
        private void HandleGattDiscoveryCompleted(string peripheralid)
        {
            if (OnCompletedGattDiscovery != null)
            {
                OnCompletedGattDiscovery(peripheralid);
            }
        }

        /// <summary>
        /// Raised for both read results and notifications from any connected peripheral.
        /// </summary>
        private void HandleCharValueUpdate(string peripheralID, string serviceUuid, string characteristicUuid, byte[] data)
        {
            if (OnNewCharacteristicValue != null)
            {
                OnNewCharacteristicValue(peripheralID, serviceUuid, characteristicUuid, data);
            }
        }

        /// <summary>
        /// Clears all scan results, so a new scan is needed before ConnectPeripheral can reach any
        /// device. Here the link is only asked to disconnect; the dictionary entry is removed
        /// later, when the peripheral reports the disconnection through
        /// HandlePeripheralDisconnection.
        /// </summary>
        public void DisconnectPeripheral(string peripheralID)
        {
            Console.WriteLine("BLEManager: Force Disconnection");
            discoveredPeripherals.Clear();
            if (connectedPeripherals.ContainsKey(peripheralID))
            {
                connectedPeripherals[peripheralID].gatt.Disconnect();
            }
        }
        /// <summary>
        /// Unknown IDs are logged and ignored. The write is queued on the peripheral rather than
        /// sent at once.
        /// </summary>
        public void WriteValue(string peripheralID, string serviceUuid, string characteristicUuid, byte[] data)
        {
            if (connectedPeripherals.ContainsKey(peripheralID))
            {
                connectedPeripherals[peripheralID].otaMode = otaMode;
                connectedPeripherals[peripheralID].WriteValue(serviceUuid, characteristicUuid, data);
            }
            else
            {
                Console.WriteLine("No matching peripheral");
            }
        }
        /// <summary>
        /// The value comes back later through OnNewCharacteristicValue, not as a return value.
        /// Unknown IDs are dropped without a log line.
        /// </summary>
        public void ReadValue(string peripheralID, string serviceUuid, string characteristicUuid)
        {
            Console.WriteLine("BLECentralController: Read characteristic");
            if (connectedPeripherals.ContainsKey(peripheralID))
            {
                connectedPeripherals[peripheralID].ReadValue(serviceUuid, characteristicUuid);
            }
        }
        /// <summary>
        /// Queued on the peripheral. Once the device notifies, the values arrive as
        /// OnNewCharacteristicValue events.
        /// </summary>
        public void EnableNotifications(string peripheralID, string serviceUuid, string characteristicUuid)
        {
            Console.WriteLine("BLECentralController: Try to enable notifications for " + peripheralID);
            if (connectedPeripherals.ContainsKey(peripheralID))
            {
                connectedPeripherals[peripheralID].EnableNotifications(serviceUuid, characteristicUuid);
            }
            else
            {
                Console.WriteLine("No match" );
            }
        }
        public void DisableNotifications(string peripheralID, string serviceUuid, string characteristicUuid)
        {
            Console.WriteLine("BLECentralController: Try to enable notifications for " + peripheralID);
            if (connectedPeripherals.ContainsKey(peripheralID))
            {
                connectedPeripherals[peripheralID].DisableNotifications(serviceUuid, characteristicUuid);
            }
            else
            {
                Console.WriteLine("No match");
            }
        }
    }
}
