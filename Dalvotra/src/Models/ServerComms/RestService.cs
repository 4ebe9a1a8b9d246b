/*
 * Builds request addresses for a tower lookup service and its update endpoints, then fetches data
 * and hands results to caller-supplied delegates instead of return values. RequestConstants holds
 * format templates whose placeholders RequestConstructor fills with String.Format. RestService
 * calls those builders and sends requests over one shared static HttpClient, parsing JSON with
 * Newtonsoft.Json or decoding text as UTF-8. Some lookups instead go through platform services
 * obtained from DependencyService, each run on a background task with Task.Run. Several methods
 * invoke their delegate only on a successful response, so a caller cannot count on the delegate
 * running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.SecureStorage;
using Dalvotra.Models.Location;
using Xamarin.Forms;

namespace Dalvotra.Models.ServerComms
{
    /// <summary>
    /// Placeholders are filled by position. For example, TowersByAddress with {0} as the escaped
    /// address "Main%20St" and {1} as 70 ends in the query address=Main%20St&amp;range=70.
    /// </summary>
    public static class RequestConstants
    {

        /// <summary>
        /// The derived templates below are computed from Base once, when the type is initialised.
        /// Assigning Base later, which is possible because it is not readonly, does not change
        /// TowerInfoBase or anything built from it.
        /// </summary>
        public static string Base = "https://app.towerlookup.example";
        /// <summary>
        /// Ends in "?" so that each template can append its query parameters directly.
        /// </summary>
        public static string TowerInfoBase = Base + "/towers.php?";
        public static string TowersByAddress = TowerInfoBase + "address={0}&range={1}";
        public static string TowersByAddressFull = TowerInfoBase + "address={0}&range={1}&details=full";
        /// <summary>
        /// The only template that carries the serial number and an access token; the others hit the
        /// base host with no authentication.
        /// </summary>
        public static string TowersByLatLon = "https://api.towerlookup.example/util/tv-towers?search_type=byLocation&latitude={0}&longitude={1}&miles={2}&serial_number={3}&access_token={4}";
        /// <summary>
        /// Takes the same first three values as TowersByLatLon, but uses lat, lon and range
        /// parameter names on the base host, with no serial number or token.
        /// </summary>
        public static string TowersByLatLonFull = TowerInfoBase + "lat={0}&lon={1}&range={2}&details=full";
        public static string TowerDetailsByID = TowerInfoBase + "id={0}";
        /// <summary>
        /// Holds the same text as OTAUrlByID, with {0} as an update id.
        /// </summary>
        public static string OTAIdRequest = "https://api.towerlookup.example/content/updates/{0}?delivery_type=url";
        /// <summary>
        /// limit=1 keeps the reply to at most one entry, which GetOTAUpdateID reads as updates[0].
        /// </summary>
        public static string OTAUpdteIDByModel = "https://api.towerlookup.example/content/updates?model_number={0}&limit=1";
        public static string OTAUrlByID = "https://api.towerlookup.example/content/updates/{0}?delivery_type=url";
    }

    /// <summary>
    /// Only GetTowersByAddress escapes its input. The other builders insert values verbatim, so a
    /// space or "&amp;" inside an id or model changes the resulting query.
    /// </summary>
    public static class RequestConstructor
    {
        /// <summary>
        /// full == false selects the detailed template and true the short one.
        /// </summary>
        public static Uri GetTowersByAddress(string address, int range, bool full)
        {
            if (full == false)
            {
                // Example: address "12 Oak St" and range 30 give
                // address=12%20Oak%20St&range=30&details=full.
                return new Uri(String.Format(RequestConstants.TowersByAddressFull, Uri.EscapeDataString(address), range));
            }
            else
            {
                return new Uri(String.Format(RequestConstants.TowersByAddress, Uri.EscapeDataString(address), range));
            }
        }

        /// <summary>
        /// Returns a plain string that TowerDataByLatLon hands to a platform service. The
        /// coordinates arrive already formatted by the caller, and the token is inserted unescaped.
        /// </summary>
        public static string GetTowerByLatLon(string lat, string lon, int range, string serialNumber, string accessToken)
        {
            return String.Format(RequestConstants.TowersByLatLon, lat, lon, range, serialNumber, accessToken);
        }

        public static Uri GetTowerDetail(string towerID)
        {
            return new Uri(String.Format(RequestConstants.TowerDetailsByID, towerID));
        }

        public static Uri GetOtaIdByModel(string model)
        {
            // The model text goes in as given, so "th-3000" yields model_number=th-3000&limit=1.
            return new Uri(String.Format(RequestConstants.OTAUpdteIDByModel, model));
        }

        public static Uri GetOtaURLByID(string otaID)
        {
            return new Uri(String.Format(RequestConstants.OTAUrlByID, otaID));
        }
    }


    /// <summary>
    /// All state here is static and therefore shared by every caller: one HttpClient for all
    /// requests and one URL-keyed image dictionary.
    /// </summary>
    public static class RestService
    {
        /// <summary>
        /// DownloadImage looks entries up by the exact URL string, so two spellings of the same
        /// address count as different keys.
        /// </summary>
        public static Dictionary<string, ImageSource> downloadedImages = new Dictionary<string, ImageSource>();
        /// <summary>
        /// Reused for every request in this class. Its default Timeout of 100 seconds applies
        /// everywhere, and GetOTAUpdateID additionally passes its own 15 second token.
        /// </summary>
        public static HttpClient httpClient = new HttpClient();
        public static bool errorDisplayed = false;

        /// <summary>
        /// Always calls the callback exactly once, before the returned task completes; failures are
        /// passed back as a single entry instead of as an exception.
        /// </summary>
        public async static Task TowerDataByLatLon(string lat, string lon, int range, string serialNumber, TowerDataReceived OnTowerDataRecieved)
        {
            tokenResponse token = await Task.Run(() =>
            {
                // A guest token scoped to "tv-tower-data" is fetched fresh on every call.
                return DependencyService.Get<IAuth>().getGuestToken("tv-tower-data");
            });
            // The access token becomes the fifth placeholder, so it travels in the query string
            // rather than in a header.
            String TitanTvUrl = RequestConstructor.GetTowerByLatLon(lat, lon, range, serialNumber, token.access_token);
            TitanTVData TitanTVResponse = await Task.Run(() =>
            {
                return DependencyService.Get<IGetDalvotraServerInformation>().GetTitanTVData(TitanTvUrl);
            });
            // Each logo URL below is built as logoBase + "/" + NetworkLogo, so a root R and a logo
            // L.png give R/L.png.
            var logoBase = TitanTVResponse.LogoRootPath;

            List<TowerResponseData> towerResponseDataList = new List<TowerResponseData>();

            // The service signals failure by putting "failed" or "error" in LogoRootPath, with the
            // message in Precision.
            if (TitanTVResponse.LogoRootPath != "failed" && TitanTVResponse.LogoRootPath != "error")
            {
                // A null Stations array and a zero-length one are both reported as "no stations
                // found".
                if (TitanTVResponse.Stations != null && TitanTVResponse.Stations.Length != 0)
                {
                    Console.WriteLine("Recieved TitanTV Data");
                    Console.WriteLine("Amount of stations: " + TitanTVResponse.Stations.Length);
                    // One entry is produced per channel, not per station. For example, two
                    // stations with three and two channels yield five entries, of which the first
                    // and the fourth carry coordinates.
                    foreach (StationInformation stationInfo in TitanTVResponse.Stations)
                    {
                        Console.WriteLine("Station Information");

                        // Only the first channel of each station gets the tower's coordinates;
                        // later channels of the same station have null latitude and longitude.
                        bool setLatLong = true;
                        foreach (ChannelInfo channel in stationInfo.Channels)
                        {
                            // channel, id and vchannel all receive the same "major.minor" text, so
                            // major 7 and minor 1 give "7.1". band comes from the station's RF
                            // channel through GetBand, so every channel of a station shares one
                            // band.
                            TowerResponseData newTowerResponse = new TowerResponseData()
                            {
                                band = GetBand( stationInfo.RFChannel ),
                                callsign = stationInfo.CallSign,
                                channel = channel.MajorChannelNumber + "." + channel.MinorChannelNumber,
                                city = TitanTVResponse.Location,
                                distance = stationInfo.Distance,
                                id = channel.MajorChannelNumber + "." + channel.MinorChannelNumber,
                                network = channel.Network,
                                shows = new List<ShowData>(),
                                url = logoBase + "/" + channel.NetworkLogo,
                                vchannel = channel.MajorChannelNumber + "." + channel.MinorChannelNumber,
                                rfchannel = stationInfo.RFChannel

                            };
                            if (setLatLong)
                            {
                                setLatLong = !setLatLong;
                                newTowerResponse.latitude = stationInfo.Latitude;
                                newTowerResponse.longitude = stationInfo.Longitude;
                            }
                            towerResponseDataList.Add(newTowerResponse);
                            Console.WriteLine("Channel");
                            Console.WriteLine("Call Sign: " + channel.CallSign);
                            Console.WriteLine("Major Channel: " + channel.MajorChannelNumber);
                            Console.WriteLine("Minor Channel: " + channel.MinorChannelNumber);
                            Console.WriteLine("Network: " + channel.Network);
                            Console.WriteLine("Network Logo: " + channel.NetworkLogo);
                            Console.WriteLine(logoBase + "/" + channel.NetworkLogo);
                        }
                    }
                    // The null-conditional call skips a null callback silently; the list is still
                    // built but nobody receives it.
                    OnTowerDataRecieved?.Invoke(towerResponseDataList);
                }
                else
                {
                    // An empty result is turned into the same single-entry failure shape the
                    // callers already check for.
                    TowerResponseData failedData = new TowerResponseData()
                    {
                        band = "No stations were found for this address/zip",
                        callsign = "failed",
                    };
                    towerResponseDataList.Add(failedData);
                    OnTowerDataRecieved?.Invoke(towerResponseDataList);
                }
            }
            else
            {
                // The failure message from Precision goes into band and the marker into callsign,
                // which is the shape callers test with towerData[0].callsign.
                TowerResponseData failedData = new TowerResponseData()
                {
                    band = TitanTVResponse.Precision,
                    callsign = TitanTVResponse.LogoRootPath
                };
                towerResponseDataList.Add(failedData);
                OnTowerDataRecieved?.Invoke( towerResponseDataList);
            }
        }

        /// <summary>
        /// Unlike TowerDataByLatLon, a non-success status never invokes the callback. Exceptions
        /// from GetAsync or from deserialisation propagate to the awaiting caller.
        /// </summary>
        public async static Task TowerDataByAddress(string address, int range, bool full, TowerDataReceived OnTowerDataReceived)
        {
            HttpResponseMessage response = await httpClient.GetAsync(RequestConstructor.GetTowersByAddress(address, range, full));
            if (response.IsSuccessStatusCode)
            {
                var finalCFResponse = await response.Content.ReadAsStringAsync();
                FullResponse result = JsonConvert.DeserializeObject<FullResponse>(finalCFResponse);
                // result.data is passed on as deserialised, so it is null if the JSON has no such
                // field.
                OnTowerDataReceived.Invoke(result.data);
                // Content is disposed only on this success path, and only after the callback has
                // returned.
                response.Content.Dispose();
            }
            else
            {
                // Not an interpolated string, so this prints the braces literally.
                Console.WriteLine("Request faild: {response}");
            }
        }

        /// <summary>
        /// Images already in downloadedImages are reused; for others the callback fires only on a
        /// successful response, and on error it is never called.
        /// </summary>
        public async static Task DownloadImage(string imageUrl, ImageDownloaded OnImageDownloaded)
        {
            if (downloadedImages.ContainsKey(imageUrl))
            {
                ImageSource imageFile = downloadedImages[imageUrl];
                OnImageDownloaded.Invoke(imageFile);
            }
            else
            {
                try
                {
                    HttpResponseMessage response = await httpClient.GetAsync(imageUrl);
                    if (response.IsSuccessStatusCode)
                    {
                        byte[] fileBytes = await response.Content.ReadAsByteArrayAsync();
                        byte[] content = fileBytes;
                        // The factory opens a new MemoryStream over the same bytes each time, so
                        // the source can be read more than once.
                        ImageSource imagesource = ImageSource.FromStream(() => new MemoryStream(content));

                        // The image source owns its byte array, so disposing the content after the
                        // callback does not affect the image it already holds.
                        OnImageDownloaded.Invoke(imagesource);
                        response.Content.Dispose();
                    }
                }
                catch (Exception E)
                {
                    E.ToString();
                }
            }
        }

        private async static void NextMove_Click(string imageUrl)
        {
            await Task.Run(() => ComputeNextMove());
        }

        private static async Task ComputeNextMove()
        {
        }

        //Test download image, no result return
        public async static Task DownloadImageTest(string imageUrl)
        {
            HttpResponseMessage response = await httpClient.GetAsync(imageUrl);
            if (response.IsSuccessStatusCode)
            {
                byte[] fileBytes = await response.Content.ReadAsByteArrayAsync();
                byte[] content = fileBytes;
                var imagesource = ImageSource.FromStream(() => { return new MemoryStream(content); });
                

                response.Content.Dispose();
                Console.WriteLine("Downloaded Image");
            }
        }

        /// <summary>
        /// The whole body is decoded as UTF-8 text. The callback fires only on a success status,
        /// and request exceptions propagate to the awaiting caller.
        /// </summary>
        public async static Task DownloadFile(string FileUrl, FileDownloaded OnFileDownloaded)
        {
            HttpResponseMessage response = await httpClient.GetAsync(FileUrl);
            if (response.IsSuccessStatusCode)
            {
                byte[] fileBytes = await response.Content.ReadAsByteArrayAsync();
                String fileString = UTF8Encoding.UTF8.GetString(fileBytes);
                OnFileDownloaded.Invoke(fileString);
            }
        }

        /// <summary>
        /// The bearer token is read from secure storage under "authToken" on every call, so a token
        /// stored after start-up is picked up without restarting.
        /// </summary>
        public async static Task GetOTAUpdateID(string modelName, RecievedOTAUpdateInfo onRecievedOTAUpdateInfo)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, RequestConstructor.GetOtaIdByModel(modelName));
            request.Headers.Add("Accept", "application/json");
            request.Headers.Add("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken"));
            HttpResponseMessage response;
            // The 15 second limit covers sending and receiving the headers; reading the body below
            // has no timeout.
            using (CancellationTokenSource timeout = new CancellationTokenSource(new TimeSpan(0, 0, 15)))
            {
                // When the 15 seconds run out, the send is cancelled and the awaiting caller sees
                // a TaskCanceledException. The token source is disposed once SendAsync returns.
                response = await httpClient.SendAsync(request, timeout.Token);
            }
            // A non-success status returns without calling onRecievedOTAUpdateInfo.
            if (response.IsSuccessStatusCode)
            {
                var finalResult = Newtonsoft.Json.JsonConvert.DeserializeObject<DalvotraWebServer>(await response.Content.ReadAsStringAsync());
                // limit=1 asks for a single update; an empty updates list throws here.
                var content = finalResult.updates[0];
                Console.WriteLine("OTA ID: " + content.id + " OTA Version: " + content.version);
                // Only version and id are copied from the first update; any other fields in the
                // reply are dropped.
                OTAUpdate otaContent = new OTAUpdate()
                {
                    version = content.version,
                    id = content.id
                };
                // The argument is not used; GetOTADownloadURL always looks up "th-3000" itself.
                await GetOTADownloadURL(otaContent.id);
                // The callback runs only after both platform lookups in GetOTADownloadURL have
                // finished, so any delay there delays it too.
                onRecievedOTAUpdateInfo.Invoke(otaContent);
            }
        }


        /// <summary>
        /// Reports its findings only to the console; it neither returns nor stores the id or URL it
        /// obtains.
        /// </summary>
        public async static Task GetOTADownloadURL(string otaID)
        {
            OTAUpdate OTAIDResult = await Task.Run(() =>
            {
                return DependencyService.Get<IOTAUpdate>().GetOTAUpdateID("th-3000");
            });
            // The URL lookup runs only when the first lookup produced an id.
            if (OTAIDResult.id != null)
            {
                Console.WriteLine("OTA ID Sam: " + OTAIDResult.id);
                OTAURL OTAResult = await Task.Run(() =>
                {
                    return DependencyService.Get<IOTAUpdate>().GetOTADownloadURL(OTAIDResult.id);
                });
                if (OTAResult.url != null)
                {
                    Console.WriteLine("Finished fetching OTA URL " + OTAResult.url);
                }
            }
        }

        /// <summary>
        /// Callback runs only when an update id, a URL and a successful download all exist;
        /// otherwise nothing is reported.
        /// </summary>
        public async static Task DownloadLatestOTAFile(FileDownloaded OnFileDownloaded)
        {
            // Performs the same two-step lookup as GetOTADownloadURL, then downloads whatever the
            // returned URL points to.
            OTAUpdate OTAIDResult = await Task.Run(() =>
            {
                return DependencyService.Get<IOTAUpdate>().GetOTAUpdateID("th-3000");
            });
            if (OTAIDResult.id != null)
            {
                Console.WriteLine("OTA ID Sam: " + OTAIDResult.id);
                OTAURL OTAResult = await Task.Run(() =>
                {
                    return DependencyService.Get<IOTAUpdate>().GetOTADownloadURL(OTAIDResult.id);
                });
                if (OTAResult.url != null)
                {
                    Console.WriteLine("Finished fetching OTA URL " + OTAResult.url);
                    HttpResponseMessage response = await httpClient.GetAsync(OTAResult.url);
                    if (response.IsSuccessStatusCode)
                    {
                        byte[] fileBytes = await response.Content.ReadAsByteArrayAsync();
                        // The file is handed over as a UTF-8 string, so it suits text content;
                        // binary data would not survive the decoding intact.
                        String OTARes = UTF8Encoding.UTF8.GetString(fileBytes);
                        Console.WriteLine("Finished fetching OTA file");
                        OnFileDownloaded.Invoke(OTARes);
                    }                  
                }
            }
        }

        /// <summary>
        /// Maps an RF channel number to its band, e.g. 5 gives "Low VHF", 9 "High VHF", 22 "UHF".
        /// Text that does not parse becomes 0 and is reported as "Low VHF".
        /// </summary>
        public static string GetBand(string channel)
        {
            // Negative numbers fall under "Low VHF" as well, since any value below 7 takes that
            // branch. For example, "-2" gives -2, which is less than 7.
            int channelInt = 0;
            int.TryParse(channel, out channelInt);
            if (channelInt > 13)
            {
                return "UHF";
            }
            else if(channelInt < 7)
            {
                return "Low VHF";
            }
            else if (channelInt >= 7 && channelInt <= 13)
            {
                return "High VHF";
            }
            // Together, the three tests above cover every integer, so this empty string is never
            // returned.
            return "";
        }
    }
}
