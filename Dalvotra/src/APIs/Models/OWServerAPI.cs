/*
 * Two plain data holders for a device's identity, coordinates, firmware version and channel list.
 * The second has the same four string fields under shorter names, uses a different channel-entry
 * type, and adds a list of DDTower entries.
 */
using System.Collections.Generic;
using Dalvotra.Models.Scan;
using Dalvotra.Models.TowerData;

namespace Dalvotra.APIs.Models
{
    public class SmartWaveDataObject
    {
        public string SerialNumber { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string FirwareVersion { get; set; }
        public List<Dalvotra.Models.Scan.ScanController.ChannelDataEntry> channels { get; set; }
    }


    public class DDSmartWaveDataObject
    {
        public string SN { get; set; }
        public string Lat { get; set; }
        public string Long { get; set; }
        public string FV { get; set; }
        public List<Dalvotra.Models.Scan.ScanController.DDChannelDataEntry> Chnls { get; set; }
        public List<DDTower> Twrs { get; set; }
    }

}
