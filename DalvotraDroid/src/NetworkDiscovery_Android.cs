/*
 * Checks whether a host answers HTTP. A GET to the host root with a 5-second timeout returns the
 * host name when the response is successful, and the string "Invalid" otherwise, including on
 * exceptions. The result is also kept in networkAddress. The method is async but awaits nothing,
 * so the request completes before the task is returned.
 */
using System;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using RestSharp;
using System.Net.Sockets;
using Dalvotra.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.NetworkDiscovery_Android))]
namespace Dalvotra.Droid
{
    class NetworkDiscovery_Android : INetworkDiscovery
    {

        public string networkAddress = null;

        public async Task<string> NetworkPingAsync(string hostName)
        {
            try
            {
                RestClient client = new RestClient("http://" + hostName);
                RestRequest request = new RestRequest();
                request.Timeout = 5000;
                var response = client.Execute(request);

                if (response.IsSuccessful)
                {
                    networkAddress = hostName;

                    return networkAddress;

                }

                networkAddress = "Invalid";
                return networkAddress;

            }
            catch(Exception ex)
            {
                networkAddress = "Invalid";
                return networkAddress;
            }
        }

    }
}
