/*
 * Drives a firmware update of the selected SmartWave device. CheckForUpdate fetches an update file
 * first; the first StartUpdate call then asks the device to enter OTA mode and waits for the
 * device manager to report it ready. When the reconnected device finishes setup, a bootloader is
 * built on the main thread with that file and OnReadyToStart is raised. A second StartUpdate call
 * then runs the bootloader in the background, and its progress is passed on through
 * OnUpdatedOTACompletion.
 */
using System;
using Dalvotra.Models.Bluetooth.Interfaces;
using Dalvotra.Models.OTA;
using Dalvotra.Models.Dalvotra;
using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Dalvotra.Models.Dalvotra.WDAL;
using static Dalvotra.Models.OTA.OTAFileManager;
using Dalvotra.Models.Dalvotra.Enums;
using Dalvotra.ViewModels;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Dalvotra.SmartWaveViewModels
{
    public class SWOTAViewModel
    {
        private OTAFileManager otaFileManager;
        private OTABootloader otaBootloader;
        private SmartWave smartWave;
        private bool setupComplete;

        private OTAFile otaUpdateFile;

        /// <summary>
        /// Set by the first StartUpdate call; every later call starts the bootloader instead of
        /// requesting OTA mode again.
        /// </summary>
        private bool otaInitiated;

        public event ReadyToStart OnReadyToStart;
        public event UpdatedOTACompletion OnUpdatedOTACompletion;

        public SWOTAViewModel()
        {
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.SmartWave)
            {
                return;
            }

            smartWave = (SmartWave)App.deviceManager.selectedDalvotraDevice;

            otaFileManager = new OTAFileManager();
        }

        public String FwVersion()
        {
            return smartWave.GetSoftwareRevision();
        }

        public void StartUpdate()
        {
            if (otaInitiated == false)
            {
                otaInitiated = true;
                Console.WriteLine("Prepare for OTA Update");
                // Subscribes before asking the device to enter OTA mode, so a ready notification
                // raised in response is caught.
                App.deviceManager.OnDeviceReadyForUpdate += DeviceManager_OnDeviceReadyForUpdate; ;
                smartWave.InitiatOtaMode();
            }
            else
            {
                // The bootloader is only created in the setup-complete handler, so this branch
                // needs OnReadyToStart to have been raised first; it runs off the calling thread.
                Task.Run(() => {
                    otaBootloader.StartBootloader();
                });
            }
        }

        public void forceDisconnect()
        {
            smartWave.Disconnect();
        }

        /// <summary>
        /// Keeps the file and reports true when the file manager returns one, and reports false
        /// when it returns none; the kept file is what the bootloader is later built with.
        /// </summary>
        public void CheckForUpdate(OTACheckReturned onCheckFinished)
        {
            otaFileManager.GetOtaFile((file) =>
            {
                if (!file.HasValue)
                {
                    onCheckFinished(false);
                    return;
                }
                else
                {
                    otaUpdateFile = file.Value;
                    onCheckFinished(true);
                }
            });

        }

        /// <summary>
        /// The device that reconnects for the update replaces the stored reference, and building
        /// the bootloader waits for that device's setup to complete.
        /// </summary>
        private void DeviceManager_OnDeviceReadyForUpdate(IDalvotraDevice device)
        {
            Console.WriteLine("Device ready for update");
            if (device.Type == Models.Dalvotra.Enums.DalvotraDevice.SmartWave)
            {
                Console.WriteLine("SPAboutViewModel: SLMPro reconnected");
                this.smartWave = (SmartWave)device;

                smartWave.OnSetupComplete += () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Console.WriteLine("SPAboutViewModel: Setup complete");
                        this.otaBootloader = new OTABootloader(this.otaUpdateFile, smartWave);
                        this.otaBootloader.OnOtaStatusUpdated += OtaBootloader_OnOtaStatusUpdated;
                        OnReadyToStart?.Invoke();
                    });
                };
            } else
            {
                Console.WriteLine("SPAboutViewModel: Wrong device type");
            }
        }

        /// <summary>
        /// Passes bootloader progress, as a percentage, straight on to listeners.
        /// </summary>
        void OtaBootloader_OnOtaStatusUpdated(int percentComplete)
        {
            OnUpdatedOTACompletion?.Invoke(percentComplete);
        }


    }
}
