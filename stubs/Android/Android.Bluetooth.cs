// Stand-in for Android.Bluetooth and Android.Bluetooth.LE of Mono.Android (not served): only the
// members Dalvotra calls. The radio side is the seam in Android.Bluetooth.StandIn: a scan reports
// the devices in Peripherals.Nearby (none unless a runner adds some), and a GATT connection passes
// every operation to the device's IPeripheral. As on a phone, scan results arrive on the main
// thread, GATT callbacks on a GATT thread (one per connection, in order).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Android.Bluetooth.LE;
using Android.Bluetooth.StandIn;
using Android.Content;
using Android.Runtime;
using Java.Util;
using Xamarin.Forms.Platform.Android;

namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    public enum GattStatus
    {
        Success = 0,
        Failure = 257
    }

    public enum BluetoothTransports
    {
        Auto = 0,
        Bredr = 1,
        Le = 2
    }

    public class BluetoothManager : Java.Lang.Object
    {
        internal static readonly BluetoothManager Instance = new BluetoothManager();

        BluetoothManager()
        {
        }

        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();
    }

    // The phone's Bluetooth is on.
    public class BluetoothAdapter : Java.Lang.Object
    {
        internal BluetoothAdapter()
        {
        }

        public BluetoothLeScanner BluetoothLeScanner { get; } = new BluetoothLeScanner();
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(IPeripheral peripheral)
        {
            Peripheral = peripheral;
        }

        internal IPeripheral Peripheral { get; }

        public string Address => Peripheral.Address;
        public string Name => Peripheral.Name;
        /// <summary>
        /// BondState gives only Bonded or None here. On Android it reads Bonding while pairing is
        /// under way.
        /// </summary>
        public Bond BondState => Peripheral.IsBonded ? Bond.Bonded : Bond.None;

        /// <summary>
        /// This stub ignores the context, autoConnect and transport arguments. On Android,
        /// autoConnect true lets the connection wait in the background until the device comes in
        /// range, and transport chooses LE or BR/EDR.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport)
        {
            var gatt = new BluetoothGatt(this, callback);
            gatt.Connect();
            return gatt;
        }
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState) { }
        public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status) { }
        public virtual void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
        public virtual void OnReliableWriteCompleted(BluetoothGatt gatt, [GeneratedEnum] GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(Guid uuid, IEnumerable<Guid> characteristics)
        {
            Uuid = UUID.FromGuid(uuid);
            Characteristics = characteristics.Select(c => new BluetoothGattCharacteristic(this, c)).ToList();
        }

        public UUID Uuid { get; }
        public IList<BluetoothGattCharacteristic> Characteristics { get; }
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        static readonly UUID ClientCharacteristicConfiguration = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        byte[] value;
        readonly BluetoothGattDescriptor cccd;

        internal BluetoothGattCharacteristic(BluetoothGattService service, Guid uuid)
        {
            Service = service;
            Uuid = UUID.FromGuid(uuid);
            cccd = new BluetoothGattDescriptor(this, ClientCharacteristicConfiguration);
        }

        internal BluetoothGattService Service { get; }

        // Whether the app asked (SetCharacteristicNotification) to be told of this one's notifications.
        internal bool NotificationsWanted { get; set; }

        public UUID Uuid { get; }

        public byte[] GetValue() => value;

        public bool SetValue(byte[] value)
        {
            this.value = value;
            return true;
        }

        // Every characteristic has its Client Characteristic Configuration descriptor (0x2902).
        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => uuid.Equals(cccd.Uuid) ? cccd : null;
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        byte[] value;

        internal BluetoothGattDescriptor(BluetoothGattCharacteristic characteristic, UUID uuid)
        {
            Characteristic = characteristic;
            Uuid = uuid;
        }

        internal BluetoothGattCharacteristic Characteristic { get; }
        internal UUID Uuid { get; }
        internal byte[] Value => value;

        public static IList<byte> EnableNotificationValue { get; } = new ReadOnlyCollection<byte>(new byte[] { 0x01, 0x00 });

        public bool SetValue(byte[] value)
        {
            this.value = value;
            return true;
        }
    }

    // The app's side of one connection. Operations are answered on the connection's GATT thread.
    public class BluetoothGatt : Java.Lang.Object
    {
        readonly BluetoothDevice device;
        readonly BluetoothGattCallback callback;
        readonly object gate = new object();
        readonly Link link;
        Task gattThread = Task.CompletedTask;
        bool connected;
        bool closed;
        List<BluetoothGattService> services = new List<BluetoothGattService>();

        // The connections this process holds; a process that ends (the Phone starting the app anew) loses them.
        static readonly List<BluetoothGatt> open = new List<BluetoothGatt>();

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            this.device = device;
            this.callback = callback;
            link = new Link(this);
            lock (open)
                open.Add(this);
        }

        // Every connection drops, as when the app's process ends: each peripheral and the app that held it are told.
        public static int DropAll()
        {
            List<BluetoothGatt> all;
            lock (open)
            {
                all = new List<BluetoothGatt>(open);
                open.Clear();
            }
            foreach (var gatt in all)
                gatt.Disconnect();
            return all.Count;
        }

        IPeripheral Peripheral => device.Peripheral;

        public IList<BluetoothGattService> Services => services;

        // A device that is not (or no longer) nearby cannot be reached: the attempt fails.
        internal void Connect()
        {
            Post(() =>
            {
                // A device out of range fails at once here. Android reports a failed direct
                // connection only after its connection timeout runs out.
                if (!Peripherals.IsNearby(Peripheral))
                {
                    callback.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected);
                    return;
                }
                connected = true;
                Peripheral.Connected(link);
                callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
            });
        }

        public void Disconnect()
        {
            Post(() => Drop(tell: true));
        }

        // Releases the connection; no callback comes after this.
        public void Close()
        {
            lock (gate)
                closed = true;
            Post(() => Drop(tell: false), evenIfClosed: true);
        }

        public bool RequestMtu(int mtu)
        {
            if (!connected)
                return false;
            // The stub grants the lesser of the request and 517 without asking the device, so a
            // request of 600 gives 517 here. On Android the MTU reported is the one negotiated
            // with the peripheral, which can be smaller.
            Post(() => callback.OnMtuChanged(this, Math.Min(mtu, 517), GattStatus.Success));
            return true;
        }

        public bool DiscoverServices()
        {
            if (!connected)
                return false;
            Post(() =>
            {
                // Discovery is a run of requests over the air: it takes a phone about half a second.
                System.Threading.Thread.Sleep(500);
                services = Peripheral.Services.Select(s => new BluetoothGattService(s.Uuid, s.Characteristics)).ToList();
                callback.OnServicesDiscovered(this, GattStatus.Success);
            });
            return true;
        }

        /// <summary>
        /// Here a read, like the other operations below, is queued and returns true even while
        /// another operation still awaits its callback. Android allows one outstanding GATT
        /// operation per connection and returns false for the next one until the first one's
        /// callback has come.
        /// </summary>
        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!connected || characteristic == null)
                return false;
            Post(() =>
            {
                var value = Peripheral.Read(characteristic.Service.Uuid.ToGuid(), characteristic.Uuid.ToGuid());
                if (value != null)
                    characteristic.SetValue(value);
                callback.OnCharacteristicRead(this, characteristic, value != null ? GattStatus.Success : GattStatus.Failure);
            });
            return true;
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!connected || characteristic?.GetValue() == null)
                return false;
            var value = (byte[])characteristic.GetValue().Clone();
            Post(() =>
            {
                Peripheral.Write(characteristic.Service.Uuid.ToGuid(), characteristic.Uuid.ToGuid(), value);
                // The callback always reports Success here. On Android, a write that the device
                // rejects comes back with an error status.
                callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success);
            });
            return true;
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            if (!connected || characteristic == null)
                return false;
            characteristic.NotificationsWanted = enable;
            return true;
        }

        // A write to a characteristic's 0x2902 descriptor turns its notifications (bit 0) or
        // indications (bit 1) on or off at the device.
        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            if (!connected || descriptor?.Value == null)
                return false;
            var value = (byte[])descriptor.Value.Clone();
            Post(() =>
            {
                var characteristic = descriptor.Characteristic;
                bool enabled = value.Length > 0 && (value[0] & 0x03) != 0;
                Peripheral.NotificationsChanged(characteristic.Service.Uuid.ToGuid(), characteristic.Uuid.ToGuid(), enabled);
                callback.OnDescriptorWrite(this, descriptor, GattStatus.Success);
            });
            return true;
        }

        void Drop(bool tell)
        {
            if (!connected)
                return;
            connected = false;
            Peripheral.Disconnected();
            if (tell)
                callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected);
        }

        // Runs work on this connection's GATT thread, after what is already queued there. A callback
        // that throws is reported like an exception on the main thread (the app crashes).
        void Post(Action work, bool evenIfClosed = false)
        {
            lock (gate)
            {
                gattThread = gattThread.ContinueWith(_ =>
                {
                    lock (gate)
                        if (closed && !evenIfClosed)
                            return;
                    try
                    {
                        work();
                    }
                    catch (Exception ex)
                    {
                        if (!AndroidEnvironment.RaiseUnhandled(ex))
                        {
                            var crash = ExceptionDispatchInfo.Capture(ex);
                            HeadlessPlatform.BeginInvokeOnMainThread(() => crash.Throw());
                        }
                    }
                }, TaskScheduler.Default);
            }
        }

        sealed class Link : IPeripheralLink
        {
            readonly BluetoothGatt gatt;

            public Link(BluetoothGatt gatt)
            {
                this.gatt = gatt;
            }

            public void Notify(Guid service, Guid characteristic, byte[] value)
            {
                var copy = (byte[])value.Clone();
                gatt.Post(() =>
                {
                    if (!gatt.connected)
                        return;
                    var target = gatt.services.Where(s => s.Uuid.ToGuid() == service)
                        .SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid.ToGuid() == characteristic);
                    if (target == null || !target.NotificationsWanted)
                        return;
                    target.SetValue(copy);
                    gatt.callback.OnCharacteristicChanged(gatt, target);
                });
            }

            public void Disconnect() => gatt.Disconnect();
        }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanFailure
    {
        AlreadyStarted = 1
    }

    public enum ScanCallbackType
    {
        AllMatches = 1
    }

    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device)
        {
            Device = device;
        }

        public BluetoothDevice Device { get; }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanFailed([GeneratedEnum] ScanFailure errorCode) { }
        public virtual void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result) { }
    }

    // While a scan runs, every nearby device is reported about once a second (each report is one
    // advertisement seen), on the main thread.
    public class BluetoothLeScanner : Java.Lang.Object
    {
        // Each running scan, by its callback; a new scan with the same callback gets a new token.
        readonly Dictionary<ScanCallback, object> scanning = new Dictionary<ScanCallback, object>();

        internal BluetoothLeScanner()
        {
        }

        public void StartScan(ScanCallback callback)
        {
            var scan = new object();
            lock (scanning)
            {
                if (scanning.ContainsKey(callback))
                {
                    HeadlessPlatform.BeginInvokeOnMainThread(() => callback.OnScanFailed(ScanFailure.AlreadyStarted));
                    return;
                }
                scanning.Add(callback, scan);
            }
            HeadlessPlatform.BeginInvokeOnMainThread(() => Report(callback, scan));
            HeadlessPlatform.StartTimer(TimeSpan.FromSeconds(1), () => Report(callback, scan));
        }

        public void StopScan(ScanCallback callback)
        {
            lock (scanning)
                scanning.Remove(callback);
        }

        bool Running(ScanCallback callback, object scan)
        {
            lock (scanning)
                return scanning.TryGetValue(callback, out var current) && current == scan;
        }

        bool Report(ScanCallback callback, object scan)
        {
            foreach (var device in Peripherals.NearbyDevices())
            {
                if (!Running(callback, scan))
                    return false;
                if (!device.Peripheral.Advertising)
                    continue;
                callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(device));
            }
            return Running(callback, scan);
        }
    }
}
