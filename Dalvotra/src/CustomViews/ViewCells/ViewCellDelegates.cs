/*
 * Declares a callback type that reports a signal level as an integer.
 */
namespace Dalvotra.CustomViews.ViewCells
{
    public delegate void SignalLevelSet(int level);
}
