/*
 * Three scan callbacks that carry a list of channel entries, a single channel entry, or spectrum
 * points with a bool end flag.
 */
using System.Collections.Generic;

namespace Dalvotra.Models.Scan
{
    public delegate void UpdatedChannelSummaryData(List<ScanController.ChannelDataEntry> summaryChannelUpdate);
    public delegate void UpdatedSingleChannelData(ScanController.ChannelDataEntry singleChannelUpdate);
    public delegate void UpdatedSpectrumData(List<ScanController.SpectrumScanDataPoint> spectralDataUpdate, bool end);
}
