/*
 * Relays a Traveler device's angle and status updates to the elevation calibration page and passes
 * calibration requests and confirmations to the device. The constructor subscribes only when the
 * selected device is a Traveler; otherwise traveler stays null.
 */
using System;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    public class TravElCalViewModel
    {
        public delegate void SendAnglesToView(CurrentAngles angles);
        public event SendAnglesToView OnSendAnglesToView;

        public delegate void SendStatusToView(DisplayStatus status);
        public event SendStatusToView OnSendStatusToView;

        public Traveler traveler;

        public TravElCalViewModel()
        {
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
            OnSendStatusToView?.Invoke(status);
        }

        private void Traveler_OnUpdateCurrentAngles(CurrentAngles currentAngles)
        {
            OnSendAnglesToView?.Invoke(currentAngles);
        }

        /// <summary>
        /// Both calibration calls go straight to the device and return nothing; this view model
        /// reports back to the page only through the status and angle events.
        /// </summary>
        public void CalibrateElevation() {
            traveler.RequestElevationCalibration();
        }

        public void ConfirmCalibration() {
            traveler.ConfirmElevationCalibration();
        }
    }
}
