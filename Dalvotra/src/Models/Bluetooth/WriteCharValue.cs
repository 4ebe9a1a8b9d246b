/*
 * Callback type for writing bytes to a characteristic given by its service and characteristic
 * UUID.
 */
namespace Dalvotra.Models.Bluetooth
{
    public delegate void WriteCharValue(string serviceUuid, string characteristicUuid, byte[] data);
}
