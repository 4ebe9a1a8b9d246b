/*
 * Value holder that pairs a characteristic UUID and a service UUID with a byte payload.
 */
namespace Dalvotra.Models.Bluetooth.DataStructures
{
    public struct CharacteristicUpdate
    {
        public string characteristicUuid;
        public string serviceUuid;
        public byte[] data;
    }
}
