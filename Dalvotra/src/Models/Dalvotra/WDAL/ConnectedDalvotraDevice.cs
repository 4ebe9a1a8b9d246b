/*
 * Callback passing a connected IDalvotraDevice, with the same signature as the other WDAL device
 * delegates.
 */
using Dalvotra.Models.Bluetooth.Interfaces;

namespace Dalvotra.Models.Dalvotra.WDAL
{
    public delegate void ConnectedDalvotraDevice(IDalvotraDevice device);
}
