/*
 * Pairs a location string with its list of towers.
 */
using System.Collections.Generic;

using Dalvotra.Models.TowerData;

namespace Dalvotra.Models.QuickCompare {
    public struct QuickCompareResult {
        public string location { get; set; }
        public List<Tower> towers { get; set; }
    }
}
