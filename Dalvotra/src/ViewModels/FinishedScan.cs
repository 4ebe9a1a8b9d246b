/*
 * Callback that hands handlers a List of Tower objects in one call.
 */
using System.Collections.Generic;
using Dalvotra.Models.TowerData;

namespace Dalvotra.ViewModels
{
    public delegate void FinishedScan(List<Tower> towers);
}
