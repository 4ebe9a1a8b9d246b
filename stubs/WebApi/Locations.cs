// Stand-in for the maker's locations API (v2/locations/countries and states), from the data file. Any token the
// server handed out may read them; the app's start-up takes a list coming back as proof its user token still holds.
using System.Linq;
using System.Text.Json;

namespace Dalvotra.WebApi
{
    public partial class WebApiServer
    {
        [Endpoint("GET", "/v2/locations/countries")]
        Response Countries(Request r) => Holder(r) == null ? Unauthenticated() : Json(200, new { countries = Data.GetProperty("countries") });

        [Endpoint("GET", "/v2/locations/states")]
        Response States(Request r)
        {
            if (Holder(r) == null)
                return Unauthenticated();
            var countries = Data.GetProperty("countries").EnumerateArray().ToDictionary(c => c.GetProperty("id").GetInt32());
            var states = Data.GetProperty("states").EnumerateArray().Select(s => new
            {
                id = s.GetProperty("id").GetInt32(),
                country = countries[s.GetProperty("country_id").GetInt32()],
                name = s.GetProperty("name").GetString(),
                code = s.GetProperty("code").GetString(),
                fips = s.GetProperty("fips").GetString()
            });
            return Json(200, new { states });
        }
    }
}
