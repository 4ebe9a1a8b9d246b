/*
 * Device families with implicit values: SLMPro 0, SmartWave 1, Traveler 2.
 */
namespace Dalvotra.Models.Dalvotra.Enums
{
    public enum DalvotraDevice
    {
        SLMPro,
        SmartWave,
        Traveler
    }
}
