/*
 * Callback that hands listeners a list of ScanController spectrum scan data points.
 */
using System.Collections.Generic;

using Dalvotra.Models.Scan;

namespace Dalvotra.Models.Dalvotra.Device.SLMPro
{
    public delegate void UpdatedSpectralData (List<Scan.ScanController.SpectrumScanDataPoint> spectralDataUpdate);
}
