/*
 * Tower data callbacks: an ObservableCollection of Tower, a bare pending signal, and a
 * Xamarin.Essentials Location origin.
 */
using Dalvotra.Models.TowerData;
using System.Collections.ObjectModel;

namespace Dalvotra.Models.TowerData
{
    public delegate void LocalTowerDataUpdated(ObservableCollection<Tower> localTowers);
    public delegate void PendingTowerDataEvent();
    public delegate void TowerDataOriginSet(Xamarin.Essentials.Location location);
}
