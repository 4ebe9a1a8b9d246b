/*
 * Holds a reply: the resourceid and task it refers to, plus optional scan results, saved hotspots
 * or a url, each null when not filled.
 */
namespace Dalvotra
{
    public class ResponseObject
    {
        public string resourceid { get; set; }
        public string task { get; set; }
        public ScanResponse[] scan { get; set; }
        public SavedNetworks[] hotspots {get;set;}
        public string url { get; set; }
    }

    public class ScanResponse
    {
        public string encrypt { get; set; }
        public string SSID { get; set; }
        public string quality_percent { get; set; }
    }
}
