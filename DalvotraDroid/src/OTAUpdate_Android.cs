/*
 * Fetches device content data from the cloud API: the newest manual or OTA update for a model
 * number, a download link for a given manual or update id, and a policy link. The two id lookups
 * parse the reply as DalvotraWebServer and take the first entry of its documents or updates list.
 * The three link lookups parse the reply straight into OTAURL or PolicyURL. Every method builds
 * its own HttpClient, starts GetAsync and then blocks on .Result, turning JSON errors, non-200
 * statuses and other exceptions into one text field of the returned object. No state is kept
 * between calls.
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

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.OTAUpdate_Android))]
namespace Dalvotra.Droid
{
    /// <summary>
    /// All calls use authToken and block. Errors come back inside the returned object, in version,
    /// errormsg or error.
    /// </summary>
    public class OTAUpdate_Android : IOTAUpdate
    {
        /// <summary>
        /// limit=1 so documents[0] is the newest manual. An empty list throws an index exception,
        /// which the outer catch stores in version.
        /// </summary>
        public OTAUpdate GetManualID(string modelName)
        {
            // A new client per call means the Accept and Authorization headers below apply only to
            // this request.
            HttpClient client = new HttpClient();
            // When 15 s pass without a reply, the blocking .Result below throws, and the outer
            // catch writes that exception's text into version.
            client.Timeout = TimeSpan.FromSeconds(15);

            client.DefaultRequestHeaders.Add("Accept", "application/json");          
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken"));

            // modelName goes into the query string as is, without encoding.
            Task<HttpResponseMessage> httpResponse = client.GetAsync("https://api.device-cloud.example/v2/content/documents?model_number=" + modelName + "&limit=1");
            // GetAsync has already started; network failures and timeouts only surface when
            // .Result is read inside this try, wrapped in an AggregateException.
            try
            {
                // Only 200 counts as success; a 401 or 404, for example, goes to the else branch.
                if ((int)httpResponse.Result.StatusCode == (int)HttpStatusCode.OK)
                {
                    Task<String> res = httpResponse.Result.Content.ReadAsStringAsync();
                    string content = res.Result;
                    try
                    {
                        DalvotraWebServer LocalDalvotra = JsonConvert.DeserializeObject<DalvotraWebServer>(content);
                        // A null documents list throws a NullReferenceException here. Like the
                        // index exception for an empty list, it is not a JsonReaderException, so
                        // it skips the inner catch.
                        OTAUpdate updateInfo = LocalDalvotra.documents[0];
                        return updateInfo; //Returns latest document found for the model number

                    }
                    catch (JsonReaderException ex)
                    {
                        // On failure, version holds error text instead of a version number, so
                        // callers must tell the two apart.
                        OTAUpdate errorUpdate = new OTAUpdate()
                        {
                            version = ex.ToString()
                        };
                        return errorUpdate;
                    }
                }
                else
                {
                    // version gets the enum name of the status, for example "NotFound" for 404 or
                    // "Unauthorized" for 401.
                    OTAUpdate errorUpdate = new OTAUpdate()
                    {
                        version = httpResponse.Result.StatusCode.ToString()
                    };
                    return errorUpdate;

                }
            }
            catch (Exception ex)
            {
                // ex.ToString() includes the type, message and stack trace, so version can hold
                // long multi-line text rather than a short code.
                OTAUpdate errorUpdate = new OTAUpdate()
                {
                    version = ex.ToString()
                };
                return errorUpdate;
            }
        }

        /// <summary>
        /// manualID is a document id, for example one returned by GetManualID.
        /// </summary>
        public OTAURL GetManualURL(string manualID)
        {
            // Same per-call client, timeout and authToken header as GetManualID.
            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(15);

            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken"));

            // delivery_type=url makes the response carry a link rather than the file content.
            Task<HttpResponseMessage> httpResponse = client.GetAsync("https://api.device-cloud.example/v2/content/documents/" + manualID + "?delivery_type=url");
            try
            {
                if ((int)httpResponse.Result.StatusCode == (int)HttpStatusCode.OK)
                {
                    Task<String> res = httpResponse.Result.Content.ReadAsStringAsync();
                    string content = res.Result;
                    try
                    {
                        // The whole body maps onto OTAURL and no list is indexed, so a 200 with
                        // well-formed JSON returns whatever fields it carries, with the others
                        // left null.
                        OTAURL otaURLInfo = JsonConvert.DeserializeObject<OTAURL>(content);
                        return otaURLInfo;

                    }
                    catch (JsonReaderException ex)
                    {
                        OTAURL otaURLInfo = new OTAURL()
                        {
                            errormsg = ex.ToString()
                        };
                        return otaURLInfo;
                    }
                }
                else
                {
                    // errormsg gets the status name, for example "Forbidden" for 403.
                    OTAURL otaURLInfo = new OTAURL()
                    {
                        errormsg = httpResponse.Result.StatusCode.ToString()
                    };
                    return otaURLInfo;



                }
            }
            catch (Exception ex)
            {
                // Timeouts and connection failures thrown by .Result land here.
                OTAURL otaURLInfo = new OTAURL()
                {
                    errormsg = ex.ToString()
                };
                return otaURLInfo;
            }
        }


        /// <summary>
        /// Same pattern as GetManualURL, but for the updates collection.
        /// </summary>
        public OTAURL GetOTADownloadURL(string otaID)
        {
            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(15);

            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken"));

            // otaID becomes a path segment as is, and delivery_type=url asks for a link rather
            // than the update file itself.
            Task<HttpResponseMessage> httpResponse = client.GetAsync("https://api.device-cloud.example/v2/content/updates/" + otaID + "?delivery_type=url");
            try
            {
                if ((int)httpResponse.Result.StatusCode == (int)HttpStatusCode.OK)
                {
                    Task<String> res = httpResponse.Result.Content.ReadAsStringAsync();
                    string content = res.Result;
                    try
                    {
                        // Parsing matches GetManualURL, so callers check errormsg the same way.
                        OTAURL otaURLInfo = JsonConvert.DeserializeObject<OTAURL>(content);
                        return otaURLInfo;

                    }
                    catch (JsonReaderException ex)
                    {
                        OTAURL otaURLInfo = new OTAURL()
                        {
                            errormsg = ex.ToString()
                        };
                        return otaURLInfo;
                    }
                }
                else
                {
                    OTAURL otaURLInfo = new OTAURL()
                    {
                        errormsg = httpResponse.Result.StatusCode.ToString()
                    };
                    return otaURLInfo;



                }
            }
            catch (Exception ex)
            {
                OTAURL otaURLInfo = new OTAURL()
                {
                    errormsg = ex.ToString()
                };
                return otaURLInfo;
            }
        }


        /// <summary>
        /// limit=1 so updates[0] is the newest update. An empty list ends in the outer catch with
        /// the exception text in version.
        /// </summary>
        public OTAUpdate GetOTAUpdateID(string modelName)
        {
            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(15);

            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken"));

            // Same query shape as GetManualID, filtering by model number with limit=1, but against
            // the updates collection.
            Task<HttpResponseMessage> httpResponse = client.GetAsync("https://api.device-cloud.example/v2/content/updates?model_number=" + modelName+ "&limit=1");
            try
            {
                if ((int)httpResponse.Result.StatusCode == (int)HttpStatusCode.OK)
                {
                    Task<String> res = httpResponse.Result.Content.ReadAsStringAsync();
                    string content = res.Result;
                    try
                    {
                        DalvotraWebServer LocalDalvotra = JsonConvert.DeserializeObject<DalvotraWebServer>(content);
                        // A missing or empty updates list throws here. That exception is not a
                        // JsonReaderException, so it passes the inner catch and the outer catch
                        // reports it.
                        OTAUpdate updateInfo = LocalDalvotra.updates[0];
                        return updateInfo; //Returns latest OTA update found for the model number

                    }
                    catch (JsonReaderException ex)
                    {
                        OTAUpdate errorUpdate = new OTAUpdate()
                        {
                            version = ex.ToString()
                        };
                        return errorUpdate;
                    }
                }
                else
                {
                    // The non-200 status name lands in version, in place of a real version string.
                    OTAUpdate errorUpdate = new OTAUpdate()
                    {
                        version = httpResponse.Result.StatusCode.ToString()
                    };
                    return errorUpdate;

                }
            }
            catch (Exception ex)
            {
                OTAUpdate errorUpdate = new OTAUpdate()
                {
                    version = ex.ToString()
                };
                return errorUpdate;
            }
        }

        /// <summary>
        /// specificPolicy and deliveryType go into the URL unencoded. On failure, error holds the
        /// status name or exception text.
        /// </summary>
        public PolicyURL GetPolicyURL(string specificPolicy, string deliveryType)
        {
            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(15);

            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken"));

            // Both arguments are joined into the URL, specificPolicy as the path segment and
            // deliveryType as the delivery_type query value.
            Task<HttpResponseMessage> httpResponse = client.GetAsync("https://api.device-cloud.example/admin/policies/" + specificPolicy + "?delivery_type="+deliveryType);
            try
            {
                if ((int)httpResponse.Result.StatusCode == (int)HttpStatusCode.OK)
                {
                    Task<String> res = httpResponse.Result.Content.ReadAsStringAsync();
                    string content = res.Result;
                    try
                    {
                        // On success the parsed PolicyURL is returned unchanged.
                        PolicyURL policyURLInfo = JsonConvert.DeserializeObject<PolicyURL>(content);
                        return policyURLInfo;

                    }
                    catch (JsonReaderException ex)
                    {
                        // Malformed JSON gives the JsonReaderException text, which includes the
                        // path, line and position where parsing failed.
                        PolicyURL policyURLInfo = new PolicyURL()
                        {
                            error = ex.ToString()
                        };
                        return policyURLInfo;
                    }
                }
                else
                {
                    // A 404, for example, gives error "NotFound".
                    PolicyURL policyURLInfo = new PolicyURL()
                    {
                        error = httpResponse.Result.StatusCode.ToString()
                    };
                    return policyURLInfo;



                }
            }
            catch (Exception ex)
            {
                // Covers timeouts and connection failures from .Result, storing the full exception
                // text.
                PolicyURL policyURLInfo = new PolicyURL()
                {
                    error = ex.ToString()
                };
                return policyURLInfo;
            }
        }

    }
}
