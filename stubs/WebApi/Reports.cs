// Stand-in for the maker's device reports (iot/mqtt/installation and iot/mqtt/error): the app posts a serial number
// (or its own origin) and a JSON data text; each report is kept while the server runs and written to the log.
using System.Collections.Generic;

namespace Dalvotra.WebApi
{
    public class Report
    {
        public string Kind, SerialNumber, Data, OriginatedFrom;
    }

    public partial class WebApiServer
    {
        [Kept] public List<Report> Reports = new List<Report>();

        [Endpoint("POST", "/iot/mqtt/installation")]
        Response InstallationReport(Request r) => AddReport(r, "installation");

        [Endpoint("POST", "/iot/mqtt/error")]
        Response ErrorReport(Request r) => AddReport(r, "error");

        Response AddReport(Request r, string kind)
        {
            if (Holder(r) == null)
                return Unauthenticated();
            if (string.IsNullOrEmpty(r["serial_number"]))
                return Invalid("serial_number", "The serial number field is required.");
            if (string.IsNullOrEmpty(r["data"]))
                return Invalid("data", "The data field is required.");
            Reports.Add(new Report { Kind = kind, SerialNumber = r["serial_number"], Data = r["data"], OriginatedFrom = r["originated_from"] });
            Log($"  {kind} report from {r["serial_number"]}: {r["data"]}");
            return Json(201, new { message = "Created." });
        }
    }
}
