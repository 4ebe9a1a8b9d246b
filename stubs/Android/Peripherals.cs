// Stand-in seam (no real package): the radio side of the Android Bluetooth stand-in. A stand-in
// Bluetooth LE device implements IPeripheral and is put in Peripherals; the phone's scans then see
// it, and BluetoothGatt passes every GATT operation of a connection to it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Bluetooth.StandIn
{
    public interface IPeripheral
    {
        // "AA:BB:CC:DD:EE:FF"
        string Address { get; }

        // The advertised local name.
        string Name { get; }

        // Read each time the app asks for the bond state.
        bool IsBonded { get; }

        // Whether it advertises now (a scan sees only advertising devices).
        bool Advertising { get; }

        // The GATT profile, in discovery order.
        IReadOnlyList<PeripheralService> Services { get; }

        // A phone connected; the link sends notifications and can drop the connection.
        void Connected(IPeripheralLink link);

        // The phone disconnected (or closed the connection).
        void Disconnected();

        // The value of a read; null makes the read fail.
        byte[] Read(Guid service, Guid characteristic);

        void Write(Guid service, Guid characteristic, byte[] value);

        // The phone wrote the characteristic's 0x2902 descriptor (notifications/indications on or off).
        void NotificationsChanged(Guid service, Guid characteristic, bool enabled);
    }

    public interface IPeripheralLink
    {
        // Notifies a characteristic's new value (the app hears it if it asked for notifications).
        void Notify(Guid service, Guid characteristic, byte[] value);

        // The device ends the connection.
        void Disconnect();
    }

    public sealed class PeripheralService
    {
        public PeripheralService(Guid uuid, params Guid[] characteristics)
        {
            Uuid = uuid;
            Characteristics = characteristics;
        }

        public Guid Uuid { get; }
        public IReadOnlyList<Guid> Characteristics { get; }
    }

    // The devices within the phone's reach (none until a runner adds some).
    public static class Peripherals
    {
        static readonly List<IPeripheral> nearby = new List<IPeripheral>();
        static readonly Dictionary<IPeripheral, BluetoothDevice> devices = new Dictionary<IPeripheral, BluetoothDevice>();

        public static void Add(IPeripheral peripheral)
        {
            lock (nearby)
                if (!nearby.Contains(peripheral))
                    nearby.Add(peripheral);
        }

        public static void Remove(IPeripheral peripheral)
        {
            lock (nearby)
                nearby.Remove(peripheral);
        }

        internal static bool IsNearby(IPeripheral peripheral)
        {
            lock (nearby)
                return nearby.Contains(peripheral);
        }

        internal static List<BluetoothDevice> NearbyDevices()
        {
            lock (nearby)
                return nearby.Select(p => devices.TryGetValue(p, out var d) ? d : devices[p] = new BluetoothDevice(p)).ToList();
        }
    }
}
