/*
 * Callback that hands handlers the list of WiFiScanRecord entries from a scan.
 */
using System.Collections.Generic;

namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public delegate void ScanCompleted(List<WiFiScanRecord> ssidList);
}
