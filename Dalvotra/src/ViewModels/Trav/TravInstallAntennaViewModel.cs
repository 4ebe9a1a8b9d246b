/*
 * Relays the selected Traveler's current-angle and display-status events, unchanged, to
 * subscribers of this object's two events. The constructor wires both device events once and
 * nothing here unwires them.
 */
using System;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    /// <summary>
    /// Passes Traveler angle and status updates to the install antenna popup while the elevation
    /// is moved.
    /// </summary>
    public class TravInstallAntennaViewModel
    {
        public event SendAnglesToView OnSendAnglesToView;
        public event SendStatusToView OnSendStatusToView;

        public Traveler traveler;

        public TravInstallAntennaViewModel()
        {
            // For any other device type, traveler stays null and neither view event is ever
            // raised.
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.Traveler)
            {
                return;
            }

            traveler = (Traveler)App.deviceManager.selectedDalvotraDevice;

            traveler.OnUpdateCurrentAngles += Traveler_OnUpdateCurrentAngles;
            traveler.OnUpdateStatus += Traveler_OnUpdateStatus;
        }

        private void Traveler_OnUpdateStatus(DisplayStatus status)
        {
            // With no view subscribed yet, the update is dropped rather than kept for later.
            OnSendStatusToView?.Invoke(status);
        }

        private void Traveler_OnUpdateCurrentAngles(CurrentAngles currentAngles)
        {
            OnSendAnglesToView?.Invoke(currentAngles);
        }
    }
}
