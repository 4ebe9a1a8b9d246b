/*
 * Relays a Traveler device's IDU status string to the change-antenna page. The handler is attached
 * only when the selected device is a Traveler; otherwise traveler stays null and no status is
 * relayed.
 */
using System;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    public class TravChangeAntennaViewModel
    {
        public delegate void SendIDUStatusToView(string iduStatus);
        public event SendIDUStatusToView OnSendIDUStatusToView;

        public Traveler traveler;

        public TravChangeAntennaViewModel()
        {
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.Traveler)
            {
                return;
            }

            traveler = (Traveler)App.deviceManager.selectedDalvotraDevice;

            // The status string reaches the view unchanged through OnSendIDUStatusToView.
            traveler.OnUpdateIDUStatus += Traveler_OnUpdateIDUStatus;
          
        }

        private void Traveler_OnUpdateIDUStatus(string iduStatus)
        {
            System.Console.WriteLine("IDU Status recieved at ViewModel");
            OnSendIDUStatusToView?.Invoke(iduStatus);
        }
    }
}
