/*
 * Preamp struct holding a UseFilters flag plus SLMPro AmpOption and AuxFilter selections.
 */
using Dalvotra.Models.Dalvotra.Device.SLMPro;

namespace Dalvotra.Models.User
{
    public struct PreampFilterSettings
    {
        public bool UseFilters;
        public SLMPro.AmpOption ampOption;
        public SLMPro.AuxFilter auxFilter;
    }
}
