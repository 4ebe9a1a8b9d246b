/*
 * Power modes numbered 0 to 3; NORMAL is zero and therefore the default.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public enum PowerModes
    {
        NORMAL = 0,
        LOWPOWER = 1,
        TRAVEL = 2,
        SERVICE = 3
    }
}
