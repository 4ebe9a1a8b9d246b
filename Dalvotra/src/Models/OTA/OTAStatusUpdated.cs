/*
 * Callback type that reports update progress as an integer percent complete.
 */
namespace Dalvotra.Models.OTA
{
    public delegate void OTAStatusUpdated(int percentComplete);
}
