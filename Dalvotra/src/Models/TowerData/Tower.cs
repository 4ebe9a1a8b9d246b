/*
 * Plain data holders for tower records, with no behavior. Every value, including distance and
 * coordinates, is a string, so code that sorts or measures must parse them first. networkImage and
 * the show image use the Xamarin.Forms image type, which ties these models to that UI library.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Dalvotra.Models.TowerData
{
    public class Tower
    {
        public string band { get; set; }
        public string callsign { get; set; }
        public string channel { get; set; }
        public string city { get; set; }
        public string distance { get; set; }
        public string id { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string network { get; set; }
        public List<Show> shows { get; set; }
        public ImageSource networkImage { get; set; }
        public string vchannel { get; set; }
        public string signal { get; set; }
        public string rfchannel { get; set; }

    }

    /// <summary>
    /// Carries a subset of Tower's fields under short names, without shows or an image.
    /// </summary>
    public class DDTower
    {
        public string CS { get; set; }
        public string rfChnl { get; set; }
        public string NW { get; set; }
        public string Chnl { get; set; }
        public string dist { get; set; }
        public string band { get; set; }
        public string Lat { get; set; }
        public string Long { get; set; }
    }

    public class Show
    {
        public string title { get; set; }
        public ImageSource image { get; set; }
    }
}
