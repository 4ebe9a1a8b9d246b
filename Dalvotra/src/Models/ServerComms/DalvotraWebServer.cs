/*
 * Shapes for a tower lookup response from the server: a status string and a list of towers, each
 * with its own list of shows. Every value, coordinates and distance included, is kept as a string.
 */
using System.Collections.Generic;

namespace Dalvotra.Models.ServerComms
{
    public class FullResponse
    {
        public string status { get; set; }
        /// <summary>
        /// TowerDataManager reads the first entry as a status row when its callsign is "failed" or
        /// "error", taking its band as the error code.
        /// </summary>
        public List<TowerResponseData> data { get; set; }
    }

    public class TowerResponseData
    {
        public string band { get; set; }
        public string callsign { get; set; }
        public string channel { get; set; }
        public string city { get; set; }
        public string distance { get; set; }
        public string id { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string network { get; set; }
        public List<ShowData> shows { get; set; }
        public string url { get; set; }
        public string vchannel { get; set; }
        public string rfchannel { get; set; }
    }

    public class ShowData
    {
        public string title { get; set; }
        public string url { get; set; }
    }

}
