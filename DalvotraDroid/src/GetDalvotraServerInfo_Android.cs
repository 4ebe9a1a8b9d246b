/*
 * Android implementation of the server-information service, registered with the Xamarin.Forms
 * DependencyService so shared code can resolve it by its interface. Each method builds its own
 * HTTP client and attaches a bearer token read from secure storage under userToken or authToken.
 * Each then blocks the calling thread until the response arrives. Outcomes come back as return
 * values rather than exceptions: model objects carrying error markers, empty models, or short
 * status strings such as "created" and "failed". No state is shared between calls other than the
 * stored tokens.
 */
using System;
using System.Net;

using System.Net.Http;
using System.Threading.Tasks;
using Dalvotra.Models;

using Newtonsoft.Json;
using RestSharp;
using Xamarin.Forms;
using Plugin.SecureStorage;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.GetDalvotraServerInfo_Android))]
namespace Dalvotra.Droid
{
    public class GetDalvotraServerInfo_Android : IGetDalvotraServerInformation
    {
        /// <summary>
        /// Posts the identifier as a form parameter and deserializes a 200 body into QRDetailsV2.
        /// Any other status, including 404, yields a model with id "error" and identifier set to
        /// the status name, e.g. "NotFound", so callers test id rather than catching.
        /// </summary>
        public QRDetailsV2 GetQRDetails(string identifier)
        {

            RestClient client = new RestClient("https://api.device-cloud.example");
            RestRequest request = new RestRequest("/v2/qr-codes/details", Method.POST);
            request.AddParameter("originated_from", "app.device-cloud.example");
            request.AddParameter("identifier", identifier);
            request.AddHeader("Accept", "application/json");
            // Uses userToken only, unlike the GET methods below, which fall back to authToken.
            request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("userToken"));

            // Execute runs synchronously, so the caller is blocked for the whole round trip.
            IRestResponse response = client.Execute(request);

            if ((int)response.StatusCode == (int)HttpStatusCode.OK)
            {
                QRDetailsV2 QRRes = JsonConvert.DeserializeObject<QRDetailsV2>(response.Content);
                return QRRes;
            }
            else if ((int)response.StatusCode == (int)HttpStatusCode.NotFound)
            {
                return new QRDetailsV2()
                {
                    identifier = response.StatusCode.ToString(),
                    id = "error"
                };
            }
            return new QRDetailsV2()
            {
                identifier = response.StatusCode.ToString(),
                id = "error"
            };


        }
        /// <summary>
        /// Fetches JSON from url with a 15-second timeout and the authToken bearer. Every failure
        /// comes back as a TitanTVData with LogoRootPath "error" and the reason in Precision.
        /// </summary>
        public TitanTVData GetTitanTVData(string url)
        {

            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(15);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken"));

            // The request starts here, outside the try, but network errors and timeouts surface
            // when Result is read below inside the try, so they reach the final catch.
            Task<HttpResponseMessage> httpResponse = client.GetAsync(url);

            try
            {
                if ((int)httpResponse.Result.StatusCode == (int)HttpStatusCode.OK)
                {
                    Task<String> res = httpResponse.Result.Content.ReadAsStringAsync();
                    string content = res.Result;
                    try
                    {

                        TitanTVData LocalTitanTV = JsonConvert.DeserializeObject<TitanTVData>(content);
                        return LocalTitanTV;

                    }
                    catch (JsonReaderException ex)
                    {
                        try
                        {
                            // Retries after turning empty objects into empty strings, e.g.
                            // "logo":{} becomes "logo":"", for fields the model reads as strings.
                            // A second parse failure returns the "ER: JSONEX" marker.
                            if (content.Contains("{}"))
                            {
                                string[] temp = { "\"" };
                                content = content.Replace("{}", $"{temp[0]}{temp[0]}");
                            }
                            TitanTVData LocalTitanTV = JsonConvert.DeserializeObject<TitanTVData>(content);
                            return LocalTitanTV;
                        }
                        catch (JsonReaderException ex2)
                        {
                            return new TitanTVData()
                            {
                                LogoRootPath = "error",
                                Precision = "ER: JSONEX"
                            };
                        }
                    }
                }
                else
                {
                    if (httpResponse.Result.StatusCode.ToString().Equals("422"))
                    {
                        return new TitanTVData()
                        {
                            LogoRootPath = "error",
                            Precision = "422"
                        };
                    }
                    // Any other status puts the status code's name in Precision, e.g. "NotFound".
                    return new TitanTVData()
                    {
                        LogoRootPath = "error",
                        Precision = httpResponse.Result.StatusCode.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including timeouts wrapped by Result, put the full exception text in
                // Precision.
                return new TitanTVData()
                {
                    LogoRootPath = "error",
                    Precision = ex.ToString()

                };
            }

        }
        /// <summary>
        /// Prefers userToken and falls back to authToken. Every failure returns an empty
        /// DalvotraWebServer, so callers must check its fields.
        /// </summary>
        public DalvotraWebServer GetDalvotraServerInformation(string url)
        {
            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(15);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            if (CrossSecureStorage.Current.HasKey("userToken"))
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("userToken"));
            }
            else
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken"));
            }

            Task<HttpResponseMessage> httpResponse = client.GetAsync(url);

            try
            {
                if ((int)httpResponse.Result.StatusCode == (int)HttpStatusCode.OK)
                {
                    Task<String> res = httpResponse.Result.Content.ReadAsStringAsync();
                    string content = res.Result;
                    try
                    {
                        DalvotraWebServer LocalDalvotra = JsonConvert.DeserializeObject<DalvotraWebServer>(content);
                        return LocalDalvotra;
                    }
                    catch (JsonReaderException ex)
                    {
                        DalvotraWebServer LocalDalvotra = new DalvotraWebServer();
                        return LocalDalvotra;
                    }
                }
                else
                {

                    // A 401 is the only status that sets comment, to the text "404", which makes
                    // it distinguishable from the empty object every other failure returns.
                    if (httpResponse.Result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                    {
                        return new DalvotraWebServer()
                        {
                            comment = "404"

                        };
                    }        
                    DalvotraWebServer LocalDalvotra = new DalvotraWebServer();
                    return LocalDalvotra;
                }
            }
            catch (Exception ex)
            {
                DalvotraWebServer LocalDalvotra = new DalvotraWebServer();
                return LocalDalvotra;
            }
        }

        /// <summary>
        /// Sends a GET to the logout url using the same token preference as above. Only a 200
        /// counts as "success"; any other status or any exception returns "failed".
        /// </summary>
        public string LogoutServer(string url)
        {

            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(15);
            if (CrossSecureStorage.Current.HasKey("userToken"))
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("userToken"));
            }
            else
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken"));
            }

            Task<HttpResponseMessage> httpResponse = client.GetAsync(url);

            try
            {
                if ((int)httpResponse.Result.StatusCode == (int)HttpStatusCode.OK)
                {
                    return "success";
                }
                else
                {
                    return "failed";
                }
            }
            catch
            {
                return "failed";
            }

        }




        /// <summary>
        /// Posts error data for a device serial number using authToken. 201 maps to "created" and
        /// 404 to "notfound"; every other outcome returns "400error", whatever the actual status
        /// was.
        /// </summary>
        public string SendErrorData(string data, string serialNumber)
        {
            RestClient client = new RestClient("https://api.device-cloud.example");
            RestRequest request = new RestRequest("/iot/mqtt/error", Method.POST);
            // originated_from is sent only when the serial number differs from this host string.
            if (serialNumber != "app.device-cloud.example")
            {
                request.AddParameter("originated_from", "app.device-cloud.example");
            }

            request.AddParameter("serial_number", serialNumber);
            request.AddParameter("data", data);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken"));

            IRestResponse response = client.Execute(request);
            //HTTP 201 then its created
            if ((int)response.StatusCode == (int)HttpStatusCode.Created)
            {
                return "created";
            }
            else if ((int)response.StatusCode == (int)HttpStatusCode.NotFound)
            {
                return "notfound";
            }
            return "400error";
        }

        /// <summary>
        /// Uses the same request shape and result mapping as SendErrorData, but for installation
        /// data. It always sends originated_from and authenticates with userToken.
        /// </summary>
        public string SendInstallData(string data, string serialnumber)
        {
            RestClient client = new RestClient("https://api.device-cloud.example");
            RestRequest request = new RestRequest("/iot/mqtt/installation", Method.POST);
            request.AddParameter("originated_from", "app.device-cloud.example");

            request.AddParameter("serial_number", serialnumber);
            request.AddParameter("data", data);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("userToken"));

            IRestResponse response = client.Execute(request);
            //HTTP 201 then its created
            if ((int)response.StatusCode == (int)HttpStatusCode.Created)
            {
                return "created";
            }
            else if ((int)response.StatusCode == (int)HttpStatusCode.NotFound)
            {
                return "notfound";
            }
            return "400error";
        }
    }
}
