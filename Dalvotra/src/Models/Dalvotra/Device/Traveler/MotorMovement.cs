/*
 * Movement mode where Absolute is zero and so the default value.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public enum MotorMovement
    {
        Absolute = 0,
        Relative = 1
    }
}
