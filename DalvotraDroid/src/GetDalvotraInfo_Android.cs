/*
 * Reads a device's status JSON, as ConnectInformation, from a fixed page on the given local host
 * without a password. A 5-second timeout bounds the blocking wait. A non-success status, an
 * unparseable body or any exception returns a ConnectInformation marked ValidPassword "Invalid",
 * the same failure marker that GetConnectInformation uses.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using Dalvotra;
using Dalvotra.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.GetDalvotraInfo_Android))]
namespace Dalvotra.Droid
{
    public class GetDalvotraInfo_Android : IGetDalvotraInfo
    {
        public ConnectInformation GetDalvotraInformation(string hostIP)
        {
            try
            {
                var client = new HttpClient();
                client.Timeout = new TimeSpan(0,0,5);
                var responseString = client.GetAsync("http://" + hostIP + "/dalvotrajson.html");
                
                // Reading Result blocks until the response arrives or the timeout throws, which
                // the outer catch turns into the Invalid result.
                if (responseString.Result.IsSuccessStatusCode)
                {
                    var outputInfo = responseString.Result.Content.ReadAsStringAsync();
                    try
                    {
                        return JsonConvert.DeserializeObject<ConnectInformation>(outputInfo.Result);
                    }
                    catch
                    {
                        return new ConnectInformation { ValidPassword = "Invalid" };
                    }
                }
                return new ConnectInformation { ValidPassword = "Invalid" };
            }
            catch
            {
                return new ConnectInformation { ValidPassword = "Invalid" };
            }
            
        }
    }
}
