// Stand-in for the maker's content API: the policies (admin/policies/{name}?delivery_type=url, public, asked before
// any token exists), the product manuals (v2/content/documents) and the firmware updates (v2/content/updates) by
// model number, newest version first, each by its id as a link (delivery_type=url) to its file, and the update files
// themselves on the file host. All from the data file's policies, documents and updates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Dalvotra.WebApi
{
    public partial class WebApiServer
    {
        const string FileHost = "files.device-cloud.example";

        // The update files downloaded, in order (a test's record, not kept).
        public readonly List<string> UpdateDownloads = new List<string>();

        [Endpoint("GET", "/admin/policies/{name}")]
        Response Policy(Request r)
        {
            if (r["delivery_type"] != "url")
                return Invalid("delivery_type", "The selected delivery type is invalid.");
            return Data.GetProperty("policies").TryGetProperty(r["name"], out var url)
                ? Json(200, new { url = url.GetString() }) : Json(404, new { message = "Not Found" });
        }

        [Endpoint("GET", "/v2/content/documents")]
        Response Documents(Request r) => ContentList(r, "documents");

        [Endpoint("GET", "/v2/content/updates")]
        Response Updates(Request r) => ContentList(r, "updates");

        [Endpoint("GET", "/v2/content/documents/{id}")]
        Response Document(Request r) => ContentLink(r, "documents");

        [Endpoint("GET", "/v2/content/updates/{id}")]
        Response Update(Request r) => ContentLink(r, "updates");

        // The items of one model (any case), newest first, at most limit of them; any token the server handed out.
        Response ContentList(Request r, string kind)
        {
            if (Holder(r) == null)
                return Unauthenticated();
            if (string.IsNullOrEmpty(r["model_number"]))
                return Invalid("model_number", "The model number field is required.");
            int limit = int.TryParse(r["limit"], out var l) && l > 0 ? l : 15;
            var items = Data.GetProperty(kind).EnumerateArray()
                .Where(i => string.Equals(i.GetProperty("model_number").GetString(), r["model_number"], StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(i => Version.Parse(i.GetProperty("version").GetString())).Take(limit)
                .Select(i => new { id = i.GetProperty("id").GetString(), model_number = i.GetProperty("model_number").GetString(),
                    version = i.GetProperty("version").GetString(), title = i.GetProperty("title").GetString() });
            return Json(200, new System.Collections.Generic.Dictionary<string, object> { [kind] = items });
        }

        Response ContentLink(Request r, string kind)
        {
            if (Holder(r) == null)
                return Unauthenticated();
            if (r["delivery_type"] != "url")
                return Invalid("delivery_type", "The selected delivery type is invalid.");
            var item = ContentItem(kind, i => i.GetProperty("id").GetString() == r["id"]);
            return item.ValueKind == JsonValueKind.Undefined ? Json(404, new { message = "Not Found" })
                : Json(200, new { url = $"https://{FileHost}/{kind}/{item.GetProperty("file").GetString()}" });
        }

        JsonElement ContentItem(string kind, Func<JsonElement, bool> which) => Data.GetProperty(kind).EnumerateArray().FirstOrDefault(which);

        // An update's file: its lines (a bootloader file in text).
        [Endpoint("GET", "/updates/{file}", Host = FileHost)]
        Response UpdateFile(Request r)
        {
            var item = ContentItem("updates", i => i.GetProperty("file").GetString() == r["file"]);
            if (item.ValueKind == JsonValueKind.Undefined)
                return Json(404, new { message = "Not Found" });
            UpdateDownloads.Add(r["file"]);
            var text = string.Concat(item.GetProperty("lines").EnumerateArray().Select(line => line.GetString() + "\n"));
            return new Response { Status = 200, File = Encoding.ASCII.GetBytes(text), ContentType = "application/octet-stream" };
        }
    }
}
