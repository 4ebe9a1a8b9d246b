/*
 * Contract for a file download and for an internet check with a timeout; both return strings.
 */
namespace Dalvotra
{
    public interface IDownloadFile
    {
        string DownloadFile();
        string CheckForInternet(double timeout);
    }
}
