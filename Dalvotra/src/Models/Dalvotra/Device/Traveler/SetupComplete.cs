/*
 * Parameterless notification delegate with the same shape as the SLMPro SetupComplete type.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public delegate void SetupComplete();
}
