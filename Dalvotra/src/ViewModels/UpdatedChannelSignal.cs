/*
 * Callback that passes a single integer signal value to handlers.
 */
namespace Dalvotra.ViewModels
{
    public delegate void UpdatedChannelSignal(int signal);
}
