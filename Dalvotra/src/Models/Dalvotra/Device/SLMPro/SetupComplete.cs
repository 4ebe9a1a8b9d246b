/*
 * Parameterless void delegate; handlers get no arguments, only the notification itself.
 */
namespace Dalvotra.Models.Dalvotra.Device.SLMPro
{
    public delegate void SetupComplete();
}
