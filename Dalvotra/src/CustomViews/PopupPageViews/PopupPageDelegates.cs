/*
 * Declares three parameterless callback types for popup cancel, finish and start-update events.
 */
namespace Dalvotra.CustomViews.PopupPageViews
{
    public delegate void CancelPressed();
    public delegate void PopupFinished();
    public delegate void StartUpdatePressed();
}
