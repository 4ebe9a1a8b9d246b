/*
 * Callback that delivers one DisplayStatus to handlers, with no return value.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public delegate void UpdateStatus(DisplayStatus status);
}
