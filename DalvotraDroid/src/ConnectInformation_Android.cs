/*
 * Queries a device on the local network for its status and its debug messages, returning fallback
 * objects instead of throwing. GetConnectInformation logs into a status endpoint with the given
 * password and sorts the reply into three outcomes. A body matching ConnectInformation is valid
 * and current. A body that is not JSON means the login was rejected. JSON of another shape is read
 * through OutdatedConnectInfo as older firmware and copied into a ConnectInformation with outdated
 * set. GetDebugArray fetches a debug-message page and returns an empty DebugArray on any failure.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using Dalvotra;
using Dalvotra.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.ConnectInformation_Android))]
namespace Dalvotra.Droid
{
    class ConnectInformation_Android: IConnectInformation
    {
        public ConnectInformation GetConnectInformation(string hostIP, string password)
        {
            try
            {
                var client = new RestClient("http://" + hostIP);
                // The password travels as a query parameter with a fixed username; the 15-second
                // timeout bounds how long the caller blocks.
                var request = new RestRequest("/cgi-bin/luci/sys_status?luci_password=" + password + "&luci_username=admin", Method.GET);
                request.Timeout = 15000;
                var response = client.Execute(request);
                
                if (response.IsSuccessful)
                {
                    var content = response.Content;
                    try
                    {
                        var result = JsonConvert.DeserializeObject<ConnectInformation>(content);
                        result.ValidPassword = "Valid";
                        result.outdated = false;
                        return result;
                    }
                    catch (JsonReaderException)
                    {
                        // A successful response whose body is not valid JSON is taken as a
                        // rejected login, marked Invalid but not outdated.
                        var result = new ConnectInformation { ValidPassword = "Invalid" };
            
                        result.outdated = false;
                        return result;
                    }
                    catch (JsonSerializationException)
                    {
                        try
                        {
                            // JSON that parses but does not fit ConnectInformation is retried as
                            // the older layout; board is created here so its firmware can be
                            // assigned below.
                            var result = new ConnectInformation { board = new ConnectBuild{firmware = "placeholder"} };
                        
                            var outdatedContent = JsonConvert.DeserializeObject<OutdatedConnectInfo>(content);

                            // Any model name outside the three recognised values is reported as
                            // the first of them, so result.model is always one of the three.
                            if (outdatedContent.odu.bi_model != "Dalvotra ConnecT WF1" && outdatedContent.odu.bi_model != "Dalvotra ConnecT 4G"
                                    && outdatedContent.odu.bi_model != "Dalvotra Connect 2.0" )
                            {
                                result.model = "Dalvotra ConnecT WF1";
                            }
                            else
                            {
                                result.model = outdatedContent.odu.bi_model;
                            }

                            var firmwareD = outdatedContent.odu.bi_firmware;
                            result.board.firmware = firmwareD;
                            result.internet_status = outdatedContent.internet_status;
                            result.ValidPassword = "Valid";
                            result.outdated = true;
                            return result;
                        }
                        catch (JsonReaderException)
                        {
                            // Reached only if the older layout also fails to parse; outdated stays
                            // true to show that this path was taken.
                            return new ConnectInformation { ValidPassword = "Invalid",outdated = true };
                        }
                    }
                }
                // A non-success HTTP status leaves outdated at its default.
                return new ConnectInformation { ValidPassword = "Invalid" };
            }
            catch (Exception e)
            {
                // Any other exception, such as a timeout or connection failure, returns the same
                // Invalid result as a rejected login, so callers cannot tell the two apart.
                return new ConnectInformation { ValidPassword = "Invalid" };
            }
        }

        public DebugArray GetDebugArray(string hostIP)
        {
            var client = new System.Net.Http.HttpClient();
            client.Timeout = new TimeSpan(0,0,15);
            try
            {
                // The request starts asynchronously, and reading Result below blocks until it
                // finishes or the 15-second timeout throws, which the outer catch handles.
                var responseString = client.GetAsync("http://" + hostIP + "/jsondebugmsgs.html");

                if (responseString.Result.IsSuccessStatusCode)
                {
                    var outputInfo = responseString.Result.Content.ReadAsStringAsync();
                    try
                    {
                        // A deserialization error returns an empty DebugArray, the same value as
                        // an HTTP failure, so an empty result does not show the cause.
                        return JsonConvert.DeserializeObject<DebugArray>(outputInfo.Result);
                    }
                    catch
                    {
                        return new DebugArray();
                    }
                }
                return new DebugArray();
            }
            catch
            {
                return new DebugArray();
            }
        }
    }
}
