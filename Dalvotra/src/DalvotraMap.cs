using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace Dalvotra
{
    /// <summary>
    /// Dalvotra map is the custom map class that can have custom pins on it
    /// </summary>
    public class
    DalvotraMap: Map
    {
        /// <summary>
        /// Not set by this class, so it stays null until a caller assigns it.
        /// </summary>
        public List<DalvotraPin> DalvotraPins { get; set; }
    }
}
