// Stand-in for the maker's QR code API (v2/qr-codes/details): what product a code or a device's identifier (the MAC a
// Bluetooth device advertises) stands for, and how it is set up (its type's onboarding processes), from the data
// file's qr_codes; and qr-codes/types: the product types the codes are of, each with its onboarding processes.
// Details: anyone may ask: a signed-in user, a client, or a phone whose user is signed out (the app then sends no
// token); a token the server does not know (an ended session) is refused. Types: any token the server handed out.
using System;
using System.Linq;
using System.Text.Json;

namespace Dalvotra.WebApi
{
    public partial class WebApiServer
    {
        // The types of the data file's codes, each once (a scanned code names its type by the identifier).
        [Endpoint("GET", "/qr-codes/types")]
        Response QrCodeTypes(Request r)
        {
            if (Holder(r) == null)
                return Unauthenticated();
            var types = Data.GetProperty("qr_codes").EnumerateArray().Select(c => c.GetProperty("qrCodeType"))
                .GroupBy(t => t.GetProperty("identifier").GetString()).Select(g => g.First());
            return Json(200, new { types });
        }

        [Endpoint("POST", "/v2/qr-codes/details")]
        Response QrCodeDetails(Request r)
        {
            if (r.Bearer != null && Holder(r) == null)
                return Unauthenticated();
            var identifier = r["identifier"];
            if (string.IsNullOrEmpty(identifier))
                return Invalid("identifier", "The identifier field is required.");
            var code = Data.GetProperty("qr_codes").EnumerateArray()
                .FirstOrDefault(c => string.Equals(c.GetProperty("identifier").GetString(), identifier, StringComparison.OrdinalIgnoreCase));
            if (code.ValueKind == JsonValueKind.Undefined)
                return Json(404, new { message = "No query results for model [QrCode]." });
            return Json(200, new
            {
                id = code.GetProperty("id").GetString(),
                identifier = code.GetProperty("identifier").GetString(),
                qrCodeType = code.GetProperty("qrCodeType"),
                variant = code.GetProperty("variant")
            });
        }
    }
}
