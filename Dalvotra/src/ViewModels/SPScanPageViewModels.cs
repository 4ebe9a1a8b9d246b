/*
 * Three view models drive SLMPro scan pages. SPScanResultsViewModel keys the local towers by RF
 * channel, sends those channels to the meter as its detect filter, and on each channel summary
 * writes the measured power into each matching tower's signal, while a quarter-second timer cycles
 * a progress value between summaries. SPSingleChannelPageViewModel holds the meter on one tower's
 * RF channel and reports the running average of the last five power readings.
 * SPViewTowersViewModel relays the tower data manager's origin location to its view. Pages call
 * Setup or BeginTowerUpdates when shown and Teardown or Shutdown when leaving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

using Dalvotra.Models.Dalvotra.Device.SLMPro;
using Dalvotra.Models.TowerData;
using Dalvotra.Models.Scan;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Dalvotra.ViewModels
{
    /// <summary>
    /// Scan results for an SLMPro meter. Towers are keyed by RF channel number, and each tower's
    /// signal is set from the latest channel summary.
    /// </summary>
    public class SPScanResultsViewModel
    {
        /// <summary>
        /// Plain delegate fields rather than events, so the page assigns them directly and an
        /// assignment with = replaces any earlier handler.
        /// </summary>
        public UpdatedScanProgress OnUpdatedScanProgress;
        public UpdatedChannelCount OnUpdatedChannelCount;
        /// <summary>
        /// Towers whose channel appeared in the latest summary, in the order the summary's channels
        /// are enumerated; cleared and rebuilt on every summary.
        /// </summary>
        public ObservableCollection<Tower> localTowerData;
        public UpdatedChannelsToScan OnUpdatedChannelsToScan;

        LocalTowerDataUpdated towerDataDelegate;
        UpdatedChannelSummaryData channelSummaryDelegate;

        SLMPro slmPro;

        /// <summary>
        /// Channel to power from the latest summary only; cleared before each summary is copied in.
        /// </summary>
        Dictionary<int, int> scannedChannelMap;
        /// <summary>
        /// RF channel to tower; the towers are the manager's own objects, so setting their signal
        /// changes the towers the manager holds.
        /// </summary>
        Dictionary<int, Tower> towerMap;
        /// <summary>
        /// Channels to detect, each mapped to 1; its keys are what SetChannelsToDetect receives and
        /// what becomes the channel list given to the view.
        /// </summary>
        Dictionary<int, int> channelFilterMap;

        /// <summary>
        /// Progress percent shown between summaries, from 0 to 100.
        /// </summary>
        int scanProgress;
        /// <summary>
        /// Read by the timer on each tick; clearing it ends the timer.
        /// </summary>
        bool progressTimerActive;

        /// <summary>
        /// Every tower in towerMap, including those the latest summary missed (signal "0"), in
        /// towerMap order.
        /// </summary>
        public ObservableCollection<Tower> fullLocalTowerData;
        public List<int> channelsToScan;

        public SPScanResultsViewModel()
        {
            // For any other device the constructor returns here and every field below stays null.
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.SLMPro)
            {
                return;
            }
            channelsToScan = new List<int>();
            slmPro = (SLMPro)App.deviceManager.selectedDalvotraDevice;
            localTowerData = new ObservableCollection<Tower>();
            scannedChannelMap = new Dictionary<int, int>();
            towerMap = new Dictionary<int, Tower>();
            channelFilterMap = new Dictionary<int, int>();
            // The summary event is static on SLMPro, so this subscription keeps the view model
            // reachable until removed; Setup removes and re-adds this same handler, leaving one
            // subscription.
            SLMPro.OnUpdatedChannelSummaryData += ChannelSummaryDelegate;
            fullLocalTowerData = new ObservableCollection<Tower>();
        }

        public void Setup()
        {
            // Handlers and the channel filter are built before the scan mode is set, so the first
            // scan request already carries the filter. Teardown removed the summary handler, so a
            // page that appears again attaches it again (once).
            SLMPro.OnUpdatedChannelSummaryData -= ChannelSummaryDelegate;
            SLMPro.OnUpdatedChannelSummaryData += ChannelSummaryDelegate;
            SetupHandlers();
            SetInitialValues();
            progressTimerActive = true;
            StartProgressTimer();
            BeginChannelScan();
        }

        public void Teardown()
        {
           
            // The timer sees this on its next tick and stops by returning false.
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
            // With no local towers nothing is sent here and channelsToScan stays the empty list
            // from the constructor; BeginChannelScan then sends whatever the filter holds.
            if (App.towerDataManager.localTowerData.Count > 0)
            {
                foreach (Tower tower in App.towerDataManager.localTowerData)
                {
                    // int.Parse throws if a tower's RF channel is not an integer. Towers sharing an
                    // RF channel overwrite each other, and the last one wins.
                    towerMap[int.Parse(tower.rfchannel)] = tower;
                    channelFilterMap[int.Parse(tower.rfchannel)] = 1;
                }
                List<int> channels = new List<int>();
                foreach(KeyValuePair<int, int> pair in channelFilterMap)
                {
                    channels.Add(pair.Key);
                }
                // channelsToScan is set only here; later tower updates reach the view through
                // OnUpdatedChannelsToScan but leave this field unchanged.
                this.channelsToScan = channels;
                OnUpdatedChannelsToScan?.Invoke(channels);
                System.Console.WriteLine(String.Format("Set channels to detect {0}", channelFilterMap));
                slmPro.SetChannelsToDetect(channelFilterMap);
            }
        }

        void SetupHandlers()
        {
            // Setup runs on every appearance, so the handler of the last one is removed first.
            App.towerDataManager.OnLocalTowerDataUpdated -= towerDataDelegate;
            // Each new tower list replaces towerMap but only adds to channelFilterMap, so channels
            // of towers no longer listed stay in the filter. Example: list {5, 8} then {8, 11}
            // gives towerMap {8, 11} and filter {5, 8, 11}.
            towerDataDelegate = delegate (ObservableCollection<Tower> localTowers)
            {
                towerMap.Clear();
                foreach(Tower tower in localTowers)
                {
                    towerMap[int.Parse(tower.rfchannel)] = tower;
                    channelFilterMap[int.Parse(tower.rfchannel)] = 1;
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

        /// <summary>
        /// Whatever thread raises the summary, all map and collection work is queued onto the main
        /// thread, where the timer callback also runs, so the two never change scanProgress at
        /// once.
        /// </summary>
        public void ChannelSummaryDelegate(List<ScanController.ChannelDataEntry> summaryChannelUpdate)
        {
            Console.WriteLine("CHANNEL SUMMARY DATA AT SPSCANRESULTSVIEW MODEL");
            Device.BeginInvokeOnMainThread(() =>
            {
                System.Console.WriteLine("SPScanResultsViewModel: New Scan Summary Data");
                // Progress drops to 0 and ProcessChannelData then reports 100, so each summary
                // shows as a finished pass; the timer continues counting from 0.
                scanProgress = 0;
                OnUpdatedScanProgress.Invoke(scanProgress);
                scannedChannelMap.Clear();
                foreach (var channelData in summaryChannelUpdate)
                    scannedChannelMap[channelData.channel] = channelData.power;
                ProcessChannelData();
            });
        }

        void BeginChannelScan()
        {
            slmPro.SetScanMode(ScanController.ScanMode.ChannelSummary);
            slmPro.SetChannelsToDetect(channelFilterMap);
        }

        /// <summary>
        /// Example: towers on channels 7, 9 and 14 and a summary {7: 40, 22: 55} give
        /// localTowerData [tower 7, signal "40"], towers 9 and 14 at signal "0", channel 22
        /// ignored, and a count of 1.
        /// </summary>
        void ProcessChannelData()
        {
            localTowerData.Clear();
            fullLocalTowerData.Clear();
            OnUpdatedScanProgress?.Invoke(100);

            foreach (KeyValuePair<int, Tower> pair in towerMap)
            {
                // Reset first so a tower missing from this summary does not keep an old reading.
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

            // Reported even when zero, so the view also learns of an empty result.
            OnUpdatedChannelCount?.Invoke(localTowerData.Count);
        }

        void StartProgressTimer()
        {
            // Device.StartTimer runs the callback on the main thread and repeats it while it
            // returns true. At four ticks a second the value climbs from 0 to 100 and wraps after
            // about 25 seconds unless a summary resets it first.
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
                OnUpdatedScanProgress.Invoke(scanProgress);
                return true;
            });
        }
    }


    /// <summary>
    /// Listens for single-channel readings on one tower's RF channel and smooths them for the view.
    /// </summary>
    public class SPSingleChannelPageViewModel
    {
        public event UpdatedChannelSignal OnUpdatedChannelSignal;

        SLMPro slmPro;
        /// <summary>
        /// Detect filter whose only key is the tower's RF channel, mapped to 1; int.Parse throws if
        /// that channel is not an integer.
        /// </summary>
        Dictionary<int, int> channel;

        /// <summary>
        /// Latest readings, oldest first, never more than five.
        /// </summary>
        Queue<int> signalQueue = new Queue<int>();

        public SPSingleChannelPageViewModel(Tower tower)
        {
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.SLMPro)
            {
                return;
            }
            slmPro = (SLMPro)App.deviceManager.selectedDalvotraDevice;
            channel = new Dictionary<int, int>();
            channel[int.Parse(tower.rfchannel)] = 1;
            // The meter is switched to single-channel mode here and again in Setup, so the mode is
            // set even before Setup runs.
            slmPro.SetScanMode(ScanController.ScanMode.SingleChannel);
            System.Console.WriteLine("Set channel " + tower.channel);
            slmPro.SetChannelsToDetect(channel);
        }

        public void Setup()
        {
            slmPro.SetScanMode(ScanController.ScanMode.SingleChannel);
            slmPro.SetChannelsToDetect(channel);
            SetupHandlers();
        }

        public void Teardown()
        {
            channel.Clear();
            SLMPro.OnUpdatedSingelChannelData -= SLMPro_OnUpdatedSingelChannelData;
            slmPro.SetScanMode(ScanController.ScanMode.Disabled);
        }

        void SetupHandlers()
        {
            SLMPro.OnUpdatedSingelChannelData += SLMPro_OnUpdatedSingelChannelData;
        }

        void SLMPro_OnUpdatedSingelChannelData(ScanController.ChannelDataEntry singleChannelUpdate)
        {
            System.Console.WriteLine(String.Format("Updated Channel Data: Channel == {0} Power == {1}", singleChannelUpdate.channel, singleChannelUpdate.power));
            // Sliding window: once five readings are held, the oldest is dropped before adding.
            // Example: queue 10, 20, 30, 40, 50 and a new 60 leave 20 to 60, sum 200, average 40.
            if (signalQueue.Count == 5)
            {
                signalQueue.Dequeue();
                signalQueue.Enqueue(singleChannelUpdate.power);
            }
            else
            {
                signalQueue.Enqueue(singleChannelUpdate.power);
            }

            double totalDecimalValue = 0;

            foreach(int val in signalQueue)
            {
                totalDecimalValue += val;
            }

            // The queue holds at least the reading just added, so the count is never zero here.
            double averageSignalDecimal = totalDecimalValue / signalQueue.Count;

            System.Console.WriteLine(String.Format("New Average Power = {0} {1}", averageSignalDecimal, totalDecimalValue));

            // The cast drops the fraction toward zero: readings 10, 11, 11 average 10.67 and
            // report 10.
            OnUpdatedChannelSignal?.Invoke((int)averageSignalDecimal);

        }
    }

    /// <summary>
    /// Relays the tower data manager's origin location to a map view.
    /// </summary>
    public class SPViewTowersViewModel
    {
        public event NewTowerData OnNewTowerData;
        /// <summary>
        /// Snapshot of the manager's origin at construction; the handler below does not refresh it.
        /// </summary>
        public Location origin = null;
        public event OriginSet OnOriginSet;

        Dictionary<int, Tower> mappedTowers = new Dictionary<int, Tower>();
        TowerDataOriginSet originSetHandler;

        public SPViewTowersViewModel() {
            origin = App.towerDataManager.towerOrigin;
        }

        public void Shutdown()
        {
            App.towerDataManager.OnLocalTowerDataUpdated -= null;
            App.towerDataManager.OnTowerDataOriginSet -= originSetHandler;
        }

        public void BeginTowerUpdates()
        {
            // Each call adds another handler, which Shutdown removes, so calling this twice
            // without Shutdown reports each origin twice.
            originSetHandler = delegate (Location location)
            {
                System.Console.WriteLine("Origin set in SPViewTowerViewModel");
                OnOriginSet?.Invoke(location);
            };
            App.towerDataManager.OnTowerDataOriginSet += originSetHandler;

            // An origin set before this call is reported at once, so the view need not wait for
            // the next event.
            if (App.towerDataManager.towerOrigin != null)
            {
                OnOriginSet?.Invoke(App.towerDataManager.towerOrigin);
            }
        }
    }
}
