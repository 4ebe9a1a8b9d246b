/*
 * Callback passing a DisplayStatus, matching the Traveler UpdateStatus delegate signature.
 */
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    public delegate void SendStatusToView(DisplayStatus status);
}
