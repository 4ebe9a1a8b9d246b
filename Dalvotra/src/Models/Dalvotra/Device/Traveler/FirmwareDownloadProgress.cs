/*
 * Callback that reports download progress as a single integer, percentComplete.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public delegate void FirmwareDownloadProgress(int percentComplete);
}
