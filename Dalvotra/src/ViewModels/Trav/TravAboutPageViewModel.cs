/*
 * Declares an about-page view model holding no state or behaviour.
 */
namespace Dalvotra.ViewModels.Trav
{
    class TravAboutPageViewModel
    {
        public TravAboutPageViewModel()
        {
        }
    }
}
