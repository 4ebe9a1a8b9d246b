/*
 * Parameterless notification delegate; handlers receive no device or connection details.
 */
namespace Dalvotra.ViewModels
{
    public delegate void ConnectedDevice();
}
