// Stand-in for the maker's web APIs (https://api.*.example, the update files' host), the internet check
// (https://www.google.com) and the speed test's picture (upload.wikimedia.org). The app reaches it as its HTTPS proxy
// (HTTPS_PROXY): it answers CONNECT for a host that one of its endpoints serves, then speaks TLS as that host with a
// certificate from a CA it makes at start and writes to a PEM file (the app trusts it through SSL_CERT_FILE), then
// HTTP/1.1 (keep-alive; Content-Length or chunked bodies). The endpoints are methods marked [Endpoint] in the area
// files (Accounts.cs, Locations.cs, Internet.cs, ...); their data is WebApiData.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Dalvotra.WebApi
{
    // Marks a method `Response Name(Request r)` of WebApiServer as the answer to METHOD PATH on the hosts that match
    // Host ('*' stands for one label). PATH may hold {name} segments, read back as r.Route["name"].
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class EndpointAttribute : Attribute
    {
        public readonly string Method, Path;
        public string Host = "api.*.example";
        public EndpointAttribute(string method, string path) { Method = method; Path = path; }
    }

    // Marks a field of WebApiServer that holds what the server was told (accounts, tokens, ...): it is kept in the
    // state file, when there is one, between runs.
    [AttributeUsage(AttributeTargets.Field)]
    public class KeptAttribute : Attribute { }

    public class Request
    {
        public string Method, Host, Path, Body;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Query, Form, Route = new Dictionary<string, string>();

        // A field of the body (form or JSON), else of the query string, else of the path; null when absent.
        public string this[string name] =>
            Form.TryGetValue(name, out var v) || Query.TryGetValue(name, out v) || Route.TryGetValue(name, out v) ? v : null;

        public string Bearer => Headers.TryGetValue("Authorization", out var a) && a.StartsWith("Bearer ") ? a.Substring(7).Trim() : null;
    }

    public class Response
    {
        public int Status;
        public string Body;
        public string ContentType = "application/json";
        // A file's bytes, sent instead of Body (no charset).
        public byte[] File;
    }

    public partial class WebApiServer : IDisposable
    {
        readonly TcpListener listener;
        readonly X509Certificate2 ca;
        readonly Dictionary<string, X509Certificate2> certs = new Dictionary<string, X509Certificate2>();
        readonly List<(string method, Regex path, Regex host, MethodInfo handler)> endpoints = new List<(string, Regex, Regex, MethodInfo)>();

        // The data file's root: clients, countries, states, ...
        public readonly JsonElement Data;
        public readonly string CaFile;
        // Where the [Kept] fields are kept between runs; null: only while the server runs.
        public readonly string StateFile;
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        public string ProxyAddress => "http://127.0.0.1:" + Port;

        // Makes the CA, writes it to caFile (PEM), and listens on 127.0.0.1:port (0: any free port).
        public WebApiServer(string caFile, int port = 0, string stateFile = null, string dataFile = null)
        {
            dataFile = dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(WebApiServer).Assembly.Location), "WebApiData.json");
            Data = JsonDocument.Parse(File.ReadAllText(dataFile)).RootElement;
            foreach (var m in typeof(WebApiServer).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                foreach (var e in m.GetCustomAttributes<EndpointAttribute>())
                    endpoints.Add((e.Method, Pattern(Regex.Replace(Regex.Escape(e.Path), @"\\\{(\w+)}", "(?<$1>[^/]+)")),
                        Pattern(Regex.Escape(e.Host).Replace(@"\*", "[^.]+")), m));

            using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var req = new CertificateRequest("CN=Dalvotra web API stand-in CA", key, HashAlgorithmName.SHA256);
                req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
                ca = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            }
            CaFile = Path.GetFullPath(caFile);
            File.WriteAllText(CaFile, ca.ExportCertificatePem() + "\n");
            listener = new TcpListener(IPAddress.Loopback, port);
            StateFile = stateFile;
            if (File.Exists(StateFile))
                using (var state = JsonDocument.Parse(File.ReadAllText(StateFile)))
                    foreach (var f in Kept())
                        if (state.RootElement.TryGetProperty(f.Name, out var value))
                            f.SetValue(this, value.Deserialize(f.FieldType, Saved));
        }

        static readonly JsonSerializerOptions Saved = new JsonSerializerOptions { IncludeFields = true };

        IEnumerable<FieldInfo> Kept() => typeof(WebApiServer).GetFields().Where(f => f.IsDefined(typeof(KeptAttribute)));

        void Save()
        {
            if (StateFile != null)
                File.WriteAllText(StateFile, JsonSerializer.Serialize(Kept().ToDictionary(f => f.Name, f => f.GetValue(this)), Saved));
        }

        static Regex Pattern(string regex) => new Regex("^" + regex + "$", RegexOptions.IgnoreCase);

        public WebApiServer Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(client));
                }
            });
            return this;
        }

        // Points this process's HTTPS clients at the server. .NET reads HTTPS_PROXY once, at the first HttpClient or
        // WebRequest, and OpenSSL reads SSL_CERT_FILE from the native environment (which Environment's setter does not
        // change on Linux) when the first certificate is checked; so call this before either.
        public WebApiServer UseInThisProcess()
        {
            Environment.SetEnvironmentVariable("HTTPS_PROXY", ProxyAddress);
            Environment.SetEnvironmentVariable("SSL_CERT_FILE", CaFile);
            setenv("SSL_CERT_FILE", CaFile, 1);
            return this;
        }

        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        public void Dispose() => listener.Stop();

        async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var net = client.GetStream();
                    var head = await ReadHead(net);
                    if (head == null)
                        return;
                    var first = head[0].Split(' ');
                    var host = first.Length == 3 && first[0] == "CONNECT" ? first[1].Split(':')[0] : null;
                    if (host == null || !Internet || !endpoints.Any(e => e.host.IsMatch(host)))
                    {
                        Log(head[0] + (Internet ? " -> 502 (no such host here)" : " -> 502 (no internet)"));
                        await Write(net, "HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        return;
                    }
                    await Write(net, "HTTP/1.1 200 Connection established\r\n\r\n");
                    using (var tls = new SslStream(net))
                    {
                        await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions { ServerCertificate = CertFor(host) });
                        while (await Exchange(tls, host)) { }
                    }
                }
                catch (Exception e)
                {
                    if (!(e is IOException || e is AuthenticationException || e is ObjectDisposedException))
                        Log("  " + e);
                }
            }
        }

        // One request and its answer; false when the client closed or asked to close.
        async Task<bool> Exchange(Stream tls, string host)
        {
            var head = await ReadHead(tls);
            if (head == null)
                return false;
            var first = head[0].Split(' ');
            var target = first[1];
            var r = new Request { Method = first[0], Host = host, Path = target.Split('?')[0] };
            r.Query = Fields(target.Contains('?') ? target.Substring(target.IndexOf('?') + 1) : "");
            foreach (var line in head.Skip(1))
                r.Headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
            if (r.Headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                await Write(tls, "HTTP/1.1 100 Continue\r\n\r\n");
            r.Body = Encoding.UTF8.GetString(await ReadBody(tls, r.Headers));
            r.Form = r.Headers.TryGetValue("Content-Type", out var type) && type.StartsWith("application/json") ? JsonFields(r.Body)
                : r.Headers.ContainsKey("Content-Type") ? Fields(r.Body) : new Dictionary<string, string>();

            var answer = Dispatch(r);
            Log($"{r.Method} {host}{target} -> {answer.Status}");
            var body = answer.File ?? Encoding.UTF8.GetBytes(answer.Body ?? "");
            var close = r.Headers.TryGetValue("Connection", out var c) && c.Equals("close", StringComparison.OrdinalIgnoreCase);
            await Write(tls, $"HTTP/1.1 {answer.Status} {(HttpStatusCode)answer.Status}\r\nContent-Type: {answer.ContentType}{(answer.File == null ? "; charset=utf-8" : "")}\r\n" +
                $"Content-Length: {body.Length}\r\nConnection: {(close ? "close" : "keep-alive")}\r\n\r\n");
            await tls.WriteAsync(body);
            await tls.FlushAsync();
            return !close;
        }

        Response Dispatch(Request r)
        {
            foreach (var (method, path, hostPattern, handler) in endpoints)
            {
                var m = path.Match(r.Path);
                if (method != r.Method || !m.Success || !hostPattern.IsMatch(r.Host))
                    continue;
                foreach (var g in path.GetGroupNames().Where(g => !char.IsDigit(g[0])))
                    r.Route[g] = Uri.UnescapeDataString(m.Groups[g].Value);
                try
                {
                    lock (this)
                    {
                        var answer = (Response)handler.Invoke(this, new object[] { r });
                        Save();
                        return answer;
                    }
                }
                catch (TargetInvocationException e)
                {
                    Log("  " + e.InnerException);
                    return Json(500, new { message = "Server Error" });
                }
            }
            return Json(404, new { message = "Not Found" });
        }

        public static Response Json(int status, object body) => new Response { Status = status, Body = JsonSerializer.Serialize(body) };

        static void Log(string line) => Console.Error.WriteLine("webapi: " + line);

        X509Certificate2 CertFor(string host)
        {
            lock (certs)
            {
                if (certs.TryGetValue(host, out var cert))
                    return cert;
                var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                var req = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(host);
                req.CertificateExtensions.Add(names.Build());
                req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
                var serial = RandomNumberGenerator.GetBytes(16);
                serial[0] &= 0x7f;
                using (var signed = req.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), serial))
                    return certs[host] = signed.CopyWithPrivateKey(key);
            }
        }

        // The request (or CONNECT) line and the header lines; null when the client closed first.
        static async Task<List<string>> ReadHead(Stream s)
        {
            var lines = new List<string>();
            string line;
            while ((line = await ReadLine(s)) != null && line.Length > 0)
                lines.Add(line);
            return line == null || lines.Count == 0 ? null : lines;
        }

        // Byte by byte, so nothing past the head is taken from the stream (the TLS handshake follows CONNECT).
        static async Task<string> ReadLine(Stream s)
        {
            var bytes = new List<byte>();
            var one = new byte[1];
            while (true)
            {
                if (await s.ReadAsync(one, 0, 1) == 0)
                    return null;
                if (one[0] == '\n')
                    return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
                bytes.Add(one[0]);
            }
        }

        static async Task<byte[]> ReadBody(Stream s, Dictionary<string, string> headers)
        {
            var body = new MemoryStream();
            if (headers.TryGetValue("Transfer-Encoding", out var te) && te.Contains("chunked"))
            {
                int size;
                while ((size = Convert.ToInt32((await ReadLine(s)).Split(';')[0].Trim(), 16)) > 0)
                {
                    await Copy(s, body, size);
                    await ReadLine(s);
                }
                while (!string.IsNullOrEmpty(await ReadLine(s))) { }
            }
            else if (headers.TryGetValue("Content-Length", out var length))
                await Copy(s, body, int.Parse(length));
            return body.ToArray();
        }

        static async Task Copy(Stream from, Stream to, int count)
        {
            var buffer = new byte[count];
            await from.ReadExactlyAsync(buffer, 0, count);
            to.Write(buffer, 0, count);
        }

        static Task Write(Stream s, string text) => s.WriteAsync(Encoding.ASCII.GetBytes(text)).AsTask();

        static Dictionary<string, string> Fields(string urlencoded) =>
            urlencoded.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .GroupBy(p => Unescape(p[0])).ToDictionary(g => g.Key, g => g.Last().Length > 1 ? Unescape(g.Last()[1]) : "");

        static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        static Dictionary<string, string> JsonFields(string json)
        {
            var fields = new Dictionary<string, string>();
            using (var doc = JsonDocument.Parse(json.Length == 0 ? "{}" : json))
                if (doc.RootElement.ValueKind == JsonValueKind.Object)
                    foreach (var p in doc.RootElement.EnumerateObject())
                        fields[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
            return fields;
        }
    }
}
