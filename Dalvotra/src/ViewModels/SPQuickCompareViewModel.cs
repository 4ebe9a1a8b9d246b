using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Models.QuickCompare;
using Dalvotra.Models.Scan;
using static Dalvotra.Models.Scan.ScanController;
using Dalvotra.Models.TowerData;
using Dalvotra.Models.Dalvotra.Device.SLMPro;
using Xamarin.Forms;

namespace Dalvotra.ViewModels
{
    /// <summary>
    /// Collects channel scan results per location and builds one summary row for each location.
    /// </summary>
    public class SPQuickCompareViewModel
    {
        public FinishedScan OnFinishedScan;

        public ObservableCollection<Tower> localTowerData;
        public ObservableCollection<QuickCompareLocationData> summaryData = new ObservableCollection<QuickCompareLocationData>();

        // SLM Pro
        SLMPro slmPro;

        Dictionary<int, int> scannedChannelMap;
        Dictionary<int, Tower> towerMap;
        Dictionary<int, int> channelFilterMap;

        int scanProgress;

        int currentLocationIndex;

        Dictionary<string, QuickCompareResult> quickCompareResults = new Dictionary<string, QuickCompareResult>();

        public SPQuickCompareViewModel()
        {
            // Currently only supports SLM Pro. Return if this view model is used for another model
            if (App.deviceManager.selectedDalvotraDevice.Type != Dalvotra.Models.Dalvotra.Enums.DalvotraDevice.SLMPro)
                return;

            // Advanced each time a result with no name is stored under a generated name.
            currentLocationIndex = 0;
            slmPro = (SLMPro)App.deviceManager.selectedDalvotraDevice;
            localTowerData = new ObservableCollection<Tower>();
            scannedChannelMap = new Dictionary<int, int>();
            towerMap = new Dictionary<int, Tower>();
            channelFilterMap = new Dictionary<int, int>();


            // Set initial values
            SetInitialValues();

            // Add Handlers
            SetupHandlers();
        }

        public void Add(QuickCompareResult quickCompareResult)
        {
            Console.WriteLine("Add new location " + quickCompareResult.location);
            // Equal to null is a hack to handle null location pass in
            if (quickCompareResult.location == "" || quickCompareResult.location == null)
            {
                // A null or empty location is stored under a generated "Location{n}" name.
                quickCompareResults[string.Format("Location{0}", currentLocationIndex++)] = quickCompareResult;
            }
            else
            {
                // A location name that already exists replaces its earlier result.
                quickCompareResults[quickCompareResult.location] = quickCompareResult;
            }

            ProcessSummaryData();
        }

        void ProcessSummaryData()
        {
            summaryData.Clear();

            // For each location, add all channels
            foreach (var location in quickCompareResults)
            {
                var channelCarouselData = new ObservableCollection<ChannelCarouselItem>();
                foreach (var tower in location.Value.towers)
                {
                    channelCarouselData.Add(new ChannelCarouselItem { source = tower.networkImage });
                }

                summaryData.Add(new QuickCompareLocationData
                {
                    LocationDetails = String.Format("Location: {0}, {1} Channels", location.Value.location, location.Value.towers.Count),
                    Images = channelCarouselData
                });
            }
        }

        /// <summary>
        /// Removes the stored result, also one stored under a generated name, and rebuilds summaryData.
        /// </summary>
        public void Remove(QuickCompareResult quickCompareResult)
        {
            string key = quickCompareResult.location;
            foreach (var entry in quickCompareResults)
            {
                if (entry.Value.Equals(quickCompareResult))
                {
                    key = entry.Key;
                    break;
                }
            }
            if (key != null)
                quickCompareResults.Remove(key);
            ProcessSummaryData();
        }

        void SetInitialValues()
        {
            // Set local tower and channel filter data
            if (App.towerDataManager.localTowerData.Count <= 0)
                return;

            foreach (var t in App.towerDataManager.localTowerData)
            {
                towerMap[Int32.Parse(t.rfchannel)] = t; // Build Tower hashmap for quick filtering of scanned channels
                channelFilterMap[Int32.Parse(t.rfchannel)] = 1; // Build filter map of all known towers by channel
            }
        }

        void SetupHandlers()
        {
            // The lambda cannot be detached, so the tower manager keeps this view model alive.
            // Towers are only added to the maps, never removed.
            App.towerDataManager.OnLocalTowerDataUpdated += (ObservableCollection<Tower> localTowers) =>
            {
                foreach (var t in localTowers)
                {
                    towerMap[Int32.Parse(t.rfchannel)] = t; // Build Tower hashmap for quick filtering of scanned channels
                    channelFilterMap[Int32.Parse(t.rfchannel)] = 1; // Build filter map of all known towers by channel
                }
                slmPro.SetChannelsToDetect(channelFilterMap);
            };
        }

        

        // Scan Logic

        // Start the firmware scan
        public void BeginChannelScan()
        {

            if (slmPro != null)
            {
                // The handler is detached before it is attached, so it is registered only once.
                SLMPro.OnUpdatedChannelSummaryData -= HandleChannelSummaryData;
                SLMPro.OnUpdatedChannelSummaryData += HandleChannelSummaryData;

                slmPro.SetScanMode(ScanMode.ChannelSummary);
                slmPro.SetChannelsToDetect(channelFilterMap);
                
            }
        }

        void HandleChannelSummaryData(List<ChannelDataEntry> summaryChannelUpdate)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Console.WriteLine("SPScanResultsViewModel: New Scan Summary Data");
                scannedChannelMap.Clear();
                foreach (var channelData in summaryChannelUpdate)
                {
                    Console.WriteLine("SPScanResultsViewModel: Channel {0} Power {1}", channelData.channel, channelData.power);
                    scannedChannelMap[channelData.channel] = channelData.power;
                }

                ProcessChannelData();
            });
        }

        // Process the firmware scan
        void ProcessChannelData()
        {
            localTowerData.Clear();
            // The separate list goes to OnFinishedScan, so later clears of localTowerData do not
            // empty the reported result.
            var localFilteredTowers = new List<Tower>();

            foreach (var channel in scannedChannelMap)
            {
                if (towerMap.ContainsKey(channel.Key))
                {
                    towerMap[channel.Key].signal = string.Format("{0}", channel.Value);
                    localTowerData.Add(towerMap[channel.Key]);
                    localFilteredTowers.Add(towerMap[channel.Key]);
                }
            }

            // Stops the device after the first summary, so each scan yields one result.
            slmPro.SetScanMode(ScanMode.Disabled);
            OnFinishedScan?.Invoke(localFilteredTowers);
        }

        void StartProgressTimer()
        {
            Device.StartTimer(TimeSpan.FromSeconds(0.25), () =>
            {
                scanProgress++;
                if (scanProgress > 100)
                {
                    scanProgress = 0;
                }
                return (true);
            });
        }
    }
}
