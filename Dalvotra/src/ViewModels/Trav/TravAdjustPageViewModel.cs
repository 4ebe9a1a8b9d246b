/*
 * Relays a Traveler device's angle and status updates to the adjust page through its own events,
 * and passes motor moves and stow requests straight to the device. The constructor subscribes only
 * when the selected device is a Traveler; otherwise traveler stays null.
 */
using System;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    public class TravAdjustPageViewModel
    {
        public delegate void SendAnglesToView(CurrentAngles angles);
        public event SendAnglesToView OnSendAnglesToView;
        public delegate void SendStatusToView(DisplayStatus status);
        public event SendStatusToView OnSendStatusToView;

        public Traveler traveler;

        public TravAdjustPageViewModel()
        {
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.Traveler)
            {
                return;
            }

            traveler = (Traveler)App.deviceManager.selectedDalvotraDevice;

            // Updates flow from construction onward, and each one is passed to the view unchanged.
            traveler.OnUpdateCurrentAngles += Traveler_OnUpdateCurrentAngles;
            traveler.OnUpdateStatus += Traveler_OnUpdateStatus;
        }

        private void Traveler_OnUpdateStatus(DisplayStatus status)
        {
            System.Console.WriteLine("Status recieved at ViewModel");
            OnSendStatusToView?.Invoke(status);

        }

        public void MoveMotor(MotorMovement movement, Motor motor, double degrees)
        {
            // Direction, motor and degrees go to the device unchanged; this layer checks no range.
            this.traveler.moveMotorCommand(movement, motor, degrees);
        }

        public void StartStow() {
            this.traveler.StartStow();
        }

        private void Traveler_OnUpdateCurrentAngles(CurrentAngles currentAngles)
        {
            System.Console.WriteLine("Angles recieved at ViewModel");
            OnSendAnglesToView?.Invoke(currentAngles);
        }
    }
}
