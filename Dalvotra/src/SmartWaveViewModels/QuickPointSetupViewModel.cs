/*
 * Defines a setup view model whose only member is an empty constructor.
 */
using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Dalvotra.Models.TowerData;

namespace Dalvotra.SmartWaveViewModels
{
    public class QuickPointSetupViewModel
    {

        public QuickPointSetupViewModel()
        {
        }

    }
}
