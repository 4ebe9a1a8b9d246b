/*
 * Provider codes with explicit, non-sequential values; zero, the default, names no member, and
 * casting an unlisted integer yields an unnamed value.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public enum Provider
    {
        DIRECTV_SWM3 = 14,
        DISH_WESTERN_ARC = 12,
        DISH_EASTERN_ARC = 16,
        BELL_TV = 17,
        SHAW = 13,
        DISH_61_5 = 61, 
        DISH_72 = 72,
        DISH_77 = 77,
        BELL_82 = 82,
        BELL_91 = 91,
        DIRECTV_101 = 101,
        DISH_110 = 110,
        DISH_119 = 119,
        DISH_129 = 129
    }
}
