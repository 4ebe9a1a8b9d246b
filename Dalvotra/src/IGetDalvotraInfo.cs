/*
 * Contract that reads ConnectInformation from the device at the given host IP.
 */
namespace Dalvotra
{
    public interface IGetDalvotraInfo
    {
        ConnectInformation GetDalvotraInformation(string hostIP);
    }
}
