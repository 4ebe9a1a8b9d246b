using Dalvotra.Models.GenericTypes;
using Dalvotra.Models.Bluetooth.Interfaces;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Dalvotra.Models.Bluetooth
{
    /// <summary>
    /// Keeps peripherals by ID string; a peripheral moves out of the discovered set once it
    /// connects.
    /// </summary>
    public class BLEManager
    {
        /// <summary>
        /// Static and not set here; it must be assigned before any BLEManager is built, because
        /// SetupHandlers subscribes to it.
        /// </summary>
        public static IBLECentralController bleCentral;
        private Dictionary<string, DataStructures.PeripheralData> discoveredPeripherals = new Dictionary<string, DataStructures.PeripheralData>();
        private Dictionary<string, Peripheral> connectedPeripherals = new Dictionary<string, Peripheral>();

        /// <summary>
        /// Static, so one handler set per peripheral ID is shared by every BLEManager. An entry
        /// exists only from connect until disconnect.
        /// </summary>
        public static Dictionary<string, EventElement<DataStructures.CharacteristicUpdate>> characteristicUpdateHandlers = new Dictionary<string, EventElement<DataStructures.CharacteristicUpdate>>();

        public BLEManager()
        {
            SetupHandlers();
        }

        public void EnableOtaMode()
        {
            bleCentral.EnableOTAMode();
        }

        public event Interfaces.DiscoveredPeripheral OnDisoveredPeripheral;
        public event Interfaces.ConnectedPeripheral OnConnectedPeripheral;
        public event Interfaces.PeripheralDisconnected OnPeripheralDisconnected;
        public event Interfaces.NewCharacteristicValue OnNewCharacteristicValue;
        public event Interfaces.WroteCharacteristicValue OnWroteCharacteristicValue;
        public event Interfaces.UpdatedCharacteristicNotificationState OnUpdatedCharacteristicNotificationState;
        public event Interfaces.CompletedGattDiscovery OnCompletedGattDiscovery;

        private void SetupHandlers()
        {
            bleCentral.OnDiscoveredPeripheral += (peripheralData) =>
            {
                // The first report for an ID is kept and later reports are ignored until the next
                // scan clears the set.
                if (discoveredPeripherals.ContainsKey(peripheralData.ID))
                {
                    return;
                }

                // Add to discovered peripherals
                discoveredPeripherals[peripheralData.ID] = peripheralData;
                System.Console.WriteLine("Report " + peripheralData.name);

                // Invoke the discover peripherall parameters if its not null
                OnDisoveredPeripheral?.Invoke(peripheralData);
            };

            // Calls once the peripheralData is connected
            bleCentral.OnConnectedPeripheral += (peripheralID) =>
            {
                // Check if the discovered Peripherals contains the ID or not
                if (discoveredPeripherals.ContainsKey(peripheralID))
                {
                    // Remove the connected peripheral from the discovered ones
                    discoveredPeripherals.Remove(peripheralID);
                    // Only peripherals found in the current scan are handled; a connect for an
                    // unknown ID is ignored, gets no handler entry and raises no event.
                    System.Console.WriteLine("BLEManager: Connected peripheral " + peripheralID);

                    // Assign the Initialize the Event Element
                    characteristicUpdateHandlers[peripheralID] = new EventElement<DataStructures.CharacteristicUpdate>();
                    // Invoke actions if OnConnected Peripheral is not null
                    OnConnectedPeripheral?.Invoke(peripheralID);
                }
            };

            //Calls once the peripheral disconnects from the device
            bleCentral.OnPeripheralDisconnected += (peripheralID) =>
            {
                /// Check if the deiscovred peripehral is contained in peripheralID
                if (discoveredPeripherals.ContainsKey(peripheralID))
                {
                    // Remove peripheral if peripheraID is in discovered peripherals
                    discoveredPeripherals.Remove(peripheralID);
                }
                /// Return if there is no update handler for the peripheralID
                if (!characteristicUpdateHandlers.ContainsKey(peripheralID)) {
                    // With no handler entry the peripheral was never marked connected here, so no
                    // disconnect event is raised.
                    return;
                }

                // Remove the peripherals from characteristicUpdateHandlers
                characteristicUpdateHandlers.Remove(peripheralID);
                // Invoke the action once the peripheral is disconneted
                OnPeripheralDisconnected?.Invoke(peripheralID);
                // Display the messages at console
                System.Console.WriteLine("BLEManager: Disconnected peripheral" + peripheralID);
            };

            /// Invoke the action once the gatt discovery is updated
            bleCentral.OnCompletedGattDiscovery += (peripheralID) =>
            {
                // Display console messge
                System.Console.WriteLine("BLEManager: Completed gatt discovery" + peripheralID);
                // Invoke the OnGattDiscovery once ti is neither null
                OnCompletedGattDiscovery?.Invoke(peripheralID);
            };

            /// Invoke if the characteristic has been updated
            bleCentral.OnNewCharacteristicValue += (peripheralID, serviceUuid, characteristicUuid, data) =>
            {
                /// Initialize variable to characteristic update
                var update = new DataStructures.CharacteristicUpdate()
                {
                    characteristicUuid = characteristicUuid,
                    serviceUuid = serviceUuid,
                    data = data
                };
                /// Dispatch the update to the handlers on the main thread
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Runs later on the main thread. If the peripheral disconnected in the
                    // meantime, or was never registered, the update is not dispatched.
                    if (BLEManager.characteristicUpdateHandlers.TryGetValue(peripheralID, out var handlers))
                    {
                        handlers.Dispatch(update);
                    }
                });
                /// Invoke the new characteristic value event
                OnNewCharacteristicValue?.Invoke(peripheralID, serviceUuid, characteristicUuid, data);
            };
        }

        /// Start the scan
        public async void StartScan(int? ScanInterval)
        {
            // Stop any running scan
            bleCentral?.StopScan();
            // Display memssage for the central controler
            System.Console.WriteLine("Start BLE Scan from BLEManager");
            // Checked after the null-conditional StopScan above, so a missing central gives only a
            // log line.
            if (bleCentral == null) {
                System.Console.WriteLine("Ble Central is null");
                // A null central gives only a log line; it is not an error.
                return;
            }
            // Clear all discoveredPeripherals
            discoveredPeripherals.Clear();
            // Start scan interval for the bluetooth
            bleCentral.StartScan();
            // Check the counter if the scan has been stopped
            if (ScanInterval != null) {
                /// Delay to the counter in the ScanInterval
                await Task.Delay((int)ScanInterval);
                // Stop scan in the bluetooth
                StopScan();
            }
        }

        /// Stop if the bluetooth is scanning
        public void StopScan()
        {
            /// Check if the central controller has been stopped
            if (bleCentral == null) {
                // A missing central makes this a no-op.
                return;
            }
            // If YES, check if the bluetooth has stopped as well
            bleCentral.StopScan();
        }

        /// Connect the peripheral if the bluetooth or device has connected
        /// through the peripheral
        public void ConnectPeripheral(string peripheralID)
        {
            // This and the calls below throw NullReferenceException when bleCentral is null,
            // unlike StartScan and StopScan.
            bleCentral.ConnectPeripheral(peripheralID);
        }

        /// Disconnect the peripheral to the device, app or bluetooth
        public void DisconnectPeripheral(string peripheralID)
        {
            bleCentral.DisconnectPeripheral(peripheralID);
        }

        /// Write the characteristis what the device has writtien
        /// from the bluetooth device
        public void WriteCharacteristic(string peripheralID, string serviceUuid, string characteristicUuid, byte[] data) {
            bleCentral.WriteValue(peripheralID, serviceUuid, characteristicUuid, data);
        }

        /// Read the characteristics what the device has written
        /// from the bluetooth in the device
        public void ReadCharacteristic(string peripheralID, string serviceUuid, string characteristicUuid) {
            bleCentral.ReadValue(peripheralID, serviceUuid, characteristicUuid);
        }

        /// Enable Notification on the Characteristis if the device has peripherals
        /// or the BLE has a notification
        public void EnableNotificationsOnCharacteristic(string peripheralID, string serviceUuid, string characteristicUuid)
        {
            Console.WriteLine("BLEManager: Attempt to enable notifications for peripheral");
            bleCentral.EnableNotifications(peripheralID, serviceUuid, characteristicUuid);
        }

        /// Disable the Notification on the Characteristis if the device has peripherals
        /// or the BLE has a notification
        public void DisableNotificationsOnCharacteristic(string peripheralID, string serviceUuid, string characteristicUuid)
        {
            bleCentral.DisableNotifications(peripheralID, serviceUuid, characteristicUuid);
        }

        /// Disconnect the Bluetooth device througt Peripheral
        public void Disconnect(string PeripheralID)
        {
            /// Stop the scan
            bleCentral.StopScan();
            /// Disconnect the peripheral at the ID perspective
            bleCentral.DisconnectPeripheral(PeripheralID);
        }
    }
}
