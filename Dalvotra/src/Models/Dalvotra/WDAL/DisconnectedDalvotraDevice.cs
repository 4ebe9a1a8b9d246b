/*
 * Callback that passes the disconnected IDalvotraDevice to subscribed handlers.
 */
using Dalvotra.Models.Bluetooth.Interfaces;

namespace Dalvotra.Models.Dalvotra.WDAL
{
    public delegate void DisconnectedDalvotraDevice(IDalvotraDevice device);
}
