/*
 * Command sources with fixed values 0 to 6; NONE is zero, the enum default.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public enum CommandSource
    {
        NONE = 0,
        IDUFP = 1,
        APP = 2,
        IDUBP = 3,
        USERCL = 4,
        CLOUD = 5,
        INVALID = 6
    }
}
