/*
 * Declares a search-setup view model with only an empty constructor.
 */
namespace Dalvotra.ViewModels
{
    public class TravSearchSetupStartViewModel
    {
        public TravSearchSetupStartViewModel()
        {
        }
    }
}
