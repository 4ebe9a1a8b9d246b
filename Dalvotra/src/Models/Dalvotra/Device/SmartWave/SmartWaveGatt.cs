/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
namespace Dalvotra.Models.Dalvotra.Device.SmartWave
{
    public class SmartWaveGatt
    {
        public SmartWaveGatt()
        {
        }
    }
}
