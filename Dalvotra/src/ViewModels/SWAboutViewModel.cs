/*
 * Binds an about page to the selected device, keeping a typed SmartWave reference only when that
 * device is a SmartWave and leaving it null otherwise.
 */
using System;

using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Dalvotra.Models.Dalvotra.Enums;

namespace Dalvotra.ViewModels
{
    public class SWAboutViewModel
    {
        SmartWave smartWave;
        public event ReadyToStart OnReadyToStart;
        public event UpdatedOTACompletion OnUpdatedOTACompletion;



        public SWAboutViewModel()
        {
            if (App.deviceManager.selectedDalvotraDevice.Type != DalvotraDevice.SmartWave)
            {
                return;
            }
            smartWave = (SmartWave)App.deviceManager.selectedDalvotraDevice;

        }
    }
}
