/*
 * Wraps one Android GATT connection and passes its operations through a queue, so only one GATT
 * request is outstanding at a time. Public calls and the connection callback build GATTRequest
 * objects whose operation lambda makes the platform call. enqueueOperation starts a request when
 * nothing is pending, and the matching completion callback calls signalEndOfOperation to start the
 * next one. A timer created for each operation reruns it if no completion arrives within 2
 * seconds. After connecting and bonding, an MTU request and service discovery are queued in that
 * order; discovery fills gattProfile and servicesByCharacteristic, which later reads, writes and
 * notification lookups depend on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Java.Util;
using Xamarin.Forms;
using System.Collections.Concurrent;
using System.Linq;

namespace Dalvotra.Droid.Bluetooth
{
    /// <summary>
    /// Caches one discovered service with its characteristics keyed by UUID string. The struct is
    /// copied whenever it is read out of a dictionary, but every copy shares the same
    /// characteristics Dictionary, so additions made through a copy are seen by all.
    /// </summary>
    public struct GATTService
    {
        public BluetoothGattService serviceReference;
        public Dictionary<string, BluetoothGattCharacteristic> characteristics;
        public GATTService(BluetoothGattService service)
        {
            characteristics = new Dictionary<string, BluetoothGattCharacteristic>();
            serviceReference = service;
        }
    }
    /// <summary>
    /// The instance is handed to ConnectGatt, so every connection, discovery, read, write and
    /// notification callback for this device arrives on these overrides.
    /// </summary>
    public class BLEPeripheral : BluetoothGattCallback
    {
        /// <summary>
        /// Raised for both read results and notifications, with the device address, service UUID,
        /// characteristic UUID and value.
        /// </summary>
        public NewCharValue OnCharValueUpdate;
        public DidWriteCharValue OnWroteCharValue;
        public FinishedGattDiscovery OnCompletedGattDiscovery;
        public Connected OnConnected;
        public Disconnected OnDisconnected;

        public bool otaMode = false;
        public BluetoothDevice peripheral;
        /// <summary>
        /// Set from OnConnectionStateChange, not from the ConnectGatt return value. Every queued
        /// lambda dereferences it, so operations can only run after a connection state change has
        /// been received.
        /// </summary>
        public BluetoothGatt gatt;
        /// <summary>
        /// Invoked with true on the first Connected state, then cleared.
        /// </summary>
        private Func<bool, bool> connectionCallbackHandler;

        private int retryCount = 0;
        private const int maxRetry = 10;
        private bool retry = false;
        /// <summary>
        /// Incremented as each operation starts. A retry timer belongs to the generation that was
        /// current when it was created and stops once the counter has moved on.
        /// </summary>
        private int operationGeneration = 0;
        /// <summary>
        /// The operation waiting for its completion callback, or null when idle. Completion
        /// callbacks check its requestType before ending it, so a callback of a different kind
        /// leaves the queue waiting.
        /// </summary>
        private GATTRequest pendingRequest;

        /// <summary>
        /// Requests waiting for the pending one to finish, in the order they arrived.
        /// </summary>
        private ConcurrentQueue<GATTRequest> gattRequestQueue = new ConcurrentQueue<GATTRequest>();
        /// <summary>
        /// Maps a service UUID string to its cached service and is filled by OnServicesDiscovered.
        /// Java UUID.toString produces lowercase hex, which is why lookups lowercase the caller's
        /// UUIDs.
        /// </summary>
        private Dictionary<string, GATTService> gattProfile = new Dictionary<string, GATTService>();
        /// <summary>
        /// Maps a characteristic UUID to the UUID of its service. If two services share a
        /// characteristic UUID, the service enumerated last wins. Reads and notifications for
        /// characteristics missing from this map are not reported.
        /// </summary>
        public Dictionary<string, string> servicesByCharacteristic = new Dictionary<string, string>();

        public BLEPeripheral(BluetoothDevice peripheral)
        {
            this.peripheral = peripheral;
            Console.WriteLine("BLEPeripheral: Init");
        }
        /// <summary>
        /// The callback is stored before ConnectGatt so it is in place when the connection callback
        /// runs. Passing false for autoConnect requests a direct connection, and the LE transport
        /// is forced.
        /// </summary>
        public void Connect(Func<bool, bool> connectedCallback)
        {
            connectionCallbackHandler = connectedCallback;
            peripheral.ConnectGatt(Android.App.Application.Context, false, this, BluetoothTransports.Le);
        }

        /// <summary>
        /// Queues the request and starts it only when idle; otherwise it waits until
        /// signalEndOfOperation dequeues it.
        /// </summary>
        private void enqueueOperation(GATTRequest request)
        {
            gattRequestQueue.Enqueue(request);
            if (pendingRequest == null)
            {
                doNextOperation();
            }
        }

        /// <summary>
        /// Ends the pending operation. Clearing retry makes the running timer's next tick return
        /// false, and the queue then moves on to the next request, if any.
        /// </summary>
        private void signalEndOfOperation()
        {
            retry = false;
            pendingRequest = null;
            if (!gattRequestQueue.IsEmpty)
            {
                doNextOperation();
            }
        }

        /// <summary>
        /// Called on each timer tick. Once the operation has completed it returns false, which
        /// stops the timer; otherwise it reruns the same lambda and returns true so the timer ticks
        /// again 2 seconds later. Example: a read sent at 0 s with no reply is sent again at 2 s, 4
        /// s and so on until a completion clears retry.
        /// </summary>
        private bool retryOperation()
        {
            if(!retry)
            {
                return false;
            }
            Debug.WriteLine("AABLEPeripheral: Operation timed out try again");
            // Operation should be retried
            if (pendingRequest != null)
            {
                pendingRequest?.operation();
            }
            return true;
        }

        private void doNextOperation()
        {
            // Does nothing while an operation is pending, so only one lambda runs at a time; the
            // switch below only logs the request type.
            if (pendingRequest == null)
            {
                GATTRequest request;
                if (gattRequestQueue.TryDequeue(out request))
                {

                    switch (request.requestType)
                    {
                        case GATTRequestType.write:
                            Debug.WriteLine("AABLEPeripheral: Do next operation write");
                            break;
                        case GATTRequestType.read:
                            Debug.WriteLine("AABLEPeripheral: Do next operation read");
                            break;
                        case GATTRequestType.enableNotification:
                            Debug.WriteLine("AABLEPeripheral: Do next operation enableNot");
                            break;
                        case GATTRequestType.enableIndication:
                            Debug.WriteLine("AABLEPeripheral: Do next operation enableInd");
                            break;
                        case GATTRequestType.disableNotification:
                            Debug.WriteLine("AABLEPeripheral: Do next operation disableNot");
                            break;
                        case GATTRequestType.disableIndication:
                            Debug.WriteLine("AABLEPeripheral: Do next operation disableInd");
                            break;
                        case GATTRequestType.discoverServices:
                            Debug.WriteLine("AABLEPeripheral: Do next operation discSer");
                            break;
                        case GATTRequestType.mtuUpdate:
                            Debug.WriteLine("AABLEPeripheral: Do next operation mtu");
                            break;
                    }
                    pendingRequest = request;
                    // Captured for each operation so its timer lambda can tell whether it is still
                    // current. For example, operation 5's timer stops at its first tick after
                    // operation 6 has begun.
                    int generation = ++operationGeneration;
                    // retry is set before operation() runs, so a completion that arrives at once
                    // clears it.
                    retry = true;
                    request.operation();
                    // One timer is started per operation; its first tick comes 2 seconds later, so
                    // a reply within 2 seconds means no retry. A timer stops once a later
                    // operation has started.
                    Device.StartTimer(TimeSpan.FromSeconds(2), () => { return generation == operationGeneration && retryOperation(); });
                } 
            }
        }
          
        /// <summary>
        /// Handles every link state change. Any exception is sent to the error endpoint as JSON
        /// together with the phone make and model, and a new exception is then thrown in its place.
        /// </summary>
        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            try
            {
                Console.WriteLine("OnConnectionStateChange: ");
                base.OnConnectionStateChange(gatt, status, newState);
                // Keeps the gatt object from the callback; the queued lambdas use this field.
                this.gatt = gatt;
                switch (newState)
                {
                    case ProfileState.Disconnected:
                        Console.WriteLine("BLEPeripheral: disconnected");
                        // Drops queued requests and the pending one, so a request enqueued on a
                        // later connection starts right away.
                        gattRequestQueue.Clear();
                        pendingRequest = null;
                        retry = false;
                        // Close and Disconnect run only when a disconnection listener is attached,
                        // and the listener is notified before either runs.
                        if (OnDisconnected != null)
                        {
                            OnDisconnected(peripheral.Address);
                            gatt.Close();
                            gatt.Disconnect();
                        }
                        break;
                    case ProfileState.Connecting:
                        Console.WriteLine("BLEPeripheral: connecting");
                        break;
                    case ProfileState.Connected:
                        Console.WriteLine("BLEPeripheral: connected");
                        connectionCallbackHandler?.Invoke(true);
                        // Setting the handler to null after the call keeps a later reconnection
                        // from running the connect callback a second time.
                        connectionCallbackHandler = null;
                        var state = peripheral.BondState;
                        // Bonded devices go straight to setup; other devices are polled until
                        // bonding finishes. In both cases the MTU request is queued before
                        // discovery, so discovery waits in the queue until OnMtuChanged ends the
                        // MTU request.
                        if (state == Bond.Bonded)
                        {
                            Console.WriteLine("AABLEPeripheral: Connected and bonded.");
                            RequestMTUUpdate(185);
                            DiscoverServices();
                        } else {
                            WaitForBond();
                            Console.WriteLine("AABLEPeripheral: Connected but not bonded.");
                        }
                        
                        break;
                    case ProfileState.Disconnecting:
                        Console.WriteLine("BLEPeripheral: disconnecting");
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorData err = new ErrorData();
                err.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString();
                DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(Newtonsoft.Json.JsonConvert.SerializeObject(err), "errors.vendor.example");
                throw new Exception("Error Msg recieved. Close app");
            }
        }

        /// <summary>
        /// Polls the bond state once a second. The timer lambda returns false, so each timer fires
        /// once and the recursive call sets up the next one. Polling continues until the device
        /// reports Bonded, and then the MTU request and discovery are queued.
        /// </summary>
        private void WaitForBond()
        {
            var state = peripheral.BondState;
            if (state == Bond.Bonded)
            {
                Console.WriteLine("AABLEPeripheral: Bonding finished.");
                RequestMTUUpdate(185);
                DiscoverServices();
            }
            else
            {
                Console.WriteLine("AABLEPeripheral: Wait for bond.");
                Device.StartTimer(TimeSpan.FromSeconds(1), () => { WaitForBond(); return false; });
            }
        }

        /// <summary>
        /// Ends a pending MTU request whatever MTU value and status are reported.
        /// </summary>
        public override void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status)
        {
            base.OnMtuChanged(gatt, mtu, status);
            if (pendingRequest?.requestType == GATTRequestType.mtuUpdate)
            {
                signalEndOfOperation();
            }
        }
        /// <summary>
        /// Caches every service and characteristic, ends the queued discovery request and then
        /// notifies the controller. A later discovery overwrites entries that have the same UUID.
        /// </summary>
        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            base.OnServicesDiscovered(gatt, status);
            try
            {
                Console.WriteLine("OnServicesDiscovered: " + status.ToString());
                foreach (var service in gatt.Services)
                {
                    // Creating a new GATTService replaces any earlier characteristic map for this
                    // service.
                    gattProfile[service.Uuid.ToString()] = new GATTService(service);
                    Console.WriteLine("BLEPeriperal: Discovered service" + service.Uuid?.ToString());
                    foreach (var characteristic in service.Characteristics)
                    {
                        servicesByCharacteristic[characteristic.Uuid.ToString()] = service.Uuid.ToString();
                        gattProfile[service.Uuid.ToString()].characteristics[characteristic.Uuid.ToString()] = characteristic;
                        Console.WriteLine("BLEPeriperal: Discovered characteristic" + characteristic.Uuid?.ToString());
                    }
                }
                // The next queued operation is started only after this discovery's results are
                // cached.
                if (pendingRequest?.requestType == GATTRequestType.discoverServices)
                {
                    signalEndOfOperation();
                }
                if (OnCompletedGattDiscovery != null)
                {
                    OnCompletedGattDiscovery(peripheral.Address);
                }
            }
            catch(Exception ex)
            {
                ErrorData err = new ErrorData();
                err.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString();
                DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(Newtonsoft.Json.JsonConvert.SerializeObject(err), "errors.vendor.example");
                throw new Exception("Error Msg recieved. Close app");
            }
        }

        /// <summary>
        /// Only logs; no queued request waits on a descriptor read.
        /// </summary>
        public override void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
            try
            {
                base.OnDescriptorRead(gatt, descriptor, status);
                Console.WriteLine("OnDescriptorRead: " + descriptor.ToString());
            }
            catch (Exception ex)
            {
                ErrorData err = new ErrorData();
                err.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString();
                DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(Newtonsoft.Json.JsonConvert.SerializeObject(err), "errors.vendor.example");
                throw new Exception("Error Msg recieved. Close app");
            }
        }

        /// <summary>
        /// Ends a pending read before reporting, then raises OnCharValueUpdate with the value
        /// captured first. The value is reported only if its characteristic UUID is in
        /// servicesByCharacteristic.
        /// </summary>
        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            base.OnCharacteristicRead(gatt, characteristic, status);
            // The value is taken before the queue moves on, since the next operation may set it.
            var readValue = characteristic.GetValue();
            if (pendingRequest?.requestType == GATTRequestType.read)
            {
                signalEndOfOperation();
            }
            try
            {
                foreach (byte dataByte in readValue)
                {
                    Console.WriteLine("DataByte {0:x}", dataByte);
                }
                Console.WriteLine("BLEPeripheral: read characteristic");
                if (OnCharValueUpdate != null)
                {
                    if (servicesByCharacteristic.ContainsKey(characteristic.Uuid.ToString()))
                    {
                        OnCharValueUpdate(peripheral.Address, servicesByCharacteristic[characteristic.Uuid.ToString()], characteristic.Uuid.ToString(), readValue);
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorData err = new ErrorData();
                err.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString();
                DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(Newtonsoft.Json.JsonConvert.SerializeObject(err), "errors.vendor.example");
                throw new Exception("Error Msg recieved. Close app");
            }
        }

        /// <summary>
        /// A reliable-write completion also ends a pending write.
        /// </summary>
        public override void OnReliableWriteCompleted(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            base.OnReliableWriteCompleted(gatt, status);
            if (pendingRequest?.requestType == GATTRequestType.write)
            {
                signalEndOfOperation();
            }
        }

        /// <summary>
        /// The usual completion for WriteCharacteristic; it ends the pending write regardless of
        /// status.
        /// </summary>
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            base.OnCharacteristicWrite(gatt, characteristic, status);
            if (pendingRequest?.requestType == GATTRequestType.write)
            {
                signalEndOfOperation();
            }
        }

        /// <summary>
        /// Completion for the descriptor write made by EnableNotifications. Only enable requests
        /// are ended here.
        /// </summary>
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            base.OnDescriptorWrite(gatt, descriptor, status);
            Console.WriteLine("Wrote to descriptor");
            if (pendingRequest?.requestType == GATTRequestType.enableIndication || pendingRequest?.requestType == GATTRequestType.enableNotification)
            {
                signalEndOfOperation();
            }
        }

        /// <summary>
        /// Notifications are posted to the main thread, so listeners run there.
        /// </summary>
        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            base.OnCharacteristicChanged(gatt, characteristic);
            try
            {
                // The value is copied out before posting because the lambda runs later, and the
                // characteristic may hold a newer value by then.
                var charData = characteristic.GetValue();
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (servicesByCharacteristic.ContainsKey(characteristic.Uuid.ToString()))
                    {
                        OnCharValueUpdate?.Invoke(peripheral.Address, servicesByCharacteristic[characteristic.Uuid.ToString()], characteristic.Uuid.ToString(), charData);
                    }
                });
                
            }
            catch (Exception ex)
            {
                ErrorData err = new ErrorData();
                err.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString();
                DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(Newtonsoft.Json.JsonConvert.SerializeObject(err), "errors.vendor.example");
                throw new Exception("Error Msg recieved. Close app");
            }
        }

        /// <summary>
        /// Queued like any other operation, so it never overlaps discovery, a read or a write;
        /// completion comes through OnMtuChanged.
        /// </summary>
        private void RequestMTUUpdate(int size)
        {
            GATTRequest request = new GATTRequest();
            request.requestType = GATTRequestType.mtuUpdate;
            request.operation = () => gatt.RequestMtu(185);
            enqueueOperation(request);
        }

        /// <summary>
        /// Completion comes through OnServicesDiscovered.
        /// </summary>
        private void DiscoverServices()
        {
            GATTRequest request = new GATTRequest();
            request.requestType = GATTRequestType.discoverServices;
            request.operation = () => gatt.DiscoverServices();
            enqueueOperation(request);
        }

        /// <summary>
        /// Looks up the service and characteristic by lowercased UUID when the request runs, not
        /// when it is queued, so a write queued before discovery finishes still finds its
        /// characteristic. Example: "A1B2" becomes "a1b2" and matches the cached key.
        /// </summary>
        public void WriteValue(string serviceUuid, string characteristicUuid, byte[] data)
        {
            GATTRequest request = new GATTRequest();
            request.requestType = GATTRequestType.write;
            request.operation = () =>
            { 
                if (gattProfile.ContainsKey(serviceUuid.ToLower()))
                { // Check of service is provided
                    GATTService service = gattProfile[serviceUuid.ToLower()];
                    if (service.characteristics.ContainsKey(characteristicUuid.ToLower()))
                    { // Check if matching characteristic with uuid is found
                        BluetoothGattCharacteristic characteristic = service.characteristics[characteristicUuid.ToLower()];
                        bool success = characteristic.SetValue(data);
                        // The lambda returns the result of SetValue. The result of
                        // WriteCharacteristic is not checked, and completion comes through
                        // OnCharacteristicWrite.
                        gatt.WriteCharacteristic(characteristic);
                        return success;
                    }
                    else { Console.WriteLine("No matching characteristic"); }
                }
                else { Console.WriteLine("No matching service"); }
                // If the service or characteristic is missing, nothing is sent and no callback
                // arrives, so the request is ended here.
                signalEndOfOperation();
                return false;
            };
            enqueueOperation(request);
        }

        /// <summary>
        /// Uses the same lookup rules as WriteValue; the value comes back through
        /// OnCharacteristicRead.
        /// </summary>
        public void ReadValue(string serviceUuid, string characteristicUuid)
        {
            GATTRequest request = new GATTRequest();
            request.requestType = GATTRequestType.read;
            request.operation = () =>
            {
                if (gattProfile.ContainsKey(serviceUuid.ToLower()))
                {
                    GATTService service = gattProfile[serviceUuid.ToLower()];
                    if (service.characteristics.ContainsKey(characteristicUuid.ToLower()))
                    {
                        BluetoothGattCharacteristic characteristic = service.characteristics[characteristicUuid.ToLower()];
                        bool success = gatt.ReadCharacteristic(characteristic);
                        return success;
                    }
                    else { Console.WriteLine("No matching characteristic"); }
                }
                else { Console.WriteLine("No matching service"); }
                signalEndOfOperation();
                return false;
            };
            enqueueOperation(request);
        }

        /// <summary>
        /// Enabling takes two steps: the local notification flag is set, then the descriptor is
        /// written on the device. The request ends in OnDescriptorWrite.
        /// </summary>
        public void EnableNotifications(string serviceUuid, string characteristicUuid)
        {
            GATTRequest request = new GATTRequest();
            request.requestType = GATTRequestType.enableNotification;
            request.operation = () =>
            {
                if (gattProfile.ContainsKey(serviceUuid.ToLower()))
                {
                    GATTService service = gattProfile[serviceUuid.ToLower()];
                    if (service.characteristics.ContainsKey(characteristicUuid.ToLower()))
                    {
                        // Set characteristic notification
                        BluetoothGattCharacteristic characteristic = service.characteristics[characteristicUuid.ToLower()];
                        // Client is responsible for all communication from client to peripheral
                        bool success = gatt.SetCharacteristicNotification(characteristic, true);
                        // Set notification on local device above then update cccd on remote device to do the same thing
                        // Use write descriptor to configurate descriptor on remote device with GATT configuration
                        BluetoothGattDescriptor descriptor = characteristic.GetDescriptor(UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));
                        // EnableNotificationValue is copied into a new array before being set on
                        // the descriptor.
                        byte[] data = new byte[BluetoothGattDescriptor.EnableNotificationValue.Count];
                        BluetoothGattDescriptor.EnableNotificationValue.CopyTo(data, 0);
                        bool successFlag = descriptor.SetValue(data);
                        gatt.WriteDescriptor(descriptor);
                        return successFlag;
                    } else { Console.WriteLine("No matching characteristic"); }
                }else { Console.WriteLine("No matching service"); }
                signalEndOfOperation();
                return false;
            };
            enqueueOperation(request);
        }

        public void DisableNotifications(string serviceUuid, string characteristicUuid) { }

    }
}
