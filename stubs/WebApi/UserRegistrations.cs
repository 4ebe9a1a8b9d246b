// Stand-in for the maker's authorised-user API (v2/products/user-registrations): the owner of a registration gives
// another person (name, e-mail) access to the product, as owner or not, until a time or for good; the server "e-mails"
// that person a 6-digit pairing code (written to its stderr log, as they would read it in their mail). Signed in with
// that e-mail, the person lists their user registrations and verifies one with the code (POST .../verify). The owner
// updates one (PATCH: owner, access_expires_at, create_code makes a new code and asks for verifying again) and removes
// one (DELETE), both 204. Kept while the server runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Dalvotra.WebApi
{
    public class UserRegistration
    {
        public string Identifier, RegistrationId, Owner, Name, Email, AccessExpiresAt, PairingCode;
        public bool Verified;
    }

    public partial class WebApiServer
    {
        [Kept] public List<UserRegistration> UserRegistrations = new List<UserRegistration>();

        // A user registration as the registration's listing shows it to `email`.
        static object ShownUser(UserRegistration u, string email) => new
        {
            identifier = u.Identifier, access_expires_at = u.AccessExpiresAt, verified = u.Verified,
            current_user = string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase),
            redactedUser = new { id = u.Email.ToLowerInvariant(), name = u.Name }
        };

        // A user registration as its user reads it: with the registration's serial and product.
        object ShownToUser(UserRegistration u)
        {
            var g = Registrations.First(x => x.Id == u.RegistrationId);
            return new
            {
                identifier = u.Identifier, owner = u.Owner, verified = u.Verified, access_expires_at = u.AccessExpiresAt,
                registration = new { serial_number = g.SerialNumber, product = ProductOf(g) }
            };
        }

        void MailPairingCode(UserRegistration u)
        {
            u.PairingCode = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            var g = Registrations.First(x => x.Id == u.RegistrationId);
            Log($"  mail to {u.Email}: {Accounts.GetValueOrDefault(g.Email.ToLowerInvariant())?.Name ?? g.Email} shared their product {g.SerialNumber} " +
                $"with you. Your pairing code is {u.PairingCode}");
        }

        static bool IsTime(string s) => s == null || DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out _);

        [Endpoint("POST", "/v2/products/user-registrations")]
        Response AddUserRegistration(Request r)
        {
            var user = Holder(r)?.Email;
            if (user == null)
                return Unauthenticated();
            var registration = Registrations.FirstOrDefault(g => g.Id == r["registration_id"] && g.Email == user);
            if (registration == null)
                return Invalid("registration_id", "The selected registration id is invalid.");
            if (string.IsNullOrWhiteSpace(r["name"]))
                return Invalid("name", "The name field is required.");
            if (!IsEmail(r["email"]))
                return Invalid("email", "The email must be a valid email address.");
            if (string.Equals(r["email"], user, StringComparison.OrdinalIgnoreCase)
                    || UserRegistrations.Any(u => u.RegistrationId == registration.Id && string.Equals(u.Email, r["email"], StringComparison.OrdinalIgnoreCase)))
                return Invalid("email", "This user already has access to this product.");
            if (!IsTime(r["access_expires_at"]))
                return Invalid("access_expires_at", "The access expires at is not a valid date.");
            var added = new UserRegistration
            {
                Identifier = Guid.NewGuid().ToString(), RegistrationId = registration.Id, Owner = r["owner"] == "1" ? "1" : "0",
                Name = r["name"], Email = r["email"], AccessExpiresAt = r["access_expires_at"]
            };
            UserRegistrations.Add(added);
            MailPairingCode(added);
            return Json(201, ShownToUser(added));
        }

        // The caller's own user registrations (the app asks paginated=false).
        [Endpoint("GET", "/v2/products/user-registrations")]
        Response ListUserRegistrations(Request r)
        {
            var user = Holder(r)?.Email;
            if (user == null)
                return Unauthenticated();
            return Json(200, new
            {
                userRegistrations = UserRegistrations.Where(u => string.Equals(u.Email, user, StringComparison.OrdinalIgnoreCase)).Select(ShownToUser)
            });
        }

        // The user registration of that identifier on one of the caller's registrations, else the answer: 401 signed
        // out, 404 when it is not theirs to change.
        UserRegistration OwnedUserRegistration(Request r, out Response refused)
        {
            var user = Holder(r)?.Email;
            var found = user == null ? null : UserRegistrations.FirstOrDefault(u => u.Identifier == r.Route["identifier"]
                && Registrations.Any(g => g.Id == u.RegistrationId && g.Email == user));
            refused = user == null ? Unauthenticated() : found == null ? Json(404, new { message = "No query results for model [UserRegistration]." }) : null;
            return found;
        }

        [Endpoint("PATCH", "/v2/products/user-registrations/{identifier}")]
        Response UpdateUserRegistration(Request r)
        {
            var u = OwnedUserRegistration(r, out var refused);
            if (u == null)
                return refused;
            if (!IsTime(r["access_expires_at"]))
                return Invalid("access_expires_at", "The access expires at is not a valid date.");
            u.Owner = r["owner"] == "1" ? "1" : "0";
            u.AccessExpiresAt = r["access_expires_at"];
            if (r["create_code"] == "1")
            {
                u.Verified = false;
                MailPairingCode(u);
            }
            return new Response { Status = 204 };
        }

        [Endpoint("DELETE", "/v2/products/user-registrations/{identifier}")]
        Response DeleteUserRegistration(Request r)
        {
            var u = OwnedUserRegistration(r, out var refused);
            if (u == null)
                return refused;
            UserRegistrations.Remove(u);
            return new Response { Status = 204 };
        }

        // The person the code was mailed to verifies their access with it: 400 for a wrong code, 403 for another person
        // or an access that has expired.
        [Endpoint("POST", "/v2/products/user-registrations/{identifier}/verify")]
        Response VerifyUserRegistration(Request r)
        {
            var user = Holder(r)?.Email;
            if (user == null)
                return Unauthenticated();
            var u = UserRegistrations.FirstOrDefault(x => x.Identifier == r.Route["identifier"]);
            if (u == null || !string.Equals(u.Email, user, StringComparison.OrdinalIgnoreCase))
                return Json(403, new { message = "This action is unauthorized." });
            if (u.AccessExpiresAt != null && DateTime.Parse(u.AccessExpiresAt, System.Globalization.CultureInfo.InvariantCulture) < DateTime.Now)
                return Json(403, new { message = "Your access to this product has expired." });
            if (r["pairing_code"] != u.PairingCode)
                return Json(400, new { message = "The pairing code is incorrect." });
            u.Verified = true;
            return Json(200, new { message = "Your access has been verified." });
        }
    }
}
