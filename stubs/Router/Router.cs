// Stand-in for the ConnecT router: its local HTTP API as the app's *_Android classes call it. GET /dalvotra.ico
// answers and /models/ifthisworksthisisntus.html does not (NetworkDiscovery_Android), GET /dalvotrajson.html
// (GetDalvotraInfo_Android), GET /cgi-bin/luci/sys_status?luci_password=&luci_username=admin
// (ConnectInformation_Android), POST /cgi-bin/luci/sys_request with a CommandObject and, for the slow commands,
// GET sys_response?resourceid= (SendCommand_Android). It keeps its state (factory.json at first, then the --state
// file after each change) and does the work: a wrong admin password is refused (403), a scan reports the networks
// in the air around it ("nearby" in its state), joining one needs its key, and sys_status tells what it is
// connected to through the chosen internet source. GET / serves its web UI's first page (DalvotraConnect's WebView).
// Not the unit's, for tests (as they put accounts into the web-API stand-in): GET /stand-in/state answers its state,
// POST /stand-in/factory (optionally ?firmware=BUILD) puts it back to its factory state. DALVOTRA_ROUTER_FIRMWARE
// starts it (and its factory state) with another firmware build installed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Dalvotra.Router
{
    public static class Program
    {
        static readonly string FactoryFile = Path.Combine(AppContext.BaseDirectory, "factory.json");
        static string stateFile;
        static JsonNode state;
        // Answers of the slow commands, kept for sys_response by resourceid.
        static readonly Dictionary<string, JsonObject> answers = new Dictionary<string, JsonObject>();
        static readonly StringBuilder syslog = new StringBuilder();

        public static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--listen");
            string listen = i >= 0 ? args[i + 1] : "127.0.0.1:8080";
            i = Array.IndexOf(args, "--state");
            stateFile = i >= 0 ? args[i + 1] : null;
            state = stateFile != null && File.Exists(stateFile) ? JsonNode.Parse(File.ReadAllText(stateFile))
                : Factory(Environment.GetEnvironmentVariable("DALVOTRA_ROUTER_FIRMWARE"));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + listen + "/");
            listener.Start();
            Console.WriteLine("ConnecT router stand-in on http://" + listen);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Serve(context);
                }
                catch (Exception e)
                {
                    Log("error: " + e.Message);
                    Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        static void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;
            var query = request.Url.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).GroupBy(p => p[0])
                .ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.First().Length > 1 ? g.First()[1] : ""));
            bool admin = query.GetValueOrDefault("luci_username") == "admin" && query.GetValueOrDefault("luci_password") == (string)state["admin_password"];
            Log(request.HttpMethod + " " + path);
            switch (path)
            {
                case "/dalvotra.ico":
                    Reply(context, 200, "image/x-icon", new byte[] { 0, 0, 1, 0, 0, 0 });
                    return;
                case "/dalvotrajson.html":
                    var status = state["status"];
                    Json(context, 200, new JsonObject
                    {
                        ["model"] = (string)status["model"], ["mac_address"] = (string)status["mac_address"],
                        ["app_version"] = (string)status["app_version"], ["boot_version"] = (string)status["boot_version"],
                        ["wifi_version"] = (string)status["wifi_version"], ["api_version"] = (string)status["api_version"],
                    });
                    return;
                case "/":
                    Reply(context, 200, "text/html", Encoding.UTF8.GetBytes(WebUi()));
                    return;
                case "/cgi-bin/luci/savelogs":
                    Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes(syslog.ToString()));
                    return;
                case "/stand-in/state":
                    Json(context, 200, state.AsObject());
                    return;
                case "/stand-in/factory" when request.HttpMethod == "POST":
                    state = Factory(query.GetValueOrDefault("firmware") ?? Environment.GetEnvironmentVariable("DALVOTRA_ROUTER_FIRMWARE"));
                    answers.Clear();
                    Json(context, 200, Done(new JsonObject { ["task"] = "success" }));
                    return;
                case "/cgi-bin/luci/sys_status" when admin:
                    Json(context, 200, Status());
                    return;
                case "/cgi-bin/luci/sys_request" when admin && request.HttpMethod == "POST":
                    var command = JsonNode.Parse(new StreamReader(request.InputStream).ReadToEnd()).AsObject();
                    var answer = Command(command, out bool slow);
                    if (slow)
                    {
                        answers[(string)answer["resourceid"] ?? ""] = answer;
                        Json(context, 202, new JsonObject { ["resourceid"] = (string)answer["resourceid"], ["task"] = "pending" });
                    }
                    else
                        Json(context, 200, answer);
                    return;
                case "/cgi-bin/luci/sys_response" when admin:
                    if (answers.Remove(query.GetValueOrDefault("resourceid") ?? "", out var done))
                        Json(context, 200, done);
                    else
                        Reply(context, 404, "text/plain", new byte[0]);
                    return;
                case "/cgi-bin/luci/sys_status":
                case "/cgi-bin/luci/sys_request":
                case "/cgi-bin/luci/sys_response":
                    Reply(context, 403, "text/plain", Encoding.UTF8.GetBytes("Forbidden"));
                    return;
                default:
                    Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
                    return;
            }
        }

        // Its state out of the factory, with another firmware build installed when one is given.
        static JsonNode Factory(string firmware)
        {
            var factory = JsonNode.Parse(File.ReadAllText(FactoryFile));
            if (!string.IsNullOrEmpty(firmware))
            {
                factory["status"]["board"]["firmware"] = firmware;
                factory["status"]["app_version"] = firmware;
            }
            return factory;
        }

        // The first page of its web UI: the admin sign-in that leads to its settings.
        static string WebUi() =>
            "<!DOCTYPE html><html><head><title>" + (string)state["status"]["model"] + "</title></head><body>"
            + "<h1>" + (string)state["status"]["model"] + "</h1><p>Firmware " + (string)state["status"]["board"]["firmware"] + "</p>"
            + "<form method=\"get\" action=\"/cgi-bin/luci/sys_status\"><input type=\"hidden\" name=\"luci_username\" value=\"admin\">"
            + "<label>Admin password <input type=\"password\" name=\"luci_password\"></label> <button>Log in</button></form></body></html>";

        // The stored status with what the router reports from its state: its own network, its link and signals.
        static JsonObject Status()
        {
            var status = state["status"].DeepClone().AsObject();
            var auth = state["status"]["auth"];
            var wifi = Heard((string)auth["sta2ghz"]["ssid"]);
            bool onWifi = wifi != null && Fits(wifi, (string)state["keys"]["sta2ghz"]);
            string policy = (string)status["policy"];
            status["current_connection"] = (string)auth["wifi2ghz"]["ssid"];
            status["internet_status"] = !Online() ? "Not Connected"
                : policy == "wan_only" ? "Connected to WiFi \"" + wifi["SSID"] + "\""
                : policy == "wwan_only" ? "Connected to 4G" : "Connected to Ethernet";
            status["wifi_signal"] = onWifi ? (string)wifi["quality_percent"] + "%" : "No signal until connected";
            status["modem_signal"] = auth["modem"]["iccid"] != null ? (string)state["cell_signal"] : "No signal until connected";
            return status;
        }

        static bool Online()
        {
            var auth = state["status"]["auth"];
            switch ((string)state["status"]["policy"])
            {
                case "wan_only":
                    var wifi = Heard((string)auth["sta2ghz"]["ssid"]);
                    return wifi != null && Fits(wifi, (string)state["keys"]["sta2ghz"]);
                case "wwan_only":
                    return auth["modem"]["iccid"] != null;
                case "ewan_only":
                    return (bool)state["ethernet_cable"];
                default:
                    return false;
            }
        }

        // A network in the air around the router, by its name.
        static JsonNode Heard(string ssid) => state["nearby"].AsArray().FirstOrDefault(n => (string)n["SSID"] == ssid);

        static bool Fits(JsonNode network, string key) => (string)network["encrypt"] == "OPEN" || (string)network["key"] == key;

        static JsonNode Saved(string ssid) => state["saved_networks"].AsArray().FirstOrDefault(n => (string)n["ssid"] == ssid);

        // Joins a network it hears when the key fits, makes Wi-Fi its internet source and remembers the network.
        static bool Join(string ssid, string key, string encrypt)
        {
            var network = Heard(ssid);
            if (network == null || !Fits(network, key))
                return false;
            encrypt = encrypt ?? (string)network["encrypt"];
            state["status"]["auth"]["sta2ghz"] = new JsonObject { ["encrypt"] = encrypt, ["ssid"] = ssid, ["disabled"] = "false" };
            state["keys"]["sta2ghz"] = key ?? "";
            state["status"]["policy"] = "wan_only";
            var saved = Saved(ssid);
            if (saved == null)
                state["saved_networks"].AsArray().Add(new JsonObject { ["ssid"] = ssid, ["key"] = key ?? "", ["encryption"] = encrypt, ["autoconnect"] = "FIRST CHOICE", ["ignore"] = "no" });
            else
                saved["key"] = key ?? "";
            return true;
        }

        static bool NetworkName(string ssid) => ssid.Length >= 4 && ssid.Length <= 32;

        // One command of the app's CommandObject: the answer in ResponseObject's shape. Slow ones (a scan,
        // software checks and updates, the log) are answered by sys_response, as the unit does.
        static JsonObject Command(JsonObject c, out bool slow)
        {
            string S(string name) => (string)c[name];
            var status = state["status"];
            var auth = status["auth"];
            var answer = new JsonObject { ["resourceid"] = S("resourceid") };
            bool ok = true;
            slow = false;
            if (S("ScanWifi") != null)
            {
                slow = true;
                answer["scan"] = new JsonArray(state["nearby"].AsArray().Where(n => (bool?)n["hidden"] != true)
                    .Select(n => (JsonNode)new JsonObject { ["SSID"] = (string)n["SSID"], ["encrypt"] = (string)n["encrypt"], ["quality_percent"] = (string)n["quality_percent"] }).ToArray());
            }
            else if (S("GetSavedNetworks") != null)
                answer["hotspots"] = new JsonArray(state["saved_networks"].AsArray().Select(n =>
                {
                    var saved = n.DeepClone();
                    saved["quality"] = (string)Heard((string)n["ssid"])?["quality_percent"] ?? "0";
                    saved["signal"] = saved["quality"].DeepClone();
                    return saved;
                }).ToArray());
            else if (c["ConnectToWifi"] is JsonObject wifi)
                ok = Join((string)wifi["SSID"], (string)wifi["Key"], (string)wifi["Encrypt"]);
            else if (S("ConnectToSavedNetwork") != null)
            {
                var saved = Saved(S("SSID"));
                ok = saved != null && Join((string)saved["ssid"], (string)saved["key"], (string)saved["encryption"]);
            }
            else if (S("UpdateSavedNetwork") != null)
            {
                var saved = Saved(S("ssid"));
                ok = saved != null;
                foreach (var field in new[] { "key", "encryption", "autoconnect" })
                    if (ok && S(field) != null)
                        saved[field] = S(field);
            }
            else if (S("DeleteSavedNetwork") != null)
            {
                var saved = Saved(S("ssid"));
                ok = saved != null && state["saved_networks"].AsArray().Remove(saved);
            }
            else if (S("InternetSource") != null)
            {
                var policies = new Dictionary<string, string> { ["wifi"] = "wan_only", ["4g"] = "wwan_only", ["ethernet"] = "ewan_only", ["none"] = "none" };
                ok = policies.TryGetValue(S("InternetSource"), out string policy);
                if (ok)
                    status["policy"] = policy;
            }
            else if (S("ChangeNetwork") != null)
            {
                string radio = S("ChangeNetwork");
                ok = auth[radio] != null && radio != "sta2ghz" && (S("SSID") == null || NetworkName(S("SSID"))) && (string.IsNullOrEmpty(S("Key")) || S("Key").Length >= 8);
                if (ok)
                {
                    if (S("SSID") != null)
                        auth[radio]["ssid"] = S("SSID");
                    if (!string.IsNullOrEmpty(S("Key")))
                        state["keys"][radio] = S("Key");
                    if (S("Encrypt") != null)
                        auth[radio]["encrypt"] = S("Encrypt");
                    if (S("Enable") != null)
                        auth[radio]["disabled"] = S("Enable") == "yes" ? "false" : "true";
                }
            }
            else if (S("ChangeAdminPassword") != null)
            {
                ok = S("ChangeAdminPassword").Length >= 4;
                if (ok)
                    state["admin_password"] = S("ChangeAdminPassword");
            }
            else if (S("QuickSetup") != null)
            {
                ok = (string.IsNullOrEmpty(S("AdminPassword")) || S("AdminPassword").Length >= 4)
                    && (string.IsNullOrEmpty(S("SSID")) || NetworkName(S("SSID"))) && (string.IsNullOrEmpty(S("Key")) || S("Key").Length >= 8);
                if (ok)
                {
                    if (!string.IsNullOrEmpty(S("AdminPassword")))
                        state["admin_password"] = S("AdminPassword");
                    if (!string.IsNullOrEmpty(S("SSID")))
                        auth["wifi2ghz"]["ssid"] = S("SSID");
                    if (!string.IsNullOrEmpty(S("Key")))
                        state["keys"]["wifi2ghz"] = S("Key");
                    status["factory_settings"] = "no";
                }
            }
            else if (S("ChangeAddress") != null)
            {
                ok = IPAddress.TryParse(S("ChangeAddress"), out var address) && address.GetAddressBytes().Length == 4;
                if (ok)
                    state["lan_address"] = S("ChangeAddress");
            }
            else if (S("SetGpsRate") != null)
            {
                if (S("GpsRate") != null)
                {
                    status["gps"]["tracking"] = S("GpsRate") == "0" ? "false" : "true";
                    if (S("GpsRate") != "0")
                        status["gps"]["gpsrate"] = S("GpsRate");
                }
                if (S("WifiOnly") != null)
                    status["gps"]["wifi_only"] = S("WifiOnly") == "yes" ? "true" : "false";
            }
            else if (S("SetAPN") != null)
            {
                ok = !string.IsNullOrWhiteSpace(S("APN"));
                if (ok)
                    auth["modem"]["apn"] = S("APN");
            }
            else if (S("RestartUnit") != null)
                state["boots"] = (int)state["boots"] + 1;
            else if (S("RestoreFactoryDefaults") != null)
            {
                // The settings go back to the factory's; the installed software stays; it restarts.
                var board = status["board"].DeepClone();
                string app = (string)status["app_version"], modem = (string)auth["modem"]["firmware"];
                int boots = (int)state["boots"];
                state = Factory(null);
                state["boots"] = boots + 1;
                state["status"]["board"] = board;
                state["status"]["app_version"] = app;
                state["status"]["auth"]["modem"]["firmware"] = modem;
            }
            else if (S("CheckForSoftware") != null || S("CheckForModemSoftware") != null)
            {
                slow = true;
                bool modem = S("CheckForModemSoftware") != null;
                string current = modem ? (string)auth["modem"]["firmware"] : (string)status["board"]["firmware"];
                string available = (string)state[modem ? "available_modem_firmware" : "available_firmware"];
                answer["task"] = !Online() ? "failed" : current == available ? "none" : "success";
                return Done(answer);
            }
            else if (S("UpdateSoftware") != null || S("UpdateModemSoftware") != null)
            {
                slow = true;
                ok = Online();
                if (ok && S("UpdateModemSoftware") != null)
                    auth["modem"]["firmware"] = (string)state["available_modem_firmware"];
                else if (ok)
                {
                    status["board"]["firmware"] = (string)state["available_firmware"];
                    status["app_version"] = (string)state["available_firmware"];
                    status["board"]["version"] = (string)state["available_version"];
                }
            }
            else if (S("GetSyslog") != null)
            {
                slow = true;
                // As the unit's: the file name follows the last "=".
                answer["url"] = "/cgi-bin/luci/savelogs?file=syslog-" + (string)status["board"]["serial_no"] + ".log";
            }
            else
                ok = false;
            answer["task"] = ok ? "success" : "failed";
            return Done(answer);
        }

        // Writes the state file after a command, then gives back its answer.
        static JsonObject Done(JsonObject answer)
        {
            Log("task " + answer["task"]);
            if (stateFile != null)
                File.WriteAllText(stateFile, state.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            return answer;
        }

        static void Log(string line)
        {
            syslog.AppendLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + " " + line);
            Console.WriteLine(line);
        }

        static void Json(HttpListenerContext context, int code, JsonObject body) =>
            Reply(context, code, "application/json", Encoding.UTF8.GetBytes(body.ToJsonString()));

        static void Reply(HttpListenerContext context, int code, string type, byte[] body)
        {
            context.Response.StatusCode = code;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
