/*
 * Callback that passes one integer completion percentage to subscribed handlers.
 */
namespace Dalvotra.ViewModels
{
    public delegate void UpdatedOTACompletion(int percentComlete);
}
