/*
 * Callback that passes the IDalvotraDevice reported as ready for update.
 */
using Dalvotra.Models.Bluetooth.Interfaces;

namespace Dalvotra.Models.Dalvotra.WDAL
{
    public delegate void DeviceReadyForUpdate(IDalvotraDevice device);
}
