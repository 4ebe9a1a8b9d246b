using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dalvotra.Models.Scan;
using static Dalvotra.Models.Scan.ScanController;
using Dalvotra.Models.TowerData;
using Dalvotra.Models.Dalvotra.Device.SLMPro;
using Xamarin.Forms;

namespace Dalvotra.ViewModels
{
    /**
     * SPHomePageViewModel
     * 
     * View Model for Signal Page Home Page
     * 
     * 
     */ 
    public class SPHomePageViewModel
    {
        // Outgoing Updates

        public UpdatedScanProgress OnUpdatedScanProgress;
        /// <summary>
        /// Receives the count of known towers matched in the last scan.
        /// </summary>
        public UpdatedChannelCount OnUpdatedChannelCount;

        public ObservableCollection<Tower> localTowerData;

        // Update Delegates
        LocalTowerDataUpdated towerDataDelegate;
        UpdatedChannelSummaryData channelSummaryDelegate;

        // SLM Pro
        SLMPro slmPro;

        Dictionary<int, int> scannedChannelMap;
        Dictionary<int, Tower> towerMap;
        /// <summary>
        /// Channels to report are the keys; the value is always 1.
        /// </summary>
        Dictionary<int, int> channelFilterMap;

        int scanProgress;
        bool progressTimerActive;

        bool scanInProgress = false;

        public SPHomePageViewModel()
        {
            // Currently only supports SLM Pro. Return if this view model is used for another model
            if (App.deviceManager.selectedDalvotraDevice.Type != Dalvotra.Models.Dalvotra.Enums.DalvotraDevice.SLMPro)
                return;

            slmPro = (SLMPro)App.deviceManager.selectedDalvotraDevice;

            localTowerData = new ObservableCollection<Tower>();
            scannedChannelMap = new Dictionary<int, int>();
            towerMap = new Dictionary<int, Tower>();
            channelFilterMap = new Dictionary<int, int>();

        }

        public void Setup()
        {
            // Set initial values
            SetInitialValues();

            // Add Handlers
            SetupHandlers();

            // Attached on each Setup and removed in Teardown; calling Setup twice without Teardown
            // attaches the handler twice.
            SLMPro.OnUpdatedChannelSummaryData += ChannelSummaryDelegate;
        }

        public void PerformScan()
        {
            if (!scanInProgress)
            {
                // The flag is set after the empty check, so with no local towers yet a later
                // PerformScan tries again.
                if (App.towerDataManager.localTowerData.Count <= 0)
                {
                    Console.WriteLine("LOCAL TOWER DATA IS ZERO");
                    return;
                }
                scanInProgress = true;
                // Set local tower and channel filter data
                foreach (var t in App.towerDataManager.localTowerData)
                {
                    // Int32.Parse throws on a non-numeric RF channel. A duplicate RF channel keeps the
                    // last tower.
                    towerMap[Int32.Parse(t.rfchannel)] = t; // Build Tower hashmap for quick filtering of scanned channels
                    channelFilterMap[Int32.Parse(t.rfchannel)] = 1; // Build filter map of all known towers by channel
                }

                BeginChannelScan();
            }
        }

        public void Teardown()
        {
            progressTimerActive = false;

            App.towerDataManager.OnLocalTowerDataUpdated -= towerDataDelegate;
            SLMPro.OnUpdatedChannelSummaryData -= ChannelSummaryDelegate;
            slmPro.SetScanMode(ScanMode.Disabled);
        }

        void SetInitialValues()
        {

        }

        void SetupHandlers()
        {

        }

        // Handlers

        public void ChannelSummaryDelegate(List<ChannelDataEntry> summaryChannelUpdate)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Console.WriteLine("SPScanResultsViewModel: New Scan Summary Data");
                // A summary replaces the previous scan entirely; the channel map is cleared first.
                scanProgress = 0;
                scannedChannelMap.Clear();
                foreach (var channelData in summaryChannelUpdate)
                {
                    Console.WriteLine("SPScanResultsViewModel: Channel {0} Power {1}", channelData.channel, channelData.power);
                    scannedChannelMap[channelData.channel] = channelData.power;
                }

                ProcessChannelData();
            });
        }

        // Scan Logic

        // Start the firmware scan
        void BeginChannelScan()
        {

            slmPro.SetScanMode(ScanMode.ChannelSummary);
            // The mode is set first, then the filter of known tower channels.
            slmPro.SetChannelsToDetect(channelFilterMap);

        }

        // Process the firmware scan
        void ProcessChannelData()
        {
            Console.WriteLine("PROCESS CHANNEL DATA");
            localTowerData.Clear();

            OnUpdatedScanProgress?.Invoke(100);

            foreach (var channel in scannedChannelMap)
            {
                // Scanned channels with no known tower are ignored.
                if (towerMap.ContainsKey(channel.Key))
                {
                    // The Tower object is shared with App.towerDataManager.localTowerData, so its
                    // signal text changes there too.
                    towerMap[channel.Key].signal = string.Format("{0}", channel.Value);
                    localTowerData.Add(towerMap[channel.Key]);
                }
            }

            // One summary completes the scan; the device is stopped and a new scan is allowed.
            slmPro.SetScanMode(ScanMode.Disabled);
            scanInProgress = false;

            OnUpdatedChannelCount?.Invoke(localTowerData.Count);

        }

        // Logic

        void StartProgressTimer()
        {
            Device.StartTimer(TimeSpan.FromSeconds(0.25), () =>
            {
                if (progressTimerActive == false)
                    return false;

                scanProgress++;
                if (scanProgress > 100)
                {
                    scanProgress = 0;
                }

                // Unlike ProcessChannelData, this call has no null check and throws if no listener
                // is set.
                OnUpdatedScanProgress.Invoke(scanProgress);
                return (true);
            });
        }


    }
}
