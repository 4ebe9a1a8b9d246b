/*
 * Declares a parameterless callback type for a scan-button press.
 */
namespace Dalvotra.CustomViews.HeaderViews
{
    public delegate void ScanButtonPressed();
}
