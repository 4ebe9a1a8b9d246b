/*
 * Value holder for a peripheral's ID string and its name.
 */
namespace Dalvotra.Models.Bluetooth.DataStructures
{
    public struct PeripheralData
    {
        public string ID;
        public string name;
    }
}
