/*
 * Client for the product registration service. Each method builds a fresh RestClient and request,
 * attaches a bearer token read from secure storage, runs the call synchronously and turns the HTTP
 * status into a simple result. Success is decided by one expected status per call: 204 for delete
 * and nickname, 200 for reads, 201 for registration, and 201 or 202 for guest registration. Any
 * other status becomes a string marker, or a result object that is empty or filled from the
 * server's error body. Every call reads "userToken" except guest registration, which uses
 * "authToken" plus a temporary token.
 */
using System;
using System.Net;
using Xamarin.Forms;
using RestSharp;
using Newtonsoft.Json;
using Plugin.SecureStorage;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.RegisterProduct_Android))]
namespace Dalvotra.Droid
{
    public class RegisterProduct_Android : IRegisterProduct
    {

        /// <summary>
        /// Sends DELETE for the given registration id. Only 204 No Content counts as success, so
        /// for id "42" even a 200 reply returns "error".
        /// </summary>
        public string DeleteRegistration(string registraitionID)
        { 
            var client = new RestClient("https://api.dalvotra.example");
            var request = new RestRequest("/v2/products/registrations/" + registraitionID, Method.DELETE);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("userToken", null));

            IRestResponse response = client.Execute(request);
            if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                return "success";

            }
            else
            { 
              return "error";
            }
        }
        public RegisteredProducts GetRegisteredProducts()
        {
            var client = new RestClient("https://api.dalvotra.example");
            var request = new RestRequest("/v2/products/registrations", Method.GET);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("userToken", null));

            IRestResponse response = client.Execute(request);
            // Any status other than 200 yields a new, unfilled RegisteredProducts rather than
            // null.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                RegisteredProducts data = JsonConvert.DeserializeObject<RegisteredProducts>(response.Content);
                return data;
            }
            else
            {
                RegisteredProducts data = new RegisteredProducts();
                return data;
            }

        }
        /// <summary>
        /// Fetches a QR code record by id. Every failure, including a thrown exception, returns an
        /// empty QRCodes.
        /// </summary>
        public QRCodes recoverQR(string id)
        {
            var client = new RestClient("https://api.dalvotra.example");
            //set the request
            var request = new RestRequest("/qr-codes/"+id, Method.GET);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("userToken", null));
            try
            {
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    QRCodes data = JsonConvert.DeserializeObject<QRCodes>(response.Content);
                    return data;
                }
                else
                {
                    QRCodes data = new QRCodes();
                    return data;
                }
            }
            catch (System.Exception ex)
            {
                //if error connecting to server
                QRCodes data = new QRCodes();
                return data;
            }
        }
        public RegisterProductErrorMsg registerProduct(RegisterProductClass registerProduct)
        {
            var client = new RestClient("https://api.dalvotra.example");
            //set the request
            var request = new RestRequest("/v2/products/registrations", Method.POST);
            // AddObject sends the public properties of registerProduct as request parameters.
            request.AddObject(registerProduct);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("userToken", null));
            
            IRestResponse response = client.Execute(request);
            // On 201 the body is ignored, and a message of "created" signals success to the
            // caller.
            if (response.StatusCode == System.Net.HttpStatusCode.Created)
            {
                RegisterProductErrorMsg data = new RegisterProductErrorMsg();
                data.message = "created";
                return data;
            }
            else
            {
                try
                {
                    // Other statuses try to read the server's error body. If parsing throws, an
                    // empty RegisterProductErrorMsg is returned instead.
                    RegisterProductErrorMsg data = JsonConvert.DeserializeObject<RegisterProductErrorMsg>(response.Content);
                    return data;
                }
                catch
                {
                    RegisterProductErrorMsg data = new RegisterProductErrorMsg();
                    return data;
                }
            }


        }

   
	/// <summary>
	/// Posts the same registration as registerProduct but returns a RegisterQR. Its comment is
	/// "created" on success; otherwise it carries error details taken from the body.
	/// </summary>
	public RegisterQR registerQR(RegisterProductClass registerProduct)
	{
		var client = new RestClient("https://api.dalvotra.example");
            //set the request
            var request = new RestRequest("/v2/products/registrations", Method.POST);
            request.AddObject(registerProduct);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("userToken", null));

            try
            {
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.Created)
                {
                    RegisterQR data = JsonConvert.DeserializeObject<RegisterQR>(response.Content);
                    // Overwrites any comment the server sent, so "created" is the success marker
                    // callers see.
                    data.comment = "created";
                    return data;
                }
                else
                {
                    try
                    {
                        RegisterProductErrorMsg Errordata = JsonConvert.DeserializeObject<RegisterProductErrorMsg>(response.Content);
                        if (Errordata.errors != null)
                        {
                            // Serial-number errors are passed through with the full errors object
                            // and message; any other error surfaces only its message, in comment.
                            // For example, serial_number ["taken"] keeps the errors, while errors
                            // without a serial_number entry give a RegisterQR whose comment is the
                            // message.
                            if (Errordata.errors.serial_number != null && Errordata.errors.serial_number[0] != null)
                        {
                            RegisterQR Ereturn = new RegisterQR();
                            Ereturn.errors = Errordata.errors;
                            Ereturn.message = Errordata.message;
                            return Ereturn;

                        }
                        else
                        {
                            RegisterQR erroret = new RegisterQR();
                            erroret.comment = Errordata.message;
                            return erroret;
                        }
                    }
                    else
                    {
                        RegisterQR erroret = new RegisterQR();
                        erroret.comment = Errordata.message;
                        return erroret;
                    }

                }
                catch
                {
                    // Reached when the body is not valid JSON, parses to null, or has an empty
                    // serial_number array; the caller gets an empty RegisterQR.
                    RegisterQR erroret = new RegisterQR();
                    return erroret;
                }
            }

        }
        catch
        {
            // Catches failures outside error-body parsing, such as a 201 body that parses to null,
            // where setting comment throws.
            RegisterQR erroret = new RegisterQR();
            return erroret;
        }

    }




    /// <summary>
    /// Updates a registration's nickname with a PUT carrying nickname and a fixed originated_from
    /// value. Only 204 returns "success".
    /// </summary>
    public string AddNickname(string registrationID, string nickname)
    {
        var client = new RestClient("https://api.dalvotra.example");
        var request = new RestRequest("/v2/products/registrations/" + registrationID, Method.PUT);
        request.AddParameter("nickname", nickname);
            request.AddParameter("originated_from", "app.dalvotra.example");
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("userToken", null));

            IRestResponse response = client.Execute(request);
            if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                return "success";

            }
            else
            {
                return "error";
            }
        }
        public RegisterProductErrorMsg guestRegisterProduct(GuestRegisterProductClass guestRegisterProduct, string tempToken)
        {
            var client = new RestClient("https://api.dalvotra.example");
            //set the request
            var request = new RestRequest("/products/registrations/guest?access_token="+tempToken, Method.POST);
            request.AddObject(guestRegisterProduct);
            request.AddHeader("Accept", "application/json");
           request.AddHeader("Authorization", "Bearer " + CrossSecureStorage.Current.GetValue("authToken", null));

            IRestResponse response = client.Execute(request);
            // Guest registration accepts both 201 Created and 202 Accepted as success.
            if (response.StatusCode == System.Net.HttpStatusCode.Created || response.StatusCode == System.Net.HttpStatusCode.Accepted)
            {
                RegisterProductErrorMsg data = new RegisterProductErrorMsg();
                data.message = "created";
                return data;
            }
            else
            {
                try
                {
                    RegisterProductErrorMsg data = JsonConvert.DeserializeObject<RegisterProductErrorMsg>(response.Content);
                    return data;
                }
                catch
                {
                    RegisterProductErrorMsg data = new RegisterProductErrorMsg();
                    return data;
                }
            }


        }

    }
}
