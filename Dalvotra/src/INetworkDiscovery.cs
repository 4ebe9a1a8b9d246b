/*
 * Contract that asynchronously pings a host name and returns the result as a string.
 */
namespace Dalvotra
{
    public interface INetworkDiscovery
    {
        System.Threading.Tasks.Task<string> NetworkPingAsync(string hostName);
    }
}
