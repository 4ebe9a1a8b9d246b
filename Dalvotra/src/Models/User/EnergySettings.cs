/*
 * Energy options struct holding four bool toggles plus SLMPro sleep and voltage choices; as a
 * struct, each assignment copies it.
 */
using Dalvotra.Models.Dalvotra.Device.SLMPro;

namespace Dalvotra.Models.User
{
    public struct EnergySettings
    {
        public bool PowerExternalAntenna;
        public bool AutoConnectDevice;
        public bool PowerLevelIndicator;
        public bool RepBattWarning;
        public SLMPro.SleepOption sleepOption;
        public SLMPro.VoltageOption voltageOption;
    }
}
