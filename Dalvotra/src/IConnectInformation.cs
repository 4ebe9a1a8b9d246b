/*
 * Contract that fetches ConnectInformation or a DebugArray from a host given by IP address.
 */
namespace Dalvotra
{
    public interface IConnectInformation
    {
        ConnectInformation GetConnectInformation(string hostIP, string password);
        DebugArray GetDebugArray(string hostIP);
    }
}
