/*
 * Network status values; Connecting is zero, so default instances read Connecting.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public enum NetworkStatus
    {
        Connecting = 0,
        Connected = 1,
        ConnectionFailed = 2
    }
}
