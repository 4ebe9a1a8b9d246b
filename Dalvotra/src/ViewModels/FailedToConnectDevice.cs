/*
 * Parameterless failure notification that carries no error detail to handlers.
 */
namespace Dalvotra.ViewModels
{
    public delegate void FailedToConnectDevice();
}
