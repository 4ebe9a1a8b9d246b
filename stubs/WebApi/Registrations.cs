// Stand-in for the maker's product registration API (v2/products/registrations): a signed-in user registers a product
// by its serial number (a Bluetooth device's MAC, as the app sends it), which must be a QR code's identifier in the
// data file, and lists the registrations of their own account. Registrations are kept while the server runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Dalvotra.WebApi
{
    public class Registration
    {
        public string Id, Email, SerialNumber, Nickname, PurchasedAt, OriginatedFrom, RetailerId, ProviderId, ReceiveOffers;
    }

    public partial class WebApiServer
    {
        [Kept] public List<Registration> Registrations = new List<Registration>();

        JsonElement CodeOf(string identifier) => Data.GetProperty("qr_codes").EnumerateArray()
            .FirstOrDefault(c => string.Equals(c.GetProperty("identifier").GetString(), identifier, StringComparison.OrdinalIgnoreCase));

        // A registration as the app reads it: its product and its QR codes (with the variant's capabilities).
        object Shown(Registration g, string codes)
        {
            var code = CodeOf(g.SerialNumber);
            var qr = new { id = code.GetProperty("id").GetString(), qrCodeType = code.GetProperty("qrCodeType"), variant = code.GetProperty("variant") };
            return new Dictionary<string, object>
            {
                ["id"] = g.Id, ["serial_number"] = g.SerialNumber, ["nickname"] = g.Nickname, ["purchased_at"] = g.PurchasedAt,
                ["originated_from"] = g.OriginatedFrom, ["retailer_id"] = g.RetailerId, ["provider_id"] = g.ProviderId,
                ["receive_offers"] = g.ReceiveOffers, ["product"] = code.GetProperty("variant").GetProperty("product"),
                [codes] = new[] { qr }
            };
        }

        [Endpoint("POST", "/v2/products/registrations")]
        Response AddRegistration(Request r)
        {
            var user = Holder(r)?.Email;
            if (user == null)
                return Unauthenticated();
            var serial = r["serial_number"];
            if (string.IsNullOrEmpty(serial))
                return Invalid("serial_number", "The serial number field is required.");
            if (CodeOf(serial).ValueKind == JsonValueKind.Undefined)
                return Invalid("serial_number", "The selected serial number is invalid.");
            if (Registrations.Any(g => g.Email == user && string.Equals(g.SerialNumber, serial, StringComparison.OrdinalIgnoreCase)))
                return Invalid("serial_number", "The serial number has already been registered.");
            var registration = new Registration
            {
                Id = Guid.NewGuid().ToString(), Email = user, SerialNumber = serial,
                Nickname = r["nickname"], PurchasedAt = r["purchased_at"], OriginatedFrom = r["originated_from"],
                RetailerId = r["retailer_id"], ProviderId = r["provider_id"], ReceiveOffers = r["receive_offers"]
            };
            Registrations.Add(registration);
            return Json(201, Shown(registration, "qrCodes"));
        }

        // The caller's registrations, all of them (the app asks paginated=false).
        [Endpoint("GET", "/v2/products/registrations")]
        Response UserRegistrations(Request r)
        {
            var user = Holder(r)?.Email;
            if (user == null)
                return Unauthenticated();
            return Json(200, new { registrations = Registrations.Where(g => g.Email == user).Select(g => Shown(g, "redactedQrCodes")) });
        }
    }
}
