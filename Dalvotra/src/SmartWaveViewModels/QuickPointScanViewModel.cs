/*
 * Turns SmartWave channel-summary scans into tower signal readings for display. On construction it
 * loads the known towers, subscribes to the device's static boost and channel-summary events, and
 * starts a channel-summary scan over channels 2 to 36. Each summary is handled on the main thread:
 * towers are reloaded, scanned power is matched to each tower's RF channel, and signal-strength
 * buckets are counted and raised. The tower list is then sorted by virtual channel and rebuilt in
 * place. A cached copy of an earlier full result can be shown instead of new data, depending on
 * the flag set by UseChachedData and UsedNewData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Dalvotra.Models.Scan;
using Xamarin.Forms;
using Dalvotra.Models.Dalvotra.Device.SmartWave;
using static Dalvotra.Models.Scan.ScanController;
using Dalvotra.Models.TowerData;


namespace Dalvotra.SmartWaveViewModels
{
    public class QuickPointScanViewModel
    {
        public UpdatedChannelBuckets OnUpdatedChannelBuckets;

        public UpdatedTowersPins OnUpdatedTowerPins;

        /// <summary>
        /// Towers keyed by their position in the app's tower list, counting only towers whose
        /// channel is not exactly "."; entries are overwritten by index and are not removed between
        /// loads.
        /// </summary>
        private Dictionary<double, Dalvotra.Models.TowerData.Tower> towerMap;

        /// <summary>
        /// The collection passed to OnUpdatedTowerPins; it is cleared and refilled in place, never
        /// replaced, so anyone holding the reference sees each update.
        /// </summary>
        public ObservableCollection<Dalvotra.Models.TowerData.Tower> localTowerData;

        /// <summary>
        /// Latest scan result, mapping RF channel number to reported power; it is cleared and
        /// rebuilt for every summary.
        /// </summary>
        private Dictionary<int, int> scannedChannelMap;

        private SmartWave smartWave;

        /// <summary>
        /// Text form of the last boost status event, "True" or "False" once one has arrived.
        /// </summary>
        public string boostEnabled = "N/A";

        ObservableCollection<Dalvotra.Models.TowerData.Tower> cachedLocalTowerData;
        bool useCachedData = false;

        public bool dataAcquired = false;

        public ObservableCollection<Dalvotra.Models.TowerData.Tower> fullLocalTowerData;

        /// <summary>
        /// Bucket counts from the last processed summary; all zero until one arrives.
        /// </summary>
        public ChannelBucket lastBucket = new ChannelBucket { WeakChannelCount = 0, StrongChannelCount = 0, ModerateChannelCount = 0, TotalChannelCount = 0 };

        Comparison<Dalvotra.Models.TowerData.Tower> comparison = CompareVirtualChannel;

        /// <summary>
        /// Stops BeginChannelScan from resending scan commands while a scan is already running.
        /// </summary>
        private bool channelScanInProgress = false;

        public QuickPointScanViewModel()
        {
            towerMap = new Dictionary<double, Dalvotra.Models.TowerData.Tower>();
            scannedChannelMap = new Dictionary<int, int>();

            fullLocalTowerData = new ObservableCollection<Dalvotra.Models.TowerData.Tower>();
            cachedLocalTowerData = new ObservableCollection<Dalvotra.Models.TowerData.Tower>();
            localTowerData = new ObservableCollection<Dalvotra.Models.TowerData.Tower>();

            // For any other device type the view model stays inert: there is no device reference,
            // no event subscription and no scan.
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.SmartWave)
            {
                return;
            }

            smartWave = (SmartWave)App.deviceManager.selectedDalvotraDevice;

            Dalvotra.Models.Dalvotra.Device.SmartWave.SmartWave.UpdatedBoostStatus += UpdatedBoostStatus;

            Dalvotra.Models.Dalvotra.Device.SmartWave.SmartWave.OnUpdatedChannelSummaryData += ChannelSummaryDelegate;

            SetInitialValues();

            BeginChannelScan();
        }

        public bool GoGetBoostStatus()
        {
            return smartWave.GetBoostFeature();
        }
        public void GoGetStatus()
        {
             smartWave.GetStatus();
        }

        public void UpdatedBoostStatus(bool isBoostEnabled)
        {
            Console.WriteLine($"New Boost Status {isBoostEnabled}");
            boostEnabled = isBoostEnabled.ToString();
        }

        public void enableBoost()
        {
            smartWave.EnableBoost();
        }
        public void disableBoost()
        {
            smartWave.DisableBoost();
        }
        /// <summary>
        /// Reads the device's own flag, which is separate from the boostEnabled text held here.
        /// </summary>
        public bool getBoostStatus()
        {
            return smartWave.boostEnabled;
        }



        /// <summary>
        /// Sets the device to channel-summary mode and the scan range to channels 2 through 36;
        /// repeated calls do nothing until StopChannelScan clears the flag.
        /// </summary>
        public void BeginChannelScan()
        {
            if (channelScanInProgress == true)
            {
                return;
            }

            channelScanInProgress = true;

            smartWave.SetScanMode(Dalvotra.Models.Scan.ScanController.ScanMode.ChannelSummary);
            smartWave.SetChannelScanRange(2, 36);
        }

        /// <summary>
        /// Raises the tower-pin event again with the current list, without processing any new data.
        /// </summary>
        public void pushCurrentData()
        {

            OnUpdatedTowerPins?.Invoke(localTowerData);
        }

        public void StopChannelScan()
        {
            channelScanInProgress = false;
            smartWave.SetScanMode(Dalvotra.Models.Scan.ScanController.ScanMode.Disabled);
        }

        /// <summary>
        /// Copies towers from the shared tower data manager into towerMap, skipping those whose
        /// channel is exactly "." and numbering the rest 0, 1, 2 in list order. An empty source
        /// leaves towerMap as it is.
        /// </summary>
        private void SetInitialValues()
        {
            if (App.towerDataManager.localTowerData.Count <= 0)
            {
                return;
            }

            var i = 0;

            foreach (var tower in App.towerDataManager.localTowerData)
            {
                if (tower.channel != ".")
                {
                    towerMap[i] = tower;
                    i++;
                }
            }
        }

        /// <summary>
        /// The work is queued to the main thread because it changes collections bound to the UI.
        /// Towers are reloaded first so that current tower data is matched. If a channel is listed
        /// twice, the last power value is kept.
        /// </summary>
        public void ChannelSummaryDelegate(List<ChannelDataEntry> summaryChannelUpdate)
        {
            Console.WriteLine("CHANNEL SUMMARY DATA AT SPSCANRESULTSVIEW MODEL");
            Device.BeginInvokeOnMainThread(() =>
            {
                Console.WriteLine("SPScanResultsViewModel: New Scan Summary Data");

                SetInitialValues();

                scannedChannelMap.Clear();

                foreach (var data in summaryChannelUpdate)
                {
                    Console.WriteLine("SPScanResultsViewModel: Channel {0} Power {1}", data.channel, data.power);

                    scannedChannelMap[data.channel] = data.power;
                }

                ProcessChannelData();
            });
        }

        private void ProcessChannelData()
        {
            var weakChannels = 0;
            var moderateChannels = 0;
            var strongChannels = 0;

            var totalChannels = 0;

            // With cached data selected, this whole block is skipped: signals and buckets keep
            // their last values and no bucket event is raised.
            if (useCachedData == false)
            {

                // Every tower starts at "0", so a tower whose channel was not scanned shows zero
                // signal.
                foreach (var data in towerMap)
                {
                    data.Value.signal = "0";
                }

                totalChannels = 0;

                localTowerData.Clear();

                var towerWorkingMap = towerMap;

                foreach (var map in towerWorkingMap)
                {
                    map.Value.signal = "0";
                }

                // Matches each scanned channel against every tower's rfchannel; an rfchannel that
                // does not parse counts as channel 0. Several towers on one RF channel each add to
                // the totals, so TotalChannelCount counts matched towers, not distinct channels.
                foreach (var channel in scannedChannelMap)
                {
                    foreach (var data in towerWorkingMap)
                    {
                        var intChannel = 0;
                        int.TryParse(data.Value.rfchannel, out intChannel);

                        if (intChannel == channel.Key)
                        {
                            data.Value.signal = $"{channel.Value}";
                            totalChannels++;
                            var signal = channel.Value;
                            // Buckets by reported power: 25 and above is strong, 17 to 24 is
                            // moderate, and below 17 is weak. For example, a power of 20 is
                            // counted as moderate.
                            if (signal >= 25)
                            {
                                strongChannels++;
                            } else if (signal < 25 && signal >= 17)
                            {
                                moderateChannels++;
                            } else if (signal < 17)
                            {
                                weakChannels++;
                            }
                        }
                    }
                }

                // All towers are listed, whether matched or not.
                foreach (var map in towerWorkingMap)
                {

                    localTowerData.Add(map.Value);
                }

                lastBucket = new ChannelBucket { WeakChannelCount = weakChannels, StrongChannelCount = strongChannels, ModerateChannelCount = moderateChannels, TotalChannelCount = totalChannels };
                // The event receives its own bucket instance, holding the same counts as
                // lastBucket.
                OnUpdatedChannelBuckets?.Invoke(new ChannelBucket { WeakChannelCount = weakChannels, StrongChannelCount = strongChannels, ModerateChannelCount = moderateChannels, TotalChannelCount = totalChannels });
            }

            List<Dalvotra.Models.TowerData.Tower> sortedDataList;

            List<Dalvotra.Models.TowerData.Tower> fullCallSignList;

            Collection<Dalvotra.Models.TowerData.Tower> callSignCluster;

            Dalvotra.Models.TowerData.Tower lastTower;

            // Sorting works on a copy, and the result is then written back into localTowerData.
            var list = localTowerData.ToList();

            list.Sort(comparison);

            fullCallSignList = new List<Models.TowerData.Tower>();
            sortedDataList = new List<Models.TowerData.Tower>();

            callSignCluster = new Collection<Dalvotra.Models.TowerData.Tower>();

            lastTower = new Dalvotra.Models.TowerData.Tower { band = "empty" };

            // Groups adjacent towers when the previous tower's channel starts with the current
            // tower's major number, the part before the first '.', and sorts each finished group
            // by callsign. For example, "7.1", "7.2" and "9.1" form the groups {7.1, 7.2} and
            // {9.1}. The "empty" band on lastTower marks that no tower has been seen yet.
            foreach (var tower in list)
            {

                var firstChannelString = tower.channel.Split('.')[0];

                if (lastTower.band != "empty")
                {
                    if (lastTower.channel.StartsWith(firstChannelString))
                    {
                        callSignCluster.Add(tower);
                    }
                    else
                    {
                        List<Dalvotra.Models.TowerData.Tower> callSignArray = new List<Dalvotra.Models.TowerData.Tower>();
                        foreach (var tempTower in callSignCluster)
                        {
                            callSignArray.Add(tempTower);
                        }
                        callSignArray.Sort(CompareCallSign);
                        foreach (var tempTower in callSignArray)
                        {
                            fullCallSignList.Add(tempTower);
                        }
                        callSignCluster.Clear();
                        callSignCluster.Add(tower);
                    }
                }
                else
                {
                    callSignCluster.Add(tower);
                }
                lastTower = tower;
            }

            // Appends the group that is still open when the loop ends.
            foreach (var tower in callSignCluster)
            {

                fullCallSignList.Add(tower);
            }

            callSignCluster = new Collection<Dalvotra.Models.TowerData.Tower>();

            lastTower = new Dalvotra.Models.TowerData.Tower { band = "empty" };

            foreach (var tower in fullCallSignList)
            {
                if (lastTower.band != "empty")
                {
                    if (tower.callsign.Equals(lastTower.callsign))
                    {
                        callSignCluster.Add(tower);
                    }
                    else
                    {
                        List<Dalvotra.Models.TowerData.Tower> callSignArray = new List<Dalvotra.Models.TowerData.Tower>();
                        foreach (var tempTower in callSignCluster)
                        {
                            callSignArray.Add(tempTower);
                        }
                        callSignArray.Sort(CompareMinorChannel);
                        foreach (var tempTower in callSignArray)
                        {
                            sortedDataList.Add(tempTower);
                        }
                        callSignCluster.Clear();
                        callSignCluster.Add(tower);
                    }
                }
                else
                {
                    callSignCluster.Add(tower);
                }
            }

            foreach (var tower in callSignCluster)
            {
                sortedDataList.Add(tower);
            }

            localTowerData.Clear();

            foreach (var tower in sortedDataList)
            {
                localTowerData.Add(tower);
            }

            // Marks that at least one summary has been processed.
            dataAcquired = true;

            if (useCachedData == false)
            {
                // A result with only one tower is treated as incomplete when the cache holds more,
                // and the cached list is shown instead. Otherwise this result becomes the cache.
                // The cache is kept as a separate copy, and the shown list keeps its instance.
                if (localTowerData.Count == 1 && cachedLocalTowerData.Count > 1)
                {
                    localTowerData.Clear();
                    foreach (var tower in cachedLocalTowerData)
                        localTowerData.Add(tower);
                } else
                {
                    cachedLocalTowerData = new ObservableCollection<Dalvotra.Models.TowerData.Tower>(localTowerData);
                }
            } else
            {
                // In cached mode, the sorted list built above is replaced by the cached one.
                localTowerData.Clear();
                foreach (var tower in cachedLocalTowerData)
                    localTowerData.Add(tower);
            }

            OnUpdatedTowerPins?.Invoke(localTowerData);
        }

        /// <summary>
        /// Orders towers by their whole channel read as a number in the invariant culture, so "7.2"
        /// comes before "12.1"; a channel that does not parse is treated as 0.
        /// </summary>
        private static int CompareVirtualChannel(Dalvotra.Models.TowerData.Tower a, Dalvotra.Models.TowerData.Tower b)
        {
            double channelA = 0;
            double channelB = 0;
            _ = double.TryParse(a.channel, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out channelA);
            _ = double.TryParse(b.channel, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out channelB);
            return channelA.CompareTo(channelB);
        }

        /// <summary>
        /// Orders towers by the number after the first '.', parsed with the current culture; for
        /// example, "7.10" comes after "7.2" because 10 is greater than 2.
        /// </summary>
        private static int CompareMinorChannel(Dalvotra.Models.TowerData.Tower a, Dalvotra.Models.TowerData.Tower b)
        {
            double channelA = 0;
            double channelB = 0;
            _ = double.TryParse(a.channel.Split('.')[1], out channelA);
            _ = double.TryParse(b.channel.Split('.')[1], out channelB); ;
            return channelA.CompareTo(channelB);
        }

        private static int CompareCallSign(Dalvotra.Models.TowerData.Tower a, Dalvotra.Models.TowerData.Tower b)
        {
            return a.callsign.CompareTo(b.callsign);
        }

        /// <summary>
        /// Only sets the flag; it takes effect when the next summary is processed.
        /// </summary>
        public void UseChachedData()
        {
            useCachedData = true;
        }

        /// <summary>
        /// Only clears the flag; the next summary is then matched and cached as new data.
        /// </summary>
        public void UsedNewData() {
            useCachedData = false;
        }

    }
}
