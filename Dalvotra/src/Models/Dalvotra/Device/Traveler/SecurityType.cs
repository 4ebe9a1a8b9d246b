/*
 * Wi-Fi security kinds numbered 0 to 5; Open is the default, UNKNOWN the last.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public enum SecurityType
    {
        Open = 0,
        WEP = 1,
        WPA = 2,
        WPA2_AES = 3,
        WPA2_MIXED = 4,
        UNKNOWN = 5
    }
}
