/*
 * Runs a channel-summary scan on an SLMPro meter for the tower data manager's towers, keyed by
 * each tower's channel field. Setup attaches a tower-update handler, builds the tower map and
 * detect filter from the current list, starts a progress timer and switches the meter to summary
 * mode. Each summary from the meter is moved to the main thread, stored as channel to power and
 * merged into the towers' signal strings. Teardown stops the timer, detaches both handlers and
 * disables scanning.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Dalvotra.Models.Dalvotra.Device.SLMPro;
using Dalvotra.Models.TowerData;
using Dalvotra.Models.Scan;
using Xamarin.Forms;

namespace Dalvotra.ViewModels
{
    public class SWFineTuneViewModel
    {
        public UpdatedScanProgress OnUpdatedScanProgress;
        public UpdatedChannelCount OnUpdatedChannelCount;
        public ObservableCollection<Tower> localTowerData;
        public UpdatedChannelsToScan OnUpdatedChannelsToScan;

        LocalTowerDataUpdated towerDataDelegate;
        UpdatedChannelSummaryData channelSummaryDelegate;

        SLMPro slmPro;

        Dictionary<int, int> scannedChannelMap;
        Dictionary<int, Tower> towerMap;
        /// <summary>
        /// Channels to detect, each mapped to 1, keyed by each tower's channel field.
        /// </summary>
        Dictionary<int, int> channelFilterMap;

        int scanProgress;
        bool progressTimerActive;

        public ObservableCollection<Tower> fullLocalTowerData;
        public List<int> channelsToScan;

        public SWFineTuneViewModel()
        {
            // These maps and localTowerData exist for every device; slmPro, channelsToScan and
            // fullLocalTowerData are set only below, for an SLMPro.
            localTowerData = new ObservableCollection<Tower>();
            scannedChannelMap = new Dictionary<int, int>();
            towerMap = new Dictionary<int, Tower>();
            channelFilterMap = new Dictionary<int, int>();


            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.SLMPro) {
                return;
            }

            channelsToScan = new List<int>();
            slmPro = (SLMPro)App.deviceManager.selectedDalvotraDevice;
            // Static event on SLMPro; this constructor is the one place that attaches the summary
            // handler, and Teardown removes it.
            SLMPro.OnUpdatedChannelSummaryData += ChannelSummaryDelegate;
            fullLocalTowerData = new ObservableCollection<Tower>();
        }

        public void Setup()
        {
            // The filter is built before BeginChannelScan sends it along with the summary mode.
            SetupHandlers();
            SetInitialValues();
            progressTimerActive = true;
            StartProgressTimer();
            BeginChannelScan();
        }

        public void Teardown()
        {
            // The timer stops on its next tick.
            progressTimerActive = false;
            App.towerDataManager.OnLocalTowerDataUpdated -= towerDataDelegate;
            SLMPro.OnUpdatedChannelSummaryData -= ChannelSummaryDelegate;
            slmPro.SetScanMode(ScanController.ScanMode.Disabled);
        }

        /*
         * Get most recent tower data and scan for it
         */
        void SetInitialValues()
        {
            System.Console.WriteLine(String.Format("Get initial tower data at scan results page: {0}", App.towerDataManager.initialLocalTowerData.Count));
            // With no local towers the filter stays empty when the scan begins.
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
                foreach (KeyValuePair<int, int> pair in channelFilterMap)
                {
                    channels.Add(pair.Key);
                }
                this.channelsToScan = channels;
                OnUpdatedChannelsToScan?.Invoke(channels);
                System.Console.WriteLine(String.Format("Set channels to detect {0}", channelFilterMap));
                slmPro.SetChannelsToDetect(channelFilterMap);
            }
        }

        void SetupHandlers()
        {
            // Rebuilds towerMap from the new list; channelFilterMap is only added to, so earlier
            // channels remain in the filter.
            towerDataDelegate = delegate (ObservableCollection<Tower> localTowers)
            {
                towerMap.Clear();
                foreach (Tower tower in localTowers)
                {
                    towerMap[int.Parse(tower.channel)] = tower;
                    channelFilterMap[int.Parse(tower.channel)] = 1;
                }
                slmPro.SetChannelsToDetect(channelFilterMap);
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
                System.Console.WriteLine("SPScanResultsViewModel: New Scan Summary Data");
                // Progress goes to 0 with no report here; ProcessChannelData then reports 100.
                scanProgress = 0;
                scannedChannelMap.Clear();
                foreach (ScanController.ChannelDataEntry entry in summaryChannelUpdate)
                {
                    System.Console.WriteLine("SPScanResultsViewModel: Channel {0} Power {1}", entry.channel, entry.power);
                    // A repeated channel keeps its last power.
                    scannedChannelMap[entry.channel] = entry.power;
                }
                ProcessChannelData();
            });
        }

        void BeginChannelScan()
        {
            slmPro.SetScanMode(ScanController.ScanMode.ChannelSummary);
            slmPro.SetChannelsToDetect(channelFilterMap);
        }

        /// <summary>
        /// Example: towers on channels 3 and 6 with a summary {3: 52, 9: 20} list tower 3 at signal
        /// "52", set tower 6 to "0", ignore channel 9 and report a count of 1.
        /// </summary>
        void ProcessChannelData()
        {
            localTowerData.Clear();
            fullLocalTowerData.Clear();
            OnUpdatedScanProgress?.Invoke(100);

            foreach (KeyValuePair<int, Tower> pair in towerMap)
            {
                // Reset first so towers missing from this summary show "0" rather than an old
                // reading.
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

            // Count of matched towers, reported even when zero.
            OnUpdatedChannelCount?.Invoke(localTowerData.Count);
        }

        void StartProgressTimer()
        {
            // Advances scanProgress every quarter second, wrapping past 100 to 0, but reports
            // nothing; the view sees progress only through the 100 sent with each summary.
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
                return true;
            });
        }
    }
}
