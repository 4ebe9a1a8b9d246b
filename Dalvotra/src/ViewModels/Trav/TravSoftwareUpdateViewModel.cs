using System;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    /// <summary>
    /// Drives a Traveler firmware update: it starts or cancels the update on the device and passes
    /// IDU and ODU progress, IDU status and setup completion to the view.
    /// </summary>
    public class TravSoftwareUpdateViewModel
    {
        public event FirmwareUpdateProgresss OnIDUFirmwareDownloadProgressChangedd;
        public event FirmwareDownloadProgress OnODUFirmwareDownloadProgessChanged;
        public event SendIDUStatusToView OnSendIDUStatusToView;
        public event SetupComplete OnSetupComplete;

        public Traveler traveler;

        /// <summary>
        /// Cleared by runSetup and set once the device reports that setup has finished.
        /// </summary>
        public bool setupCompleted { get; private set; }

        public TravSoftwareUpdateViewModel()
        {
            open();
        }

        /// <summary>
        /// Takes the currently selected Traveler and attaches the device handlers. After a
        /// reconnection the selected device is a new object, so the handlers move to it. For any
        /// other device the traveler field stays null and nothing is attached.
        /// </summary>
        public void open()
        {
            close();

            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.Traveler)
            {
                return;
            }

            traveler = (Traveler)App.deviceManager.selectedDalvotraDevice;

            traveler.OnFirmwareIDUUpdateProgressChanged += Traveler_OnFirmwareIDUUpdateProgressChanged;
            traveler.OnFirmwareODUUpdateProgessChanged += Traveler_OnFirmwareODUUpdateProgessChanged;
            traveler.OnUpdateIDUStatus += Traveler_OnUpdateIDUStatus;
        }

        /// <summary>
        /// Detaches the device handlers, so no events reach the view until open is called again.
        /// </summary>
        public void close()
        {
            if (traveler == null)
            {
                return;
            }

            traveler.OnFirmwareIDUUpdateProgressChanged -= Traveler_OnFirmwareIDUUpdateProgressChanged;
            traveler.OnFirmwareODUUpdateProgessChanged -= Traveler_OnFirmwareODUUpdateProgessChanged;
            traveler.OnUpdateIDUStatus -= Traveler_OnUpdateIDUStatus;
        }

        public bool isUpdateAvailable()
        {
            return traveler.isFirmwareUpdateAvailable() || traveler.isODUFirmwareUpdateAvailable();
        }

        /// <summary>
        /// Waits for the device to finish its setup. If it already has, OnSetupComplete is raised
        /// at once.
        /// </summary>
        public void runSetup()
        {
            setupCompleted = false;
            traveler.OnSetupCompleted(Traveler_OnSetupCompleted);
        }

        public void startFirmwareUpdate(Views.TravUpdateConfigurePage.Update update)
        {
            switch (update)
            {
                case Views.TravUpdateConfigurePage.Update.IDU:
                    traveler.confirmIDUUpdate();
                    break;
                case Views.TravUpdateConfigurePage.Update.ODU:
                    traveler.confirmODUUpdate();
                    break;
                case Views.TravUpdateConfigurePage.Update.ALL:
                    traveler.confirmUpdateAll();
                    break;
            }
        }

        public void cancelUpdate()
        {
            traveler.cancelFirmwareUpgrade();
        }

        private bool Traveler_OnSetupCompleted()
        {
            System.Console.WriteLine("Setup complete recieved at ViewModel");
            setupCompleted = true;
            OnSetupComplete?.Invoke();
            return true;
        }

        private void Traveler_OnFirmwareIDUUpdateProgressChanged(int percentComplete, FirmwareImageState imageState, OTAState oTAState)
        {
            OnIDUFirmwareDownloadProgressChangedd?.Invoke(percentComplete, imageState, oTAState);
        }

        private void Traveler_OnFirmwareODUUpdateProgessChanged(int percentComplete)
        {
            OnODUFirmwareDownloadProgessChanged?.Invoke(percentComplete);
        }

        private void Traveler_OnUpdateIDUStatus(string iduStatus)
        {
            OnSendIDUStatusToView?.Invoke(iduStatus);
        }
    }
}
