/*
 * Obtains OAuth-style access tokens from a remote token service for the IAuth interface. The class
 * is registered with the Xamarin.Forms dependency service so shared code can resolve it. Each
 * method sends one synchronous RestSharp POST and, on the expected status code, deserializes the
 * JSON body into a tokenResponse. Any other status yields a tokenResponse whose access_token is
 * the literal "failed", so callers must check that value, since no exception is thrown.
 * getGuestToken relies on an "authToken" already held in secure storage.
 */
using System.Net;
using Newtonsoft.Json;
using Plugin.SecureStorage;
using RestSharp;
using Dalvotra;
using Dalvotra.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.Auth_Android))]
namespace Dalvotra.Droid
{
    public class Auth_Android : IAuth
    {
        /// <summary>
        /// Client-credentials grant: the id and secret go as form parameters, and only HTTP 200
        /// counts as success.
        /// </summary>
        public tokenResponse auth(string id, string secret)
        {
            var client = new RestClient("https://api.cloud-service.example/oauth/token");
            var request = new RestRequest(Method.POST);
            request.AddParameter("grant_type","client_credentials");
            request.AddParameter("client_id",id);
            request.AddParameter("client_secret",secret);
            request.AddHeader("Accept","application/json");
            var response = client.Execute(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<tokenResponse>(response.Content);
            }

            // The sentinel object leaves every field except access_token at its default value.
            var Failed = new tokenResponse
            {
                access_token = "failed"
            };

            return Failed;
        }

        public tokenResponse getGuestToken(string scope)
        {
            var client = new RestClient("https://api.cloud-service.example/auth/access-tokens");
            var request = new RestRequest(Method.POST);
            request.AddParameter("scope", scope);
            request.AddHeader("Accept","application/json");
            // The bearer token comes from the secure-storage key "authToken", which this class
            // never writes itself.
            request.AddHeader("Authorization","Bearer "+ CrossSecureStorage.Current.GetValue("authToken", null));
            var response = client.Execute(request);
            // This endpoint signals success with 201 Created rather than 200, so a 200 response
            // here is treated as failure.
            if(response.StatusCode == HttpStatusCode.Created)
            {
                return JsonConvert.DeserializeObject<tokenResponse>(response.Content);
            }
            
            var Failed = new tokenResponse
            {
                access_token = "failed"
            };

            return Failed;
        }

        /// <summary>
        /// Exchanges an external identity token for an access token using the "social" grant type
        /// with a fixed provider value; as in auth, only 200 is success.
        /// </summary>
        public tokenResponse identityAuth(string id, string secret,string identityToken)
        {
            var client = new RestClient("https://api.cloud-service.example/oauth/token");
            var request = new RestRequest(Method.POST);
            request.AddParameter("grant_type","social");
            request.AddParameter("client_id",id);
            request.AddParameter("client_secret",secret);
            request.AddParameter("provider","togo");
            request.AddParameter("access_token",identityToken);
            request.AddHeader("Accept","application/json");
            var response = client.Execute(request);
            if(response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<tokenResponse>(response.Content);
            }
            
            var Failed = new tokenResponse
            {
                access_token = "failed"
            };
            
            return Failed;
        }
    }
}
