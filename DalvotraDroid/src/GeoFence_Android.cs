/*
 * Creates, reads, updates and deletes geofences through a remote locations API. Create, update and
 * delete use RestSharp with the signed-in user's "userToken" and map the expected status code to a
 * short string. The two reads use HttpClient with a 15-second timeout and prefer "userToken" but
 * fall back to "authToken". On any failure they return an empty model object instead of throwing.
 * CreateGeofence and UpdateGeofence build identical form payloads from a CreateGeofence.
 */
using Newtonsoft.Json;
using Plugin.SecureStorage;
using RestSharp;
using System;
using System.Net;
using Dalvotra.Droid;
using Dalvotra.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.GeoFence_Android))]
namespace Dalvotra.Droid
{
    public class GeoFence_Android : IGeoFence
    {
        public string CreateGeoFence(CreateGeofence geofenceDetails)
        {
            var client = new RestClient("https://api.cloud-service.example");
            var request = new RestRequest("/locations/geofences", Method.POST);

            request.AddHeader("Accept", "application/json");
            // Writes use only userToken, unlike the reads below, which fall back to authToken.
            request.AddHeader("Authorization","Bearer "+CrossSecureStorage.Current.GetValue("userToken", null));
            request.AddParameter("geofence_type_id", geofenceDetails.geofence_type_id);
            request.AddParameter("originated_from", geofenceDetails.originated_from);
            request.AddParameter("nickname", geofenceDetails.nickname);

            // Registrations are sent as indexed form keys: ids 7 and 9 become registrations[0]=7
            // and registrations[1]=9.
            var index = 0;
            foreach (var id in geofenceDetails.registrations)
            {
                request.AddParameter("registrations[" + index + "]", id);
                index++;
            }
            request.AddParameter("enforced", geofenceDetails.enforced);
            // coordinates must hold the latitude at index 0 and the longitude at index 1; together
            // with radius they describe one circular fence.
            request.AddParameter("coordinates[0][latitude]", geofenceDetails.coordinates[0]);
            request.AddParameter("coordinates[0][longitude]", geofenceDetails.coordinates[1]);
            request.AddParameter("radius", geofenceDetails.radius);
            request.AddParameter("unit_of_measure_id", geofenceDetails.unit_of_measure_id);

            var response = client.Execute(request);

            // Creation succeeds only on 201 Created.
            if (response.StatusCode.Equals(HttpStatusCode.Created))
            {
                return "created";
            }
            return "error";
        }
        
        /// <summary>
        /// Deletes by the id appended to the path; only 204 No Content counts as success.
        /// </summary>
        public string DeleteGeofence(string geofenceID)
        {
            var client = new RestClient("https://api.cloud-service.example");
            var request = new RestRequest("/locations/geofences/" + geofenceID, Method.DELETE);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization","Bearer "+CrossSecureStorage.Current.GetValue("userToken", null));

            var response = client.Execute(request);

            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                return "success";
            }
            return "error";
        }

        public SpecificGeoFenceInformation GetGeoFence(string geofenceID)
        {
            var client = new System.Net.Http.HttpClient();
            client.Timeout = new TimeSpan(0,0,15);

            client.DefaultRequestHeaders.Add("Accept", "application/json");
            // The read prefers the user token and falls back to the app token from secure storage.
            if (CrossSecureStorage.Current.HasKey("userToken"))
            {
                client.DefaultRequestHeaders.Add("Authorization",
                    "Bearer " + CrossSecureStorage.Current.GetValue("userToken", null));
            }
            else
            {
                client.DefaultRequestHeaders.Add("Authorization",
                    "Bearer " + CrossSecureStorage.Current.GetValue("authToken", null));
            }
            // Headers are set as client defaults before the request. The task's Result is read
            // inside the try, so timeouts and connection errors reach the catch.
            var responseString = client.GetAsync("https://api.cloud-service.example/locations/geofences/" + geofenceID);

            try
            {
                if (responseString.Result.StatusCode == HttpStatusCode.OK)
                {
                    var outputInfo = responseString.Result.Content.ReadAsStringAsync();
                    var content = outputInfo.Result;

                    try
                    {
                        // Non-200 responses, malformed JSON and exceptions all yield a default
                        // SpecificGeoFenceInformation, so callers detect failure from its empty
                        // fields.
                        return JsonConvert.DeserializeObject<SpecificGeoFenceInformation>(content);
                    }
                    catch (JsonReaderException e)
                    {
                        return new SpecificGeoFenceInformation();
                    }
                }

                return new SpecificGeoFenceInformation();
            }
            catch (Exception e)
            {
                return new SpecificGeoFenceInformation();
            }
        }
        

        public GetGeoFence GetUserGeoFences()
        {
            var client = new System.Net.Http.HttpClient();
            client.Timeout = new TimeSpan(0,0,15);
            client.DefaultRequestHeaders.Add("Accept","application/json");
            if (CrossSecureStorage.Current.HasKey("userToken"))
            {
                client.DefaultRequestHeaders.Add("Authorization",
                    "Bearer " + CrossSecureStorage.Current.GetValue("userToken", null));

            }
            else
            {
                client.DefaultRequestHeaders.Add("Authorization",
                    "Bearer "+ CrossSecureStorage.Current.GetValue("authToken",null));
            }
            // The query asks the server to include each geofence's registrations in the list.
            var responseString = client.GetAsync("https://api.cloud-service.example/locations/geofences?registrations=true");

            try
            {
                if (responseString.Result.StatusCode == HttpStatusCode.OK)
                {
                    var outputInfo = responseString.Result.Content.ReadAsStringAsync();
                    var content = outputInfo.Result;

                    try
                    {
                        // Failures are handled as in GetGeoFence: an empty GetGeoFence stands for
                        // any error.
                        return JsonConvert.DeserializeObject<GetGeoFence>(content);
                    }
                    catch (JsonReaderException e)
                    {
                        return new GetGeoFence();
                    }
                }

                return new GetGeoFence();
            }
            catch (Exception e)
            {
                return new GetGeoFence();
            }
        }
        

        /// <summary>
        /// Sends the same fields as CreateGeofence, using PATCH on the geofence's own path.
        /// </summary>
        public string UpdateGeofence(CreateGeofence geofenceDetails, string geofenceID)
        {
            var client = new RestClient("https://api.cloud-service.example");
            var request = new RestRequest("/locations/geofences/" + geofenceID, Method.PATCH);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization","Bearer "+CrossSecureStorage.Current.GetValue("userToken", null));
            request.AddParameter("geofence_type_id", geofenceDetails.geofence_type_id);
            request.AddParameter("originated_from", geofenceDetails.originated_from);
            request.AddParameter("nickname", geofenceDetails.nickname);
            
            var index = 0;
            foreach (var id in geofenceDetails.registrations)
            {
                request.AddParameter("registrations[" + index + "]", id);
                index++;
            }
            request.AddParameter("enforced", geofenceDetails.enforced);
            request.AddParameter("coordinates[0][latitude]", geofenceDetails.coordinates[0]);
            request.AddParameter("coordinates[0][longitude]", geofenceDetails.coordinates[1]);
            request.AddParameter("radius", geofenceDetails.radius);
            request.AddParameter("unit_of_measure_id", geofenceDetails.unit_of_measure_id);
            
            var response = client.Execute(request);

            // An update is judged by 204 No Content but returns "created", the same success string
            // as creation, so callers check one value for both.
            if (response.StatusCode.Equals(HttpStatusCode.NoContent))
            {
                return "created";
            }
            return "error";
        }
    }
}
