/*
 * Declares a parameterless callback type for a back-button press.
 */
namespace Dalvotra.BluetoothViews
{
    public delegate void BackButtonPressed();
}
