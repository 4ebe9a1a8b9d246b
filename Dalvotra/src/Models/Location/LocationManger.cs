/*
 * Empty class whose only member is a constructor that does nothing.
 */
namespace Dalvotra.Models.Location
{
    public class LocationManger
    {
        public LocationManger()
        {
        }
    }
}
