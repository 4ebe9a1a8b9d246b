// Stand-in for a Bluetooth LE device of the maker (no package): what every device kind shares. It is
// bonded, offers its GATT profile, keeps which characteristics the phone subscribed to, and answers the
// standard Device Information service (0x180A) from its own identity.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Bluetooth.StandIn;

namespace Dalvotra.Peripherals
{
    public abstract class Device : IPeripheral
    {
        public static readonly Guid DeviceInformation = Short(0x180A);
        static readonly Dictionary<Guid, Func<Device, string>> information = new Dictionary<Guid, Func<Device, string>>
        {
            [Short(0x2A29)] = d => "Dalvotra",
            [Short(0x2A24)] = d => d.Model,
            [Short(0x2A25)] = d => d.Serial,
            [Short(0x2A27)] = d => d.HardwareRevision,
            [Short(0x2A26)] = d => d.FirmwareRevision,
            [Short(0x2A28)] = d => d.SoftwareRevision,
        };

        readonly HashSet<(Guid, Guid)> subscribed = new HashSet<(Guid, Guid)>();
        IPeripheralLink link;

        protected Device(string address, string name)
        {
            Address = address;
            Name = name;
        }

        // A 16-bit Bluetooth SIG UUID in its 128-bit form.
        public static Guid Short(int uuid) => new Guid($"0000{uuid:x4}-0000-1000-8000-00805f9b34fb");

        protected static PeripheralService InformationService() =>
            new PeripheralService(DeviceInformation, new List<Guid>(information.Keys).ToArray());

        public string Address { get; }
        public string Name { get; }
        public bool IsBonded => true;

        // It takes one connection at a time, and stops advertising while it has one.
        public bool Advertising
        {
            get { lock (subscribed) return link == null; }
        }
        public abstract IReadOnlyList<PeripheralService> Services { get; }

        public abstract string Model { get; }
        public abstract string Serial { get; }
        public virtual string HardwareRevision => "B";
        public virtual string FirmwareRevision => "2.1.0";
        public virtual string SoftwareRevision => "1.4.0";

        public void Connected(IPeripheralLink link)
        {
            lock (subscribed)
            {
                subscribed.Clear();
                this.link = link;
            }
            Started();
        }

        public void Disconnected()
        {
            lock (subscribed)
            {
                subscribed.Clear();
                link = null;
            }
            Reset();
        }

        public byte[] Read(Guid service, Guid characteristic)
        {
            if (service == DeviceInformation)
                return information.TryGetValue(characteristic, out var value) ? Encoding.ASCII.GetBytes(value(this)) : null;
            return ReadValue(service, characteristic);
        }

        public void NotificationsChanged(Guid service, Guid characteristic, bool enabled)
        {
            lock (subscribed)
            {
                if (enabled)
                    subscribed.Add((service, characteristic));
                else
                    subscribed.Remove((service, characteristic));
            }
        }

        public abstract void Write(Guid service, Guid characteristic, byte[] value);

        // Values that are read rather than notified; null: the characteristic can't be read.
        protected virtual byte[] ReadValue(Guid service, Guid characteristic) => null;

        // A phone connected.
        protected virtual void Started()
        {
        }

        // The connection ended: work in progress stops.
        protected virtual void Reset()
        {
        }

        // Sends a notification if the phone subscribed to the characteristic.
        protected void Notify(Guid service, Guid characteristic, params byte[] value)
        {
            IPeripheralLink to;
            lock (subscribed)
                to = subscribed.Contains((service, characteristic)) ? link : null;
            to?.Notify(service, characteristic, value);
        }

        protected void DropConnection()
        {
            IPeripheralLink to;
            lock (subscribed)
                to = link;
            to?.Disconnect();
        }

        protected static byte[] BigEndian(long value, int bytes)
        {
            var result = new byte[bytes];
            for (int i = bytes - 1; i >= 0; i--, value >>= 8)
                result[i] = (byte)value;
            return result;
        }
    }
}
