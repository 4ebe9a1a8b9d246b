// Stand-in for the page the app loads to check that the internet is reachable (GET https://www.google.com).
namespace Dalvotra.WebApi
{
    public partial class WebApiServer
    {
        // Whether the phone's network reaches the internet; without it every CONNECT is refused (502), as by a
        // proxy with no way out. A test's setting, not kept.
        public bool Internet = true;

        [Endpoint("GET", "/", Host = "www.google.com")]
        Response InternetCheck(Request r) => new Response { Status = 200, Body = "<!doctype html><title>Google</title>", ContentType = "text/html" };
    }
}
