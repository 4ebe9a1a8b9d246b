namespace Dalvotra.ViewModels.Trav
{
    /// <summary>
    /// Empty view model for the end of Traveler search setup.
    /// </summary>
    public class TravSearchSetupCompleteViewModel
    {
        public TravSearchSetupCompleteViewModel()
        {
        }
    }
}
