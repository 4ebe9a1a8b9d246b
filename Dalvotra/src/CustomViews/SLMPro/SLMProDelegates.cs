/*
 * Declares three callback types; only the save callback carries data, a
 * ScanController.ScanConfiguration.
 */
using Dalvotra.Models.Scan;

namespace Dalvotra.CustomViews.SLMPro
{
    public delegate void BackgroundTapped();
    public delegate void CancelButtonPressed();
    public delegate void SaveButtonPressed(ScanController.ScanConfiguration configuration);
}
