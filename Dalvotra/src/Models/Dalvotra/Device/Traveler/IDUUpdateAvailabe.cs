/*
 * Callback passing one bool that tells handlers whether an update is available.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public delegate void IDUUpdateAvailable(bool updateAvailable);
}
