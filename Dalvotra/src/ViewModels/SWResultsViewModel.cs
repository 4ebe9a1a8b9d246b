/*
 * Runs SmartWave channel-summary scans for the tower data manager's towers, keyed by each tower's
 * channel field, and passes boost on and off requests and boost status through to the device.
 * Setup attaches the tower-update handler, fills the tower map and detect filter and starts a
 * quarter-second progress timer, but scanning starts and stops only through BeginChannelScan and
 * StopChannelScan. Each summary is moved to the main thread, stored as channel to power and merged
 * into the towers' signal strings. Teardown stops the timer, detaches both handlers and disables
 * scanning.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Dalvotra.Models.TowerData;
using Dalvotra.Models.Scan;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Dalvotra.ViewModels
{
    public class SWResultsViewModel
    {
        public bool boostEnabled = false;
        public UpdatedScanProgress OnUpdatedScanProgress;
        public UpdatedChannelCount OnUpdatedChannelCount;
        public ObservableCollection<Tower> localTowerData;
        public UpdatedChannelsToScan OnUpdatedChannelsToScan;

        LocalTowerDataUpdated towerDataDelegate;
        UpdatedChannelSummaryData channelSummaryDelegate;

        SmartWave smartWave;

        Dictionary<int, int> scannedChannelMap;
        Dictionary<int, Tower> towerMap;
        /// <summary>
        /// Channels to detect, each mapped to 1; BeginChannelScan and every tower update send this
        /// map to the device.
        /// </summary>
        Dictionary<int, int> channelFilterMap;

        int scanProgress;
        bool progressTimerActive;

        public ObservableCollection<Tower> fullLocalTowerData;
        public List<int> channelsToScan;

        public SWResultsViewModel()
        {
            // For any other device the constructor returns here and every field below stays null.
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.SmartWave)
            {
                return;
            }
            channelsToScan = new List<int>();
            smartWave = (SmartWave)App.deviceManager.selectedDalvotraDevice;
            
            localTowerData = new ObservableCollection<Tower>();
            scannedChannelMap = new Dictionary<int, int>();
            towerMap = new Dictionary<int, Tower>();
            channelFilterMap = new Dictionary<int, int>();
            // Static event on SmartWave; this constructor is the one place that attaches the
            // summary handler, and Teardown removes it.
            SmartWave.OnUpdatedChannelSummaryData += ChannelSummaryDelegate;
            fullLocalTowerData = new ObservableCollection<Tower>();
        }

        public void enableBoost()
        {
            this.smartWave.EnableBoost();
        }
        public void disableBoost()
        {
            this.smartWave.DisableBoost();
        }

        /// <summary>
        /// Reads the device's own boost flag, not the boostEnabled field of this class.
        /// </summary>
        public bool getBoostStatus()
        {
            return this.smartWave.boostEnabled;
        }

        /// <summary>
        /// Builds the map and filter but does not start scanning; the page calls BeginChannelScan
        /// for that.
        /// </summary>
        public void Setup()
        {
            SetupHandlers();
            SetInitialValues();
            progressTimerActive = true;
            StartProgressTimer();
        }

        public void Teardown()
        {
            
            progressTimerActive = false;
            App.towerDataManager.OnLocalTowerDataUpdated -= towerDataDelegate;
            SmartWave.OnUpdatedChannelSummaryData -= ChannelSummaryDelegate;
            smartWave.SetScanMode(ScanController.ScanMode.Disabled);
        }

        /*
         * Get most recent tower data and scan for it
         */
        void SetInitialValues()
        {
            System.Console.WriteLine(String.Format("Get initial tower data at scan results page: {0}", App.towerDataManager.initialLocalTowerData.Count));
            // With no local towers the filter stays empty until a tower update adds channels.
            if (App.towerDataManager.localTowerData.Count > 0)
            {
                foreach (Tower tower in App.towerDataManager.localTowerData)
                {
                    // int.Parse throws on a non-integer channel; towers sharing a channel leave
                    // only the last one in the map.
                    towerMap[int.Parse(tower.channel)] = tower;
                    channelFilterMap[int.Parse(tower.channel)] = 1;
                }
                List<int> channels = new List<int>();
                foreach(KeyValuePair<int, int> pair in channelFilterMap)
                {
                    channels.Add(pair.Key);
                }
                this.channelsToScan = channels;
                OnUpdatedChannelsToScan?.Invoke(channels);
                System.Console.WriteLine(String.Format("Set channels to detect {0}", channelFilterMap));
                smartWave.SetChannelsToDetect(channelFilterMap);
            }
        }

        void SetupHandlers()
        {
            // Setup runs on every appearance, so the handler of the last one is removed first.
            App.towerDataManager.OnLocalTowerDataUpdated -= towerDataDelegate;
            // Rebuilds towerMap from the new list but only adds to channelFilterMap, so earlier
            // channels stay in the filter.
            towerDataDelegate = delegate (ObservableCollection<Tower> localTowers)
            {
                towerMap.Clear();
                foreach(Tower tower in localTowers)
                {
                    towerMap[int.Parse(tower.channel)] = tower;
                    channelFilterMap[int.Parse(tower.channel)] = 1;
                }
                // BeginChannelScan sends this same map, so a scan started later also uses the
                // grown filter.
                smartWave.SetChannelsToDetect(channelFilterMap);
                List<int> channels = new List<int>();
                foreach (KeyValuePair<int, int> pair in channelFilterMap)
                {
                    channels.Add(pair.Key);
                }
                OnUpdatedChannelsToScan?.Invoke(channels);
            };
            App.towerDataManager.OnLocalTowerDataUpdated += towerDataDelegate;

        }

        public void ChannelSummaryDelegate(List<ScanController.ChannelDataEntry> summaryChannelUpdate)
        {   
            Console.WriteLine("CHANNEL SUMMARY DATA AT SPSCANRESULTSVIEW MODEL");
            // Map and collection updates run on the main thread, as does the timer callback.
            Device.BeginInvokeOnMainThread(() =>
            {
                System.Console.WriteLine("SResultsViewModel: New Scan Summary Data");
                scanProgress = 0;
                // The view sees 0 and then, from ProcessChannelData, 100 for each summary.
                OnUpdatedScanProgress?.Invoke(scanProgress);
                scannedChannelMap.Clear();
                foreach (ScanController.ChannelDataEntry entry in summaryChannelUpdate)
                {
                    System.Console.WriteLine("SPScanResultsViewModel: Channel {0} Power {1}", entry.channel, entry.power);
                    scannedChannelMap[entry.channel] = entry.power;
                }
                ProcessChannelData();
            });
        }

        /// <summary>
        /// Sets summary mode first, then sends the filter built by SetInitialValues and tower
        /// updates.
        /// </summary>
        public void BeginChannelScan()
        {
            smartWave.SetScanMode(ScanController.ScanMode.ChannelSummary);
            smartWave.SetChannelsToDetect(channelFilterMap);
        }

        public void StopChannelScan() { 
            smartWave.SetScanMode(ScanController.ScanMode.Disabled);
        }

        /// <summary>
        /// Example: towers on channels 12 and 15 with a summary {12: 61} list tower 12 at signal
        /// "61", leave tower 15 at "0" in fullLocalTowerData only, and report a count of 1.
        /// </summary>
        void ProcessChannelData()
        {
            localTowerData.Clear();
            fullLocalTowerData.Clear();
            OnUpdatedScanProgress?.Invoke(100);

            foreach (KeyValuePair<int, Tower> pair in towerMap)
            {
                pair.Value.signal = "0";
            }

            foreach (KeyValuePair<int, int> pair in scannedChannelMap)
            {
                if (towerMap.ContainsKey(pair.Key))
                {
                    System.Console.WriteLine(String.Format("Signal at results view model {0}", pair.Value));
                    towerMap[pair.Key].signal = String.Format("{0}", pair.Value);
                    localTowerData.Add(towerMap[pair.Key]);
                }
            }

            foreach (KeyValuePair<int, Tower> pair in towerMap)
            {
                this.fullLocalTowerData.Add(pair.Value);
            }

            // With no matched tower nothing is reported, so the view keeps its previous count.
            if (localTowerData.Count > 0)
            {
                OnUpdatedChannelCount?.Invoke(localTowerData.Count);
            }
        }

        void StartProgressTimer()
        {
            // Reports every quarter second, climbing from 0 to 100 and wrapping to 0, until a
            // summary resets it or Teardown clears the flag.
            Device.StartTimer(TimeSpan.FromSeconds(0.25), () =>
            {
                if (!progressTimerActive)
                {
                    return false;
                }
                scanProgress++;
                if (scanProgress > 100)
                {
                    scanProgress = 0;
                }
                OnUpdatedScanProgress?.Invoke(scanProgress);
                return true;
            });
        }
    }
}
