/*
 * Declares an advanced-settings view model with only an empty constructor.
 */
namespace Dalvotra.ViewModels.Trav
{
    class TravAdvSettingsPageViewModel
    {
        public TravAdvSettingsPageViewModel()
        {
        }
    }
}
