using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Dalvotra.CustomViews.MapViews
{
    /// <summary>
    /// Dealer map whose DalvotraPins carry each dealer's name and URL alongside the standard pin
    /// data.
    /// </summary>
    public class DalvotraDealerMap : Map
    {
        public List<DalvotraDealerPin> DalvotraPins { get; set; }
    }

    public class DalvotraDealerPin : Pin
    {
        public String Name { get; set; }
        public String Url { get; set; }
    }
}
