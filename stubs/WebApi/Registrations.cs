// Stand-in for the maker's product registration API (v2/products/registrations): a signed-in user registers a product
// by its serial number, either a QR code's identifier in the data file (a Bluetooth device's MAC, as the app sends it)
// or, from the registration form, any serial of a product_id in the data file's mobile-registrable products; a serial
// is registered once, to one account. The user lists, renames (PUT, 204) and deletes (DELETE, 204) the registrations
// of their own account. Registrations are kept while the server runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Dalvotra.WebApi
{
    public class Registration
    {
        public string Id, Email, SerialNumber, ProductId, Nickname, PurchasedAt, OriginatedFrom, RetailerId, ProviderId, ReceiveOffers;
    }

    public partial class WebApiServer
    {
        [Kept] public List<Registration> Registrations = new List<Registration>();

        JsonElement CodeOf(string identifier) => Data.GetProperty("qr_codes").EnumerateArray()
            .FirstOrDefault(c => string.Equals(c.GetProperty("identifier").GetString(), identifier, StringComparison.OrdinalIgnoreCase));

        // A registration as the app reads it: its product, its QR codes (with the variant's capabilities; none for a
        // serial registered from the form) and the users the owner authorised (UserRegistrations.cs), as `email` sees them.
        object Shown(Registration g, string codes, string email)
        {
            var code = CodeOf(g.SerialNumber);
            var qr = code.ValueKind == JsonValueKind.Undefined ? new object[0]
                : new[] { new { id = code.GetProperty("id").GetString(), qrCodeType = code.GetProperty("qrCodeType"), variant = code.GetProperty("variant") } };
            return new Dictionary<string, object>
            {
                ["id"] = g.Id, ["product_id"] = g.ProductId, ["serial_number"] = g.SerialNumber, ["nickname"] = g.Nickname,
                ["purchased_at"] = g.PurchasedAt, ["originated_from"] = g.OriginatedFrom, ["retailer_id"] = g.RetailerId,
                ["provider_id"] = g.ProviderId, ["receive_offers"] = g.ReceiveOffers, ["product"] = ProductOf(g), [codes] = qr,
                ["userRegistrations"] = UserRegistrations.Where(u => u.RegistrationId == g.Id).Select(u => ShownUser(u, email))
            };
        }

        object ProductOf(Registration g)
        {
            var code = CodeOf(g.SerialNumber);
            return code.ValueKind != JsonValueKind.Undefined ? code.GetProperty("variant").GetProperty("product") : Product(ProductById(g.ProductId));
        }

        [Endpoint("POST", "/v2/products/registrations")]
        Response AddRegistration(Request r)
        {
            var user = Holder(r)?.Email;
            if (user == null)
                return Unauthenticated();
            var serial = r["serial_number"];
            var productId = r["product_id"];
            if (string.IsNullOrEmpty(serial))
                return Invalid("serial_number", "The serial number field is required.");
            if (!string.IsNullOrEmpty(productId) && (ProductById(productId).ValueKind == JsonValueKind.Undefined
                    || !ProductById(productId).GetProperty("mobile_registrable").GetBoolean()))
                return Invalid("product_id", "The selected product id is invalid.");
            if (string.IsNullOrEmpty(productId) && CodeOf(serial).ValueKind == JsonValueKind.Undefined)
                return Invalid("serial_number", "The selected serial number is invalid.");
            if (Registrations.Any(g => string.Equals(g.SerialNumber, serial, StringComparison.OrdinalIgnoreCase)))
                return Invalid("serial_number", "The serial number has already been registered.");
            var registration = new Registration
            {
                Id = Guid.NewGuid().ToString(), Email = user, SerialNumber = serial, ProductId = productId,
                Nickname = r["nickname"], PurchasedAt = r["purchased_at"], OriginatedFrom = r["originated_from"],
                RetailerId = r["retailer_id"], ProviderId = r["provider_id"], ReceiveOffers = r["receive_offers"]
            };
            Registrations.Add(registration);
            return Json(201, Shown(registration, "qrCodes", user));
        }

        // The caller's registrations, all of them (the app asks paginated=false).
        [Endpoint("GET", "/v2/products/registrations")]
        Response ListRegistrations(Request r)
        {
            var user = Holder(r)?.Email;
            if (user == null)
                return Unauthenticated();
            return Json(200, new { registrations = Registrations.Where(g => g.Email == user).Select(g => Shown(g, "redactedQrCodes", user)) });
        }

        // The caller's registration of that id, else the answer: 401 signed out; a missing one and another account's
        // answer the same 404.
        Registration OwnRegistration(Request r, out Response refused)
        {
            var user = Holder(r)?.Email;
            var registration = user == null ? null : Registrations.FirstOrDefault(g => g.Id == r.Route["id"] && g.Email == user);
            refused = user == null ? Unauthenticated() : registration == null ? NotFound() : null;
            return registration;
        }

        static Response NotFound() => Json(404, new { message = "No query results for model [Registration]." });

        [Endpoint("PUT", "/v2/products/registrations/{id}")]
        Response RenameRegistration(Request r)
        {
            var registration = OwnRegistration(r, out var refused);
            if (registration == null)
                return refused;
            if ((r["nickname"] ?? "").Length > 255)
                return Invalid("nickname", "The nickname may not be greater than 255 characters.");
            registration.Nickname = r["nickname"];
            registration.OriginatedFrom = r["originated_from"] ?? registration.OriginatedFrom;
            return new Response { Status = 204 };
        }

        // Deleting a registration ends the access of the users it authorised.
        [Endpoint("DELETE", "/v2/products/registrations/{id}")]
        Response DeleteRegistration(Request r)
        {
            var registration = OwnRegistration(r, out var refused);
            if (registration == null)
                return refused;
            Registrations.Remove(registration);
            UserRegistrations.RemoveAll(u => u.RegistrationId == registration.Id);
            return new Response { Status = 204 };
        }
    }
}
