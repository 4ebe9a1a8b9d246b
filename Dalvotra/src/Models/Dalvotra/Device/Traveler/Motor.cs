/*
 * Three motors numbered 0 to 2; AZ is zero, the default value.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public enum Motor
    {
        AZ = 0,
        EL = 1,
        SK = 2
    }
}
