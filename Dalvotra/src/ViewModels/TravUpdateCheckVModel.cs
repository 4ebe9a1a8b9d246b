/*
 * Keeps a typed Traveler reference for an update-check page, set only when the selected device is
 * a Traveler and null otherwise.
 */
using System;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels
{
    public class TravUpdateCheckVModel
    {
        public Traveler traveler;

        public TravUpdateCheckVModel()
        {
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.Traveler)
            {
                return;
            }

            traveler = (Traveler)App.deviceManager.selectedDalvotraDevice;
        }
    }
}
