/*
 * Calls the auth service for login and password reset, using the stored "authToken" as bearer.
 * Results come back as objects carrying sentinel strings. ServerLogin sets access_token to
 * "failed" for a rejected login and to "not verified" when the call or parsing throws.
 * ForgotPassword sets message to "ok" on success.
 */
using System;
using System.Net;
using Xamarin.Forms;
using RestSharp;
using Newtonsoft.Json;
using Plugin.SecureStorage;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.ServerLogin_Android))]
namespace Dalvotra.Droid
{
    public class ServerLogin_Android : IServerLogin
    {

        public RegisterUserErrorMsg ForgotPassword(LoginServer serverLogin)
        {
            //set the server address
            var client = new RestClient("https://api.dalvotra.example");
            //set the request
            var request = new RestRequest("/auth/password/email", Method.POST);
            request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken", null));
            request.AddHeader("Accept", "application/json");
            // Only the email is sent; no other field of serverLogin is used here.
            request.AddParameter("email", serverLogin.email);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");


            try
            {
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    RegisterUserErrorMsg data = new RegisterUserErrorMsg();
                    data.message = "ok";
                    return data;
                }
                else
                {
                    try
                    {
                        // The server's error body is returned as parsed; a null parse result
                        // becomes an empty object.
                        RegisterUserErrorMsg data = JsonConvert.DeserializeObject<RegisterUserErrorMsg>(response.Content) ?? new RegisterUserErrorMsg();
                        return data;
                    }
                    catch
                    {
                        RegisterUserErrorMsg data = new RegisterUserErrorMsg();
                        return data;
                    }
                }
            }
            catch
            {
                // Any exception from the call lands here and is reported with this fixed message.
                RegisterUserErrorMsg data = new RegisterUserErrorMsg();
                data.message = "You must verify the account first";
                return data;
            }
        }


        public tokenResponse ServerLogin(LoginServer serverLogin)
        {
            //set the server address
            var client = new RestClient("https://api.dalvotra.example");
            //set the request
            var request = new RestRequest("/v2/auth/login", Method.POST);
            string token = CrossSecureStorage.Current.GetValue("authToken", null);
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Accept", "application/json");
            // AddObject sends the public properties of serverLogin as form parameters, matching
            // the Content-Type header set below.
            request.AddObject(serverLogin);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            try
            {
                IRestResponse response = client.Execute(request);
                //if the response is 200 user logged ok
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // On 200 the token response is returned as parsed. If the body is not valid
                    // JSON, the throw reaches the outer catch and yields "not verified".
                    tokenResponse data = JsonConvert.DeserializeObject<tokenResponse>(response.Content);

                    return data;
                }
                else
                {
                    try
                    {
                        // Fields parsed from a non-200 body are kept, but access_token is forced
                        // to "failed". If the body parses to null, setting the field throws, and
                        // the catch builds a fresh "failed" response.
                        tokenResponse data = JsonConvert.DeserializeObject<tokenResponse>(response.Content);
                        data.access_token = "failed";
                        return data;
                    }
                    catch
                    {
                        tokenResponse data = new tokenResponse();
                        data.access_token = "failed";
                        return data;
                    }

                }
            }
            catch
            {
                tokenResponse data = new tokenResponse();
                data.access_token = "not verified";
                return data;
            }

        }
    }
}
