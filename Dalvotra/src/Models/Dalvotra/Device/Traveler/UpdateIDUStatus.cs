/*
 * Callback that passes a status string, iduStatus, to subscribed handlers.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public delegate void UpdateIDUStatus(string iduStatus);
}
