/*
 * Callback passing WiFiScanRecord lists, with the same signature as Traveler ScanCompleted.
 */
using System.Collections.Generic;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    public delegate void SSIDScanCompleted(List<WiFiScanRecord> ssidList);
}
