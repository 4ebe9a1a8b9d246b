namespace Dalvotra.ViewModels
{
    /// <summary>
    /// Empty view model for the SmartWave map list page.
    /// </summary>
    public class SWQPMapListViewModel
    {
        public SWQPMapListViewModel()
        {
        }
    }
}
