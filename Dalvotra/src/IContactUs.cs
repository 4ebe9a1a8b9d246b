/*
 * Contract that sends a support request with a file path and connection details, returning a
 * string.
 */
namespace Dalvotra
{
    public interface IContactUs
    {
        string ContactUsRequest(SupportRequestWebServer supportRequestWebServer, string filePath, ConnectInformation connectInformation);
    }
}
