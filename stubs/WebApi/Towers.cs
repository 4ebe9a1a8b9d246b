// Stand-in for the maker's TV tower lookup (util/tv-towers, byLocation): the stations of the data file's tv_towers
// within the asked miles of the asked position, nearest first, with their distance. It answers a guest token of the
// tv-tower-data scope only (the app sends it as access_token).
using System;
using System.Globalization;
using System.Linq;

namespace Dalvotra.WebApi
{
    public partial class WebApiServer
    {
        static double Miles(double lat1, double lon1, double lat2, double lon2)
        {
            double rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
            return 3958.8 * 2 * Math.Asin(Math.Sqrt(a));
        }

        [Endpoint("GET", "/util/tv-towers")]
        Response TvTowers(Request r)
        {
            var ic = CultureInfo.InvariantCulture;
            if (r["access_token"] == null || !Tokens.TryGetValue(r["access_token"], out var guest) || guest.Scope != "tv-tower-data")
                return Unauthenticated();
            if (r["search_type"] != "byLocation")
                return Invalid("search_type", "The selected search type is invalid.");
            if (!double.TryParse(r["latitude"], NumberStyles.Float, ic, out var lat) || !double.TryParse(r["longitude"], NumberStyles.Float, ic, out var lon))
                return Invalid("latitude", "The latitude and longitude must be numbers.");
            if (!double.TryParse(r["miles"], NumberStyles.Float, ic, out var miles))
                return Invalid("miles", "The miles must be a number.");
            var stations = Data.GetProperty("tv_towers").EnumerateArray()
                .Select(t => (t, d: Miles(lat, lon, double.Parse(t.GetProperty("Latitude").GetString(), ic), double.Parse(t.GetProperty("Longitude").GetString(), ic))))
                .Where(s => s.d <= miles).OrderBy(s => s.d)
                .Select(s => new
                {
                    CallSign = s.t.GetProperty("CallSign").GetString(), RFChannel = s.t.GetProperty("RFChannel").GetString(),
                    Distance = s.d.ToString("0.0", ic), Latitude = s.t.GetProperty("Latitude").GetString(),
                    Longitude = s.t.GetProperty("Longitude").GetString(), Channels = s.t.GetProperty("Channels")
                });
            return Json(200, new
            {
                Stations = stations, LogoRootPath = "https://images.towerlookup.example/logos",
                Location = lat.ToString("0.0000", ic) + "," + lon.ToString("0.0000", ic), Precision = "location"
            });
        }
    }
}
