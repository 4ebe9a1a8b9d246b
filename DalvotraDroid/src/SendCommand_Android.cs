/*
 * Sends JSON commands by HTTP POST to a device at a given IP address and turns its JSON reply into
 * a ResponseObject for the shared Xamarin.Forms code. Each of the three methods builds its own
 * request, writes the serialized command into the body, reads the status code and copies fields
 * from the reply only when its resourceid matches the command's. SendCommand can also accept a 202
 * reply, then poll a separate response URL with GET requests until a matching reply shows up. Any
 * exception in any method is caught and reported as a response whose task is "failed", so callers
 * never see an exception.
 */
using System;
using System.IO;
using System.Net;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.SendCommand_Android))]
namespace Dalvotra.Droid
{
    class SendCommand_Android : ISendCommand
    {
        /// <summary>
        /// Returns a filled response only on a 200 reply whose resourceid matches and whose task is
        /// "success"; other replies that do not throw return the ResponseObject as constructed.
        /// </summary>
        public ResponseObject SendCommandTrav(CommandTrav commandObject, string hostIP)
        {
        
            ResponseObject response = new ResponseObject();
            string dest = "http://" + hostIP;  //destination ip address
            try
            {
                //used to sent commands to the modem/router

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(dest);
                request.ContentType = "application/json";
                request.Method = "POST";
                request.CookieContainer = new CookieContainer();
                // 35000 ms, so a device that does not answer in 35 seconds ends in the catch block
                // as "failed".
                request.Timeout = 35000;
                //send the command
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    string jsonCommand = JsonConvert.SerializeObject(commandObject); //command is converted to json
                    streamWriter.Write(jsonCommand);
                }

                //get the response
                var httpResponse = (HttpWebResponse)request.GetResponse();
                // Only 200 is handled; any other status that does not throw skips the switch and
                // returns the response unchanged.
                switch ((int)httpResponse.StatusCode)
                {
                    case 200:
                        //now getting the response
                        using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            var result = streamReader.ReadToEnd();
                            ResponseObject data = JsonConvert.DeserializeObject<ResponseObject>(result);
                            // A reply for another resourceid is ignored, so a late answer to an
                            // earlier command cannot be taken as this one's.
                            if (data.resourceid == commandObject.resourceid)
                            {
                                if (data.task == "success")
                                {
                                    response.task = data.task;
                                    response.resourceid = data.resourceid;
                                    response.scan = data.scan;
                                }
                            }
                        }
                        break;
                }


            }
            catch (Exception ex)
            {
                // This also covers unreadable JSON and a null reply body, because reading fields
                // of a null object throws inside the try.
                response.task = "failed";
                return response;
            }

            return response;
        }
        /// <summary>
        /// Follows the same steps and rules as SendCommandTrav, only serializing a CommandG3
        /// instead of a CommandTrav.
        /// </summary>
        public ResponseObject SendCommandAtmel(CommandG3 commandObject, string hostIP)
        {
            ResponseObject response = new ResponseObject();
            string dest = "http://" + hostIP;  //destination ip address
            try
            {
                //used to sent commands to the modem/router

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(dest);
                request.ContentType = "application/json";
                request.Method = "POST";
                request.CookieContainer = new CookieContainer();
                request.Timeout = 35000;
                //send the command
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    string jsonCommand = JsonConvert.SerializeObject(commandObject); //command is converted to json
                    streamWriter.Write(jsonCommand);
                }

                //get the response
                var httpResponse = (HttpWebResponse)request.GetResponse();
                switch ((int)httpResponse.StatusCode)
                {
                    case 200:
                        //now getting the response
                        using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            var result = streamReader.ReadToEnd();
                            ResponseObject data = JsonConvert.DeserializeObject<ResponseObject>(result);
                            if (data.resourceid == commandObject.resourceid)
                            {
                                if (data.task == "success")
                                {
                                    response.task = data.task;
                                    response.resourceid = data.resourceid;
                                    response.scan = data.scan;
                                }
                            }
                        }
                        break;
                }


            }
            catch (Exception ex)
            {
                response.task = "failed";
                return response;
            }

            return response;
        }
        /// <summary>
        /// Also copies hotspots and url, and keeps the device's task value as sent, without
        /// checking it is "success".
        /// </summary>
        public ResponseObject SendCommand(CommandObject commandObject)
        {
            string destAlt = null;
            string destGet = null;
            ResponseObject response = new ResponseObject();
            // The comparison is case-sensitive, so only the exact value "ConnecT" selects the
            // cgi-bin/luci URLs with the admin password in the query string.
            if (commandObject.CommandDestination == "ConnecT")
            {
                destGet = "http://" + commandObject.DestinationIP + "/cgi-bin/luci/sys_request?luci_password=" + commandObject.admin_Password + "&luci_username=admin";  //destination ip address
                // The poll URL carries the command's resourceid, so the device can answer for that
                // command only.
                destAlt = String.Format("http://" + commandObject.DestinationIP + "/cgi-bin/luci/sys_response?luci_password={0}&luci_username=admin&resourceid={1}", commandObject.admin_Password, commandObject.resourceid);
            }
            else
            {
                destGet = "http://" + commandObject.DestinationIP;  //destination ip address
                destAlt = String.Format("http://" + commandObject.DestinationIP + "/sys_response?resourceid={0}", commandObject.resourceid);
            }
            try
            {
                //used to sent commands to the modem/router

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(destGet);
                request.ContentType = "application/json";
                request.Method = "POST";
                request.CookieContainer = new CookieContainer();
                request.Timeout = 35000; //NORMAL: 35 seconds delay for timing out
                // A non-null value in any of these three fields marks a long operation. The raised
                // timeout also sets the polling deadline in the 202 branch.
                if (commandObject.GetSyslog != null || commandObject.UpdateModemSoftware != null || commandObject.UpdateSoftware != null)
                {
                    request.Timeout = 121000; //Syslog, modem updates, app/cgi updates: 2 minutes and 1 seconds delay for timing out
                }
                //send the command
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    string jsonCommand = JsonConvert.SerializeObject(commandObject); //command is converted to json
                    streamWriter.Write(jsonCommand);
                }

                //get the response
                var httpResponse = (HttpWebResponse)request.GetResponse();
                switch ((int)httpResponse.StatusCode)
                {

                    // 202 means the device accepted the command but has no result yet, so the
                    // result is fetched from destAlt.
                    case 202:
                        HttpClient client = new HttpClient();
                        bool findData = false;
                        // Polled every half second for no longer than the command's own time-out;
                        // past it the command has failed.
                        DateTime pollUntil = DateTime.Now.AddMilliseconds(request.Timeout);
                        while(findData == false)
                        {
                            // With the 121000 ms timeout, the loop stops about 121 seconds after
                            // the 202 arrives, so the call can take the POST time plus that. The
                            // TimeoutException goes to the catch block, giving task "failed".
                            if (DateTime.Now > pollUntil)
                            {
                                throw new TimeoutException();
                            }
                            // Blocking on Result keeps this method synchronous. A failing GET
                            // throws and ends the loop as "failed" instead of retrying.
                            Task<HttpResponseMessage> response1 = client.GetAsync(destAlt);
                            if(response1.Result.IsSuccessStatusCode)
                            {
                                Task<string> result1 = response1.Result.Content.ReadAsStringAsync();
                                ResponseObject data1 = JsonConvert.DeserializeObject<ResponseObject>(result1.Result);
                                // A successful reply for another resourceid counts as not ready,
                                // and polling goes on.
                                if (data1.resourceid == commandObject.resourceid)
                                {
                                    findData = true;
                                    response.task = data1.task;
                                    response.resourceid = data1.resourceid;
                                    response.scan = data1.scan;
                                    response.hotspots = data1.hotspots;
                                    response.url = data1.url;
                                }
                            }
                            // Waits only after a miss, so a match returns at once. Each failed
                            // round takes at least 500 ms, which gives roughly 242 polls within
                            // 121 seconds.
                            if (findData == false)
                            {
                                Task.Delay(500).Wait();
                            }
                        }
                        
                        break;

                    // A direct answer needs no polling; it is used as is if its resourceid
                    // matches.
                    case 200:

                        //now getting the response
                        using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            var result = streamReader.ReadToEnd();
                            ResponseObject data = JsonConvert.DeserializeObject<ResponseObject>(result);
                            if (data.resourceid == commandObject.resourceid)
                            {
                                response.task = data.task;
                                response.resourceid = data.resourceid;
                                response.scan = data.scan;
                                response.hotspots = data.hotspots;
                                response.url = data.url;
                            }
                        }
                        break;
                }


            }
            catch (Exception ex)
            {
                // The returned object keeps only this task value; any fields copied before the
                // exception are still set.
                response.task = "failed";
                return response;
            }
            
            // Reached after a 202 poll match, after any 200 reply, or for other statuses that did
            // not throw. When nothing matched, no fields are set.
            return response;
        }
    }
}
