/*
 * Asks a device on the local network for its GPS reading over UDP. The local socket is bound to
 * port 23232, the ASCII text GET is sent to the same port on the given IPv4 host, and the first
 * datagram back is parsed as JSON into UDPGPSMessage. The receive waits at most 5 seconds. Any
 * failure returns an empty UDPGPSMessage, whether it is a malformed address, a timeout or an
 * unparsable reply, and the socket is closed on every path.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Dalvotra.Interfaces;
using Dalvotra.Models;

using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.IUDPConnectGPS_Android))]
namespace Dalvotra.Droid
{
    public class IUDPConnectGPS_Android : IUDPConnectGPS
    {
        public UDPGPSMessage GetUDPGPSMessage(string hostIP)
        {
            UdpClient udpClient = new UdpClient(23232);
            udpClient.Client.ReceiveTimeout = 5000;

            try
            {

                String[] ipSplit = hostIP.Split(".");
                byte ip1 = 0;
                byte ip2 = 0;
                byte ip3 = 0;
                byte ip4 = 0;

                byte.TryParse(ipSplit[0], out ip1);
                byte.TryParse(ipSplit[1], out ip2);
                byte.TryParse(ipSplit[2], out ip3);
                byte.TryParse(ipSplit[3], out ip4);



                byte[] ipParts = { ip1, ip2, ip3, ip4 };
                IPAddress IPadd = new IPAddress(ipParts);

                udpClient.Connect(IPadd, 23232);


                //Send a message so the PS knows where we are from
                Byte[] sendBytes = Encoding.ASCII.GetBytes("GET");

                int intReturn = udpClient.Send(sendBytes, sendBytes.Length);

                var RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                Byte[] recievedMessage = udpClient.Receive(ref RemoteIpEndPoint);

                string rcvMessage = Encoding.ASCII.GetString(recievedMessage);

                try
                {
                    // Closed before parsing, since the datagram has already been read.
                    udpClient.Close();
                    UDPGPSMessage udpgpdMessage = JsonConvert.DeserializeObject<UDPGPSMessage>(rcvMessage);
                    return udpgpdMessage;
                }
                catch (JsonReaderException ex)
                {
                    udpClient.Close();
                    UDPGPSMessage UDPErr = new UDPGPSMessage();
                    return UDPErr;
                }
            }
            catch (Exception ex)
            {
                udpClient.Close();
                UDPGPSMessage UDPErr = new UDPGPSMessage();
                return UDPErr;
            }
        }



    }
}
