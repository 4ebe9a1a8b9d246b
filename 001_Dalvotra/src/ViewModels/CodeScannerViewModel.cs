namespace Dalvotra.ViewModels
{
    /// <summary>
    /// Binding context of CodeScannerPage (set in its XAML). The page's XAML binds nothing to it
    /// and the page code keeps its state itself, so it has no members.
    /// </summary>
    public class CodeScannerViewModel
    {
    }
}
