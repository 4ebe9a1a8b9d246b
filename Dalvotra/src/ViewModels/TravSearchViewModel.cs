/*
 * Declares a search view model holding no state or behaviour.
 */
namespace Dalvotra.ViewModels
{
    public class TravSearchViewModel
    {
        public TravSearchViewModel()
        {
        }
    }
}
