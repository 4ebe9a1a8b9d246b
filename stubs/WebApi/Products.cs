// Stand-in for the maker's product catalogue (products, retailers, providers): the lists the registration form's
// pickers and the manuals popup show, from the data file. products?serialized=true&mobile_registrable=true answers
// only the products with those flags set. Any token the server handed out may read them.
using System.Linq;
using System.Text.Json;

namespace Dalvotra.WebApi
{
    public partial class WebApiServer
    {
        // A product as the app reads it: id, model_number, short_title, title, its thumbnail and gps_enabled.
        static object Product(JsonElement p) => new
        {
            id = p.GetProperty("id").GetInt32(), model_number = p.GetProperty("model_number").GetString(),
            short_title = p.GetProperty("short_title").GetString(), title = p.GetProperty("title").GetString(),
            gps_enabled = p.GetProperty("gps_enabled").GetBoolean() ? "1" : "0", thumbnail = p.GetProperty("thumbnail")
        };

        JsonElement ProductById(string id) => Data.GetProperty("products").EnumerateArray()
            .FirstOrDefault(p => p.GetProperty("id").GetInt32().ToString() == id);

        [Endpoint("GET", "/products")]
        Response Products(Request r)
        {
            if (Holder(r) == null)
                return Unauthenticated();
            bool wanted(JsonElement p, string flag) => r[flag] != "true" || p.GetProperty(flag).GetBoolean();
            return Json(200, new
            {
                products = Data.GetProperty("products").EnumerateArray()
                    .Where(p => wanted(p, "serialized") && wanted(p, "mobile_registrable")).Select(Product)
            });
        }

        [Endpoint("GET", "/retailers")]
        Response Retailers(Request r) => Holder(r) == null ? Unauthenticated() : Json(200, new { retailers = Data.GetProperty("retailers") });

        [Endpoint("GET", "/providers")]
        Response Providers(Request r) => Holder(r) == null ? Unauthenticated() : Json(200, new { providers = Data.GetProperty("providers") });
    }
}
