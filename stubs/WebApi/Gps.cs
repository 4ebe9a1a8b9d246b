// Stand-in for the maker's router tracking API (iot/mqtt/gps/{registration id}): the last positions the router of one
// of the caller's registrations reported, newest first, `limit` of them (all when no limit is asked). The fixes are the
// data file's gps_fixes, by the router's serial number, as its routers reported them; a router with none answers none.
using System;
using System.Linq;
using System.Text.Json;

namespace Dalvotra.WebApi
{
    public partial class WebApiServer
    {
        [Endpoint("GET", "/iot/mqtt/gps/{id}")]
        Response GpsFixes(Request r)
        {
            var registration = OwnRegistration(r, out var refused);
            if (registration == null)
                return refused;
            if (r["limit"] != null && (!int.TryParse(r["limit"], out var limit) || limit < 1))
                return Invalid("limit", "The limit must be at least 1.");
            var fixes = Data.GetProperty("gps_fixes").EnumerateArray()
                .Where(f => string.Equals(f.GetProperty("SN").GetString(), registration.SerialNumber, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(f => DateTime.Parse(f.GetProperty("TS").GetString(), null, System.Globalization.DateTimeStyles.RoundtripKind));
            return Json(200, new { coordinates = r["limit"] == null ? fixes.ToList() : fixes.Take(int.Parse(r["limit"])).ToList() });
        }
    }
}
