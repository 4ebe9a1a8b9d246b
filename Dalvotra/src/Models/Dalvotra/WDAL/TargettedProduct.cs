/*
 * Product targets: Smartwave is zero, the default, and Travler is one.
 */
namespace Dalvotra.Models.Dalvotra.WDAL
{
    public enum TargettedProduct
    {
        Smartwave = 0,
        Travler = 1
    }
}
