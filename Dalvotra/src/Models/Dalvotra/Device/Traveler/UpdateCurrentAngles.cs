/*
 * Callback that passes one CurrentAngles value to handlers and returns nothing.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public delegate void UpdateCurrentAngles(CurrentAngles currentAngles);
}
