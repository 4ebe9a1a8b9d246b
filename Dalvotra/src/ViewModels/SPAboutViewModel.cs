/*
 * Runs an over-the-air firmware update of an SLMPro in stages. CheckForUpdate asks OTAFileManager
 * for a file and keeps it if one is found. The first StartUpdate call subscribes to the manager's
 * ready-for-update event and puts the device into OTA mode. When the device reports ready, the
 * handler waits for its setup to complete, builds an OTABootloader with the stored file, forwards
 * its progress and raises OnReadyToStart. A later StartUpdate call runs the bootloader, so a file
 * must have been found and OnReadyToStart must have fired before that call.
 */
using System;
using System.Threading.Tasks;
using Dalvotra.Models.Bluetooth.Interfaces;
using Dalvotra.Models.OTA;
using Dalvotra.Models.Dalvotra.Device.SLMPro;

namespace Dalvotra.ViewModels
{
    public class SPAboutViewModel
    {
        public event ReadyToStart OnReadyToStart;
        public event UpdatedOTACompletion OnUpdatedOTACompletion;
        OTAFileManager otaFileManager;
        OTABootloader otaBootloader;
        SLMPro slmPro;

        bool setupComplete;
        OTAFileManager.OTAFile otaUpdateFile;
        /// <summary>
        /// The first StartUpdate call only prepares the device; every later call starts the
        /// bootloader.
        /// </summary>
        bool otaInitiated;
        
        public SPAboutViewModel()
        {
            if (App.deviceManager.selectedDalvotraDevice.Type == Models.Dalvotra.Enums.DalvotraDevice.SLMPro)
            {
                slmPro = (SLMPro)App.deviceManager.selectedDalvotraDevice;
                otaFileManager = new OTAFileManager();
            }
        }
 
        public void StartUpdate()
        {
            if(otaInitiated == false)
            {
                otaInitiated = true;
                Console.WriteLine("Prepare for OTA Update");
                
                App.deviceManager.OnDeviceReadyForUpdate += DeviceManager_OnDeviceReadyForUpdate;
                slmPro.InitiatOtaMode();
                return;
            }
            

            // The bootloader runs on a background task; its progress comes back as percentages
            // through OnUpdatedOTACompletion.
            Task.Run(() =>
            {
                otaBootloader.StartBootloader();

            });

            //Initiate an actual OTA update
        }

        public void CheckForUpdate(OTACheckReturned onCheckFinished)
        {
            // A null file means no update is available and the callback gets false; otherwise the
            // file is stored for the bootloader before the callback gets true.
            otaFileManager.GetOtaFile((OTAFileManager.OTAFile? file) =>
            {
                //Are there any updates available?
                if(file == null)
                {
                    //No File
                    onCheckFinished.Invoke(false);
                    //Send callback with info
                    return;
                }
                //There is a new version so store in memory 
                otaUpdateFile = (OTAFileManager.OTAFile) file;
                onCheckFinished.Invoke(true);
            });
        }

        void DeviceManager_OnDeviceReadyForUpdate(IDalvotraDevice device)
        {
            Console.WriteLine("Device ready for update");
            if (device.Type == Models.Dalvotra.Enums.DalvotraDevice.SLMPro)
            {
                Console.WriteLine("SPAboutViewModel: SLMPro reconnected");
                // The reported device replaces the instance captured in the constructor, and the
                // bootloader is built against this new one.
                slmPro = (SLMPro)device;
                slmPro.OnSetupComplete += () => 
                {
                    Console.WriteLine("SPAboutViewModel: Setup complete");
                    otaBootloader = new OTABootloader(otaUpdateFile, slmPro);
                    otaBootloader.OnOtaStatusUpdated += OtaBootloader_OnOtaStatusUpdated;
                    OnReadyToStart?.Invoke();
                };
            }
            else
            {

                Console.WriteLine("SPAboutViewModel: Wrong device type");
            }

        }

        void OtaBootloader_OnOtaStatusUpdated(int percentComplete)
        {
            OnUpdatedOTACompletion?.Invoke(percentComplete);
        }
    }
}
