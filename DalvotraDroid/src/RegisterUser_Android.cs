/*
 * Registers a new user account with the auth endpoint. The outcome comes back as a
 * RegisterUserErrorMsg whose message is "created" on success and the HTTP status name otherwise.
 */
using System;
using System.Net;
using Xamarin.Forms;
using RestSharp;
using Newtonsoft.Json;
using Plugin.SecureStorage;


[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.RegisterUser_Android))]
namespace Dalvotra.Droid
{
    public class RegisterUser_Android : IRegisterUser
    {

        public RegisterUserErrorMsg RegisterUser(RegisterUser registerUser)
        {
            //set the server address
            var client = new RestClient("https://api.dalvotra.example");
            //set the request
            var request = new RestRequest("/auth/register", Method.POST);

            // Prefers the stored user token, falling back to "authToken" when no user token exists
            // yet.
            if (CrossSecureStorage.Current.HasKey("userToken"))
            {
                request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("userToken", null));
            }
            else
            {
                request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken", null));
            }

            request.AddHeader("Accept", "application/json");
            request.AddObject(registerUser);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            IRestResponse response = client.Execute(request);
            if (response.StatusCode == System.Net.HttpStatusCode.Created)
            {
                RegisterUserErrorMsg data = new RegisterUserErrorMsg();
                data.message = "created";
                return data;
            }
            else
            {
                // The ?? fallbacks give an empty object when the body is missing or parses to
                // null. Any parsed fields are kept, but message is replaced by the status name,
                // e.g. 400 becomes "BadRequest".
                RegisterUserErrorMsg data = JsonConvert.DeserializeObject<RegisterUserErrorMsg>(response.Content ?? "") ?? new RegisterUserErrorMsg();
                data.message = response.StatusCode.ToString();
                return data;
            }

        }

    }
}
