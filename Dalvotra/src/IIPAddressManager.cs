/*
 * Contract that returns an IP address as a string.
 */
namespace Dalvotra
{
    public interface IIPAddressManager
    {
        string GetIPAddress();
    }
}
