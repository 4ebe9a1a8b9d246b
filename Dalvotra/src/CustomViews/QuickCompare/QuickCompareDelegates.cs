/*
 * Declares two parameterless callback types marking a scan's start and its completion.
 */
namespace Dalvotra.CustomViews.QuickCompare
{
    public delegate void CompletedScan();
    public delegate void StartedScan();
}
