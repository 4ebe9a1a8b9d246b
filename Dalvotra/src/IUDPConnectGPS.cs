/*
 * Contract that reads a GPS message over UDP from the given host.
 */
namespace Dalvotra
{
    public interface IUDPConnectGPS
    {
        UDPGPSMessage GetUDPGPSMessage(string hostIP);
    }
}
