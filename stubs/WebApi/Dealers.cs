// Stand-in for the maker's dealer locator: the dealer types (dealers/types) and the search (dealers/search) for the
// dealers of one type, byState (those in the state of state_id) or byLocation (those within the miles asked of a
// position, nearest first, with their distance). Dealers, their types and positions are the data file's.
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace Dalvotra.WebApi
{
    public partial class WebApiServer
    {
        [Endpoint("GET", "/dealers/types")]
        Response DealerTypes(Request r) => Holder(r) == null ? Unauthenticated() : Json(200, new { dealerTypes = Data.GetProperty("dealer_types") });

        [Endpoint("GET", "/dealers/search")]
        Response DealerSearch(Request r)
        {
            if (Holder(r) == null)
                return Unauthenticated();
            var type = r["dealer_type_id"];
            if (!Data.GetProperty("dealer_types").EnumerateArray().Any(t => t.GetProperty("id").GetString() == type))
                return Invalid("dealer_type_id", "The selected dealer type id is invalid.");
            var ofType = Data.GetProperty("dealers").EnumerateArray()
                .Where(d => d.GetProperty("dealer_type_ids").EnumerateArray().Any(t => t.GetString() == type));
            var ic = CultureInfo.InvariantCulture;
            double Lat(JsonElement d) => double.Parse(d.GetProperty("latitude").GetString(), ic);
            double Lon(JsonElement d) => double.Parse(d.GetProperty("longitude").GetString(), ic);
            switch (r["search_type"])
            {
                case "byState":
                    if (!int.TryParse(r["state_id"], out var state) || !Data.GetProperty("states").EnumerateArray().Any(s => s.GetProperty("id").GetInt32() == state))
                        return Invalid("state_id", "The selected state id is invalid.");
                    return Json(200, new { dealers = ofType.Where(d => d.GetProperty("state_id").GetInt32() == state).Select(d => Dealer(d, null)) });
                case "byLocation":
                    if (!double.TryParse(r["latitude"], NumberStyles.Float, ic, out var lat) || !double.TryParse(r["longitude"], NumberStyles.Float, ic, out var lon))
                        return Invalid("latitude", "The latitude and longitude must be numbers.");
                    if (!double.TryParse(r["within"], NumberStyles.Float, ic, out var within) || within <= 0)
                        return Invalid("within", "The within must be a number greater than 0.");
                    return Json(200, new
                    {
                        dealers = ofType.Select(d => (d, miles: Miles(lat, lon, Lat(d), Lon(d)))).Where(x => x.miles <= within)
                            .OrderBy(x => x.miles).Select(x => Dealer(x.d, x.miles))
                    });
                default:
                    return Invalid("search_type", "The selected search type is invalid.");
            }
        }

        // A dealer as the app reads it: its address with the city and the state (name and code) it lies in.
        object Dealer(JsonElement d, double? miles)
        {
            var state = Data.GetProperty("states").EnumerateArray().First(s => s.GetProperty("id").GetInt32() == d.GetProperty("state_id").GetInt32());
            return new
            {
                name = d.GetProperty("name").GetString(), address = d.GetProperty("address").GetString(),
                latitude = d.GetProperty("latitude").GetString(), longitude = d.GetProperty("longitude").GetString(),
                distance = miles?.ToString("0.0", CultureInfo.InvariantCulture),
                postal_code = new
                {
                    code = d.GetProperty("postal_code").GetString(), city = d.GetProperty("city").GetString(),
                    county = new { state = new { name = state.GetProperty("name").GetString(), code = state.GetProperty("code").GetString() } }
                }
            };
        }
    }
}
