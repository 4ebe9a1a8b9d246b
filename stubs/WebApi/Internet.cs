// Stand-in for the page the app loads to check that the internet is reachable (GET https://www.google.com).
namespace Dalvotra.WebApi
{
    public partial class WebApiServer
    {
        [Endpoint("GET", "/", Host = "www.google.com")]
        Response InternetCheck(Request r) => new Response { Status = 200, Body = "<!doctype html><title>Google</title>", ContentType = "text/html" };
    }
}
