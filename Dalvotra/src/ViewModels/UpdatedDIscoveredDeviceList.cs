/*
 * Callback that passes a List of WGDevice entries from BluetoothViews.
 */
using System.Collections.Generic;
using Dalvotra.BluetoothViews;

namespace Dalvotra.ViewModels
{
    public delegate void UpdatedDiscoveredDeviceList(List<WGDevice> devices);
}
