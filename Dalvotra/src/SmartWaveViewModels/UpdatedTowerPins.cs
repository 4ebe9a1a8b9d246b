/*
 * Callback that hands an ObservableCollection of Tower objects to subscribed handlers.
 */
using Dalvotra.Models.TowerData;
namespace Dalvotra.SmartWaveViewModels
{
    public delegate void UpdatedTowersPins(System.Collections.ObjectModel.ObservableCollection<Tower> towers);
}
