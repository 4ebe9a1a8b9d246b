using System;

namespace Dalvotra.Models.Bluetooth
{
    /// <summary>
    /// Wraps one peripheral ID and sends reads, writes and notification setup to its owning
    /// BLEManager.
    /// </summary>
    public class Peripheral
    {
        /// Invoke or update the NewCharacteristicValue Event
        public Interfaces.NewCharacteristicValue OnNewCharacteristicValue;

        /// Peripheral names
        private string peripheralName;
        /// Peripheral ID
        private string peripheralID;
        /// BLE Manager Peripheral
        private BLEManager owner;

        public Peripheral(string id, string name, BLEManager owner)
        {
            this.owner = owner;
            peripheralID = id;
            peripheralName = name;
            // Subscribes to the owner's event, so the owner keeps this object alive until it is
            // unsubscribed.
            SetupHandlers();
        }

        /// Setup the Handlers of the peripherals
        private void SetupHandlers()
        {
            /// Update or invoke the on Completed Gatt Discovery
            owner.OnCompletedGattDiscovery += Owner_OnCompletedGattDiscovery;
        }

        /// Owner in the On Completed Gatt Discovery
        /// and add action in the charracteristicUpdateHandlersof the device
        private void Owner_OnCompletedGattDiscovery(string peripheralID)
        {
            // Only attach to updates of the device this object wraps
            if (peripheralID != this.peripheralID) return;
            // Display Message in the console
            Console.WriteLine("Peripheral: Finished Setup " + peripheralID);

            // Add action in the characteristicUpdateHandlers; a device that was never registered,
            // or has disconnected since, has no entry and gets none
            if (!BLEManager.characteristicUpdateHandlers.TryGetValue(peripheralID, out var handlers)) return;
            handlers += (charUpdate) =>
            {
                /// Process the updates in the characteristic
                ProcessNewCharacteristicData(charUpdate);
            };
        }

        /// Process the new characteristic Data to from bluetooth devices
        private void ProcessNewCharacteristicData(object data)
        {
            // Convert the data to CharacteristijcUpdate
            DataStructures.CharacteristicUpdate charUpdate = (DataStructures.CharacteristicUpdate)data;

            // Invoke or update the NewCharacteristicValue
            OnNewCharacteristicValue?.Invoke(peripheralID, charUpdate.serviceUuid, charUpdate.characteristicUuid, charUpdate.data);
        }

        /// Write the characteristic to device via strings and data
        public void WriteValue(string serviceUuid, string characteristicUuid, byte[] data)
        {
            // data must not be null, because Length is read before the write is sent.
            Console.WriteLine($"Write Byte Count: {data.Length}");
            /// Write the characteristics from the device
            owner.WriteCharacteristic(peripheralID, serviceUuid, characteristicUuid, data);
        }

        /// Read the characteristics from the device
        public void ReadValue(string serviceUuid, string characteristicUuid)
        {
            /// Read the characteristics from the device
            owner.ReadCharacteristic(peripheralID, serviceUuid, characteristicUuid);
        }

        /// Enable the notifications on the devices
        public void EnableNotifications(string serviceUuid, string characteristicUuid)
        {
            owner.EnableNotificationsOnCharacteristic(peripheralID, serviceUuid, characteristicUuid);
        }

        /// Connect the device
        public void Connect()
        {
        }

        /// Disconnect the device
        public void Disconnect()
        {
            owner.DisconnectPeripheral(peripheralID);
        }
    }
}
