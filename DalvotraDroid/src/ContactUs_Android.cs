/*
 * Sends a support request to a remote contacts endpoint, optionally attaching a log file read from
 * disk. The caller's SupportRequestWebServer is copied field by field into a new object, whose
 * message may be amended, and that object is posted as form fields with a bearer token taken from
 * secure storage. The literal "no file" in filePath is the signal that there is no attachment. The
 * method returns "success" only on 201 Created and "failed" otherwise.
 */
using System.IO;
using System.Net;
using Android.OS;
using Newtonsoft.Json;
using Plugin.SecureStorage;
using RestSharp;
using Dalvotra;
using Dalvotra.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.ContactUs_Android))]
namespace Dalvotra.Droid
{
    public class ContactUs_Android : IContactUs
    {

        public string statuscode { get; set; }
        public IRestResponse serverResponse { get; set; }

        public string ContactUsRequest(SupportRequestWebServer supportRequestWebServer, string filePath,
            ConnectInformation connectInfo)
        {
            var client = new RestClient("https://api.cloud-service.example");
            var request = new RestRequest("/v2/contacts", Method.POST);
            
            // Copying into a fresh object means the message change below does not alter the
            // caller's instance.
            var result = new SupportRequestWebServer
            {
                name = supportRequestWebServer.name,
                city = supportRequestWebServer.city,
                contact_product_category_id = supportRequestWebServer.contact_product_category_id,
                email = supportRequestWebServer.email,
                message = supportRequestWebServer.message,
                originated_from = supportRequestWebServer.originated_from,
                phone = supportRequestWebServer.phone,
                postal_code = supportRequestWebServer.postal_code,
                state_id = supportRequestWebServer.state_id,
                street = supportRequestWebServer.street
            };

            //SECURITY UPDATE FOR OLD ODUs
            //REMOVE FILE TO ALLOW SENDING, 
            //CHANGE MESSAGE TO INCLUDE A NOTE TO CUSTOMER TO GET FILE
            if (connectInfo.board_odu != null && connectInfo.policy.Equals("wan_only") && connectInfo.board.firmware.Equals("WGEX-BOTH-20180725"))
            {
                // Reached only for the single board, policy and firmware combination tested above;
                // the release string is checked by prefix, so only Android 8.x and 9.x drop the
                // attachment.
                string apiLevel = Build.VERSION.Release;
                if (apiLevel.StartsWith("8.") || apiLevel.StartsWith("9."))
                {
                    // The file is dropped by setting filePath to the sentinel, which also sends
                    // the request below as url-encoded form data, and a note is appended so the
                    // recipient knows a log was withheld.
                    if (filePath != "no file")
                    {
                        filePath = "no file";
                        var messageOne = result.message;
                        var messageTwo = messageOne + " FILE WAS REMOVED DUE TO ANDROID 8. PLEASE CONTACT CUSTOMER TO GET FILE";
                        result.message = messageTwo;
                    }
                }
            }
            request.AddObject(result);
            request.AddHeader("Accept", "application/json");
            // A signed-in user's "userToken" is preferred; otherwise the app-level "authToken" is
            // used.
            if (CrossSecureStorage.Current.HasKey("userToken"))
            {
                request.AddHeader("Authorization", "Bearer "+ CrossSecureStorage.Current.GetValue("userToken", null));
            }
            else
            {
                request.AddHeader("Authorization", "Bearer "+ CrossSecureStorage.Current.GetValue("authToken", null));
            }

            if (filePath != "no file")
            {
                var path = filePath;
                // Reads the whole file into memory; the upload name comes from the board serial
                // number, so serial ABC123 gives syslog-ABC123.bin.
                var bytes = File.ReadAllBytes(path);
                var fileName = "syslog-" + connectInfo.board.serial_no + ".bin";
                request.AddFile("attachments[]", bytes, fileName);
            }
            else
            {
                // Without an attachment the form fields go url-encoded; with one, AddFile makes
                // RestSharp send multipart data, so this header is set only in this branch.
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            }
            var response = client.Execute(request);
            if(response.StatusCode == HttpStatusCode.Created)
            {
                return "success";
            }
            return "failed";
        }
    }
}
