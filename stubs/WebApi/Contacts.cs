// Stand-in for the maker's support contact API: the product categories a help request is about
// (v2/contacts/product-categories, from the data file) and the help requests themselves (POST v2/contacts, a form
// with the sender's name, e-mail, phone, optional address, category and message), kept while the server runs.
using System.Collections.Generic;
using System.Linq;

namespace Dalvotra.WebApi
{
    public class ContactRequest
    {
        public string Name, Email, Phone, Street, City, PostalCode, StateId, Message, OriginatedFrom, CategoryId;
    }

    public partial class WebApiServer
    {
        [Kept] public List<ContactRequest> ContactRequests = new List<ContactRequest>();

        [Endpoint("GET", "/v2/contacts/product-categories")]
        Response ContactCategories(Request r) =>
            Holder(r) == null ? Unauthenticated() : Json(200, new { productCategories = Data.GetProperty("contact_product_categories") });

        // A signed-in user's or the app's (client) token.
        [Endpoint("POST", "/v2/contacts")]
        Response Contact(Request r)
        {
            if (Holder(r) == null)
                return Unauthenticated();
            if (string.IsNullOrWhiteSpace(r["name"]))
                return Invalid("name", "The name field is required.");
            if (!IsEmail(r["email"]))
                return Invalid("email", "The email must be a valid email address.");
            if (string.IsNullOrWhiteSpace(r["phone"]))
                return Invalid("phone", "The phone field is required.");
            if (!Data.GetProperty("contact_product_categories").EnumerateArray().Any(c => c.GetProperty("id").GetRawText() == r["contact_product_category_id"]))
                return Invalid("contact_product_category_id", "The selected contact product category id is invalid.");
            if (r["state_id"] != null && !Data.GetProperty("states").EnumerateArray().Any(s => s.GetProperty("id").GetRawText() == r["state_id"]))
                return Invalid("state_id", "The selected state id is invalid.");
            if (string.IsNullOrWhiteSpace(r["message"]))
                return Invalid("message", "The message field is required.");
            ContactRequests.Add(new ContactRequest
            {
                Name = r["name"], Email = r["email"], Phone = r["phone"], Street = r["street"], City = r["city"], PostalCode = r["postal_code"],
                StateId = r["state_id"], Message = r["message"], OriginatedFrom = r["originated_from"], CategoryId = r["contact_product_category_id"]
            });
            return Json(201, new { message = "Your request has been received." });
        }
    }
}
