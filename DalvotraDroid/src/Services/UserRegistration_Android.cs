/*
 * Implements the user-registration interface for Android by sending each create, list, update,
 * delete and verify call as a blocking REST request under /v2/products/user-registrations on one
 * fixed host. Every method builds its own client and request, adds a JSON Accept header and a
 * bearer token read from secure storage under "userToken", then waits on Execute. No state is
 * shared between calls and no call order is required. Each method turns the HTTP status into a
 * result object. Exceptions raised while executing or parsing are caught and also become failure
 * results.
 */
using System;
using Dalvotra.Interfaces;
using RestSharp;
using Dalvotra.Models;
using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.Services.UserRegistration_Android))]
namespace Dalvotra.Droid.Services
{
    /// <summary>
    /// Registered through the assembly-level Dependency attribute so Xamarin.Forms
    /// DependencyService can resolve it as IUserRegistrations.
    /// </summary>
    public class UserRegistration_Android : IUserRegistrations
    {
        /// <summary>
        /// Succeeds only on 201 Created, deserializing the body into the new registration. Any
        /// other status, or a caught exception, yields an object whose identifier is the literal
        /// "failed", so callers must test that value because this type carries no success flag.
        /// </summary>
        public UserRegistrations CreateUserRegistration(CreateUserRegistration userRegistration)
        {
            var client = new RestClient("https://api.products.example");

            var request = new RestRequest("/v2/products/user-registrations", Method.POST);
            request.AddHeader("Accept", "application/json");
            // The token is read again on every call; if the lookup returns the null default,
            // concatenation sends just "Bearer " as the header value.
            request.AddHeader("Authorization", "Bearer " + Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("userToken", null));

            // AddObject adds the public properties of userRegistration as request parameters.
            request.AddObject(userRegistration);

            try
            {
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.Created)
                {
                    return JsonConvert.DeserializeObject<UserRegistrations>(response.Content);
                }
                else
                {
                    return new UserRegistrations { identifier = "failed" };
                }
            }
            catch (Exception)
            {
                return new UserRegistrations { identifier = "failed" };
            }
        }

        public DeleteAuthorizedResponse DeleteUserRegistration(string identifier)
        {
            var client = new RestClient("https://api.products.example");

            // The identifier is appended to the path as is, e.g. "abc" targets
            // /v2/products/user-registrations/abc.
            var request = new RestRequest("/v2/products/user-registrations/" + identifier, Method.DELETE);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("userToken", null));

            try
            {
                IRestResponse response = client.Execute(request);
                // Only 204 No Content counts as success. Any other status has its body parsed as
                // the error response, so the server's message fields are returned with
                // isSuccessful forced to false.
                if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    return new DeleteAuthorizedResponse { isSuccessful = true };
                }
                else
                {
                    var errReponse = JsonConvert.DeserializeObject<DeleteAuthorizedResponse>(response.Content);
                    
                    errReponse.isSuccessful = false;
                    return errReponse;
                }
            }
            catch (Exception)
            {
                // Any exception, including one from parsing an error body, produces the fixed
                // message "Exception thrown".
                var res = new DeleteAuthorizedResponse { message = "Exception thrown" };
                res.isSuccessful = false;
                return res;
            }
        }

        /// <summary>
        /// When isPaginated is true, no paginated parameter is sent. When it is false,
        /// paginated=false is added to the request.
        /// </summary>
        public UserRegistrationsArray GetUserRegistrations(bool isPaginated)
        {
            var client = new RestClient("https://api.products.example");

            var request = new RestRequest("/v2/products/user-registrations", Method.GET);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("userToken", null));

            if (!isPaginated)
            {
                request.AddParameter("paginated", "false");
            }

            try
            {
                IRestResponse response = client.Execute(request);
                // Only 200 OK is parsed; for any other status the body is ignored and an empty
                // result with isSuccessful false is returned.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var userRegRes = JsonConvert.DeserializeObject<UserRegistrationsArray>(response.Content);
                    userRegRes.isSuccessful = true;
                    return userRegRes;
                }
                else
                {
                   return new UserRegistrationsArray { isSuccessful = false };
                }
            }
            catch (Exception)
            {
                return new UserRegistrationsArray { isSuccessful = false };
            }
        }

        public UpdateAuthorizedResponse UpdateUserRegistration(string identifier, UpdateUserRegistration userRegistration)
        {
            var client = new RestClient("https://api.products.example");
            var request = new RestRequest("/v2/products/user-registrations/" + identifier, Method.PATCH);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("userToken", null));

            request.AddObject(userRegistration);

            try
            {
                IRestResponse response = client.Execute(request);
                // As with delete, success is 204 No Content and no body is read; other statuses
                // return the parsed error body.
                if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    return new UpdateAuthorizedResponse { isSuccessful = true };
                }
                else
                {
                    var errReponse = JsonConvert.DeserializeObject<UpdateAuthorizedResponse>(response.Content);
                    errReponse.isSuccessful = false;
                    return errReponse;
                }
            }
            catch (Exception)
            {
                var res = new UpdateAuthorizedResponse { message = "Exception thrown" };
                res.isSuccessful = false;
                return res;
            }
        }

        public VerifyURResponse VerifyUserRegistration(string identifier, VerifyUserRegistration userRegistration)
        {
            var client = new RestClient("https://api.products.example");

            // Verification posts to the registration's verify subpath, e.g. identifier "abc"
            // targets /v2/products/user-registrations/abc/verify.
            var request = new RestRequest("/v2/products/user-registrations/" + identifier + "/verify", Method.POST);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("userToken", null));

            request.AddObject(userRegistration);

            try
            {
                IRestResponse response = client.Execute(request);
                // The body is parsed for every status, and statusCode is filled only on failure so
                // callers can branch on it.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var succResponse = JsonConvert.DeserializeObject<VerifyURResponse>(response.Content);
                    succResponse.isSuccessful = true;
                    return succResponse;
                }
                else if(response.StatusCode.Equals(System.Net.HttpStatusCode.Forbidden))
                {
                    var errRes = JsonConvert.DeserializeObject<VerifyURResponse>(response.Content);
                    errRes.statusCode = "Forbidden";
                    errRes.isSuccessful = false;
                    return errRes;
                }
                else if (response.StatusCode.Equals(System.Net.HttpStatusCode.BadRequest))
                {
                    var errRes = JsonConvert.DeserializeObject<VerifyURResponse>(response.Content);
                    errRes.statusCode = "BadRequest";
                    errRes.isSuccessful = false;
                    return errRes;
                }
                else
                {
                    var errReponse = JsonConvert.DeserializeObject<VerifyURResponse>(response.Content);
                    // Other failures store the enum name, e.g. 404 gives "NotFound" and 500 gives
                    // "InternalServerError".
                    errReponse.statusCode = response.StatusCode.ToString();
                    errReponse.isSuccessful = false;
                    return errReponse;
                }
            }
            catch (Exception)
            {
                // A caught exception leaves statusCode unset, so callers receive only the message
                // and the false flag.
                var res = new VerifyURResponse { message = "Exception thrown", isSuccessful = false };
                return res;
            }
        }
    }
}
