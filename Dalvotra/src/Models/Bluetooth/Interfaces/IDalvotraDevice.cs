/*
 * Two callback types report, for a peripheral and a characteristic UUID, a change in notification
 * state or a completed write. IDalvotraDevice describes a connected device by model type, IDs,
 * name, MAC address and thumbnail, and receives the end of GATT discovery with an OTA-mode flag.
 */
using Dalvotra.Models.Bluetooth.DataStructures;
using Dalvotra.Models.Dalvotra.Enums;

namespace Dalvotra.Models.Bluetooth.Interfaces
{
    public delegate void UpdatedCharacteristicNotificationState(PeripheralData peripheral, string characteristicUuid);
    public delegate void WroteCharacteristicValue(PeripheralData peripheral, string characteristicUuid);

    /// <summary>
    /// Common contract for a connected device of any Dalvotra model.
    /// </summary>
    public interface IDalvotraDevice
    {
        DalvotraDevice Type { get; }

        string DeviceID { get; set; }
        string Name { get; set; }
        string MacAddress { get; set; }
        string thumbnail { get; set; }

        void CompletedGattDiscovery(bool otaMode);
    }
}
