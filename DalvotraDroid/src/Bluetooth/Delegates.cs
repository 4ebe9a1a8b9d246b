/*
 * Callback signatures for Bluetooth peripheral events, each keyed by a peripheral ID string, plus
 * the kinds of GATT request that can be made.
 */
using System;

namespace Dalvotra.Droid.Bluetooth
{
    public delegate void Disconnected (string peripheralID);
    public delegate void Connected (string peripheralID);
    public delegate void FinishedGattDiscovery (string peripheralID);
    public delegate void NewCharValue(string peripheralID, string serviceUuid, string characteristicUuid, Byte[] data);
    public delegate void DidWriteCharValue(string peripheralID, string serviceUuid, string characteristicUuid);
    public enum GATTRequestType { write, read, enableNotification, enableIndication, disableNotification, disableIndication, discoverServices, mtuUpdate }
    /// <summary>
    /// Pairs a GATT request kind with the deferred operation that performs it and reports success
    /// as a bool.
    /// </summary>
    public class GATTRequest
    {
        public GATTRequestType requestType;
        public Func<bool> operation;
    }
}
