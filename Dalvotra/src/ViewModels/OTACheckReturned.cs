/*
 * Callback passing one bool, isAvailable, as the answer to an OTA availability check.
 */
namespace Dalvotra.ViewModels
{
    public delegate void OTACheckReturned(bool isAvailable);
}
