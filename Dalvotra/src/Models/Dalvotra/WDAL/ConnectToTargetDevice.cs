/*
 * Callback that hands over the IDalvotraDevice connected as the target.
 */
using Dalvotra.Models.Bluetooth.Interfaces;
namespace Dalvotra.Models.Dalvotra.WDAL
{
    public delegate void ConnectedToTargetDevice(IDalvotraDevice device);
}
