/*
 * Contract for an asynchronous QR scan that returns the scanned content as a string.
 */
using System.Threading.Tasks;


namespace Dalvotra
{
    public interface IQrScanningService
    {
        Task<string> ScanAsync();
    }
}
