/*
 * Callback that passes a single Tower object to handlers on each call.
 */
using Dalvotra.Models.TowerData;
namespace Dalvotra.ViewModels
{
    public delegate void NewTowerData(Tower newTower);
}
