/*
 * Callback that passes a single integer, Count, to subscribed handlers.
 */
namespace Dalvotra.ViewModels
{
    public delegate void UpdatedChannelCount(int Count);
}
