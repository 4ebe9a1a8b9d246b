/*
 * Callback that passes a found IDalvotraDevice to handlers, one device per call.
 */
using Dalvotra.Models.Bluetooth.Interfaces;

namespace Dalvotra.Models.Dalvotra.WDAL
{
    public delegate void FoundDalvotraDevice(IDalvotraDevice device);
}
