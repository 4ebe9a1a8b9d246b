/*
 * Callback passing CurrentAngles, matching the Traveler UpdateCurrentAngles signature.
 */
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    public delegate void SendAnglesToView(CurrentAngles angles);
}
