using System;
using Xamarin.Forms.Maps;

namespace Dalvotra
{
    /// <summary>
    /// The custom pin for the dalvotra map view
    /// </summary>
    public class DalvotraPin: Pin
    {
        /// <summary>
        /// This Id is a string and hides nothing from Pin; it keys the pin for callers.
        /// </summary>
        public string Id { get; set; }
        public String url { get; set; }
    }
}
