/*
 * Callback that carries one bool, isBoostEnabled, to handlers and returns nothing.
 */
namespace Dalvotra.Models.Dalvotra.Device.SmartWave
{
    public delegate void OnUpdateBoostStatus (bool isBoostEnabled);
}
