/*
 * Contract for a BLE central. Callers start a scan and receive peripherals through
 * OnDiscoveredPeripheral, then connect by ID. After OnCompletedGattDiscovery they read, write or
 * toggle notifications on a service and characteristic UUID pair. All operations address the
 * peripheral by its string ID, and results come back only through the events.
 */
using Dalvotra.Models.Bluetooth.DataStructures;

namespace Dalvotra.Models.Bluetooth.Interfaces
{
    public delegate void DiscoveredPeripheral(PeripheralData peripheralData);
    public delegate void ConnectedPeripheral(string peripheralID);
    public delegate void PeripheralDisconnected(string peripheralID);
    public delegate void CompletedGattDiscovery(string peripheralID);
    public delegate void NewCharacteristicValue(string peripheralID, string serviceUuid, string characteristicUuid, byte[] data);
    public delegate void BLEReady();

    public interface IBLECentralController
    {
        event DiscoveredPeripheral OnDiscoveredPeripheral;
        event ConnectedPeripheral OnConnectedPeripheral;
        event PeripheralDisconnected OnPeripheralDisconnected;
        event CompletedGattDiscovery OnCompletedGattDiscovery;
        event NewCharacteristicValue OnNewCharacteristicValue;
        event BLEReady OnBleReady;

        void StartScan();
        void StopScan();
        void ConnectPeripheral(string peripheralID);
        void DisconnectPeripheral(string peripheralID);
        void WriteValue(string peripheralID, string serviceUuid, string characteristicUuid, byte[] data);
        /// <summary>
        /// ReadValue returns nothing, so a read result can only arrive through an event;
        /// OnNewCharacteristicValue is the only event here that carries data.
        /// </summary>
        void ReadValue(string peripheralID, string serviceUuid, string characteristicUuid);
        void EnableNotifications(string peripheralID, string serviceUuid, string characteristicUuid);
        void DisableNotifications(string peripheralID, string serviceUuid, string characteristicUuid);
        void EnableOTAMode();
    }
}
