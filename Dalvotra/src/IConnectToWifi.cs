/*
 * Contract that joins a network by SSID and password and returns a string result.
 */
namespace Dalvotra
{
    public interface IConnectToWifi
    {
        string ConnectToWifi(string ssid, string password);
    }
}
