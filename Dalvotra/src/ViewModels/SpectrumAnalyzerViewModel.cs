/*
 * Drives a spectrum chart from the SLM Pro's spectral scan data and holds the picker options used
 * to configure that scan. Setup builds the start/stop frequency lists, subscribes to the static
 * SLMPro.OnUpdatedSpectralData event and sends the default configuration. Each incoming batch then
 * adds or overwrites a pair of points in ChartData on the main thread. Updated records picker
 * choices, and UpdateScanScanConfigurationAsync turns the current selections into a new
 * ScanConfiguration, clearing the chart and pausing the subscription while the device is
 * reconfigured. Teardown disables scanning and detaches the static handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using static Dalvotra.Models.Scan.ScanController;
using Dalvotra.Models.Dalvotra.Device.SLMPro;
using Xamarin.Forms;

namespace Dalvotra.ViewModels
{

    public class SpectrumAnalyzerViewModel
    {
        /// <summary>
        /// Raised after the start/stop option lists are rebuilt, so the view can reload its
        /// pickers.
        /// </summary>
        public event SettingsOptionsUpdated OnSettingsOptionsUpdated;

        public enum SettingID
        {
            QuickSetting,
            StartFrequencySetting,
            StopFrequencySetting,
            ResolutionSetting,
            AveragingSetting
        }

        /// <summary>
        /// A picker's labels and selected index. Being a struct, it is changed in place only
        /// through the public fields below; a copied Setting keeps its own currentSelection.
        /// </summary>
        public struct Setting
        {
            public List<string> options;
            public int currentSelection;
        }

        public ObservableCollection<SpectrumDataPoint> ChartData { get; set; }


        int CurrentFrequency = 122;
        /// <summary>
        /// Frequencies in Hz, kept parallel to the start/stop option labels, so a picker index maps
        /// straight to a frequency in UpdateScanScanConfigurationAsync.
        /// </summary>
        List<int> frequencyOptions = new List<int>();

        /// <summary>
        /// currentSelection 3 selects "Default" in the options list.
        /// </summary>
        public Setting QuickSetting = new Setting
        {
            options = new List<string> { "LowVHF", "HighVHF", "UHF", "Default" },
            currentSelection = 3
        };
        public Setting AveragingSetting = new Setting
        {
            options = new List<string> { "1", "2", "3", "4", "5" },
            currentSelection = 0
        };

        public Setting StartFrequencySetting;
        public Setting StopFrequencySetting;
        public Setting ResolutionSetting = new Setting
        {
            options = new List<string> { "1 MHz", "1.25 MHz", "1.5 MHz", "1.75 MHz", "2 MHz" },
            currentSelection = 4
        };

        UpdatedSpectralData spectrumDataHandler;

        // SLM Pro
        SLMPro slmPro;


        ScanConfiguration currentConfig;
        /// <summary>
        /// Highest and lowest whole-MHz frequency currently in ChartData, recomputed after every
        /// batch. The handler compares them with each new batch to tell a growing sweep from a
        /// repeat.
        /// </summary>
        int currentMaxFrequency;
        int currnetMinFrequency;
        int lastFrequency;
        /// <summary>
        /// Chart position where the next pair of points is overwritten during a repeat sweep;
        /// advances by 2 per overwritten pair and wraps at the chart length.
        /// </summary>
        int index = 0;
        /// <summary>
        /// When another device is selected, slmPro and ChartData stay null, and the members that
        /// use them will fail.
        /// </summary>
        public SpectrumAnalyzerViewModel()
        {
            if (App.deviceManager.selectedDalvotraDevice.Type != Dalvotra.Models.Dalvotra.Enums.DalvotraDevice.SLMPro)
                return;
            slmPro = (SLMPro)App.deviceManager.selectedDalvotraDevice;
            ChartData = new ObservableCollection<SpectrumDataPoint>();

        }

        public void Setup()
        {
            InitOptions();
            SetupHandlers();
            StartUpdates();
        }

        /// <summary>
        /// Disabling the scan and detaching the static event stop batches from reaching this
        /// instance after its page is gone.
        /// </summary>
        public void Teardown()
        {
            slmPro.SetScanMode(ScanMode.Disabled);
            SLMPro.OnUpdatedSpectralData -= SLMPro_OnUpdatedSpectralData;
        }

        /// <summary>
        /// Stores the selected index for a setting. Choosing a quick setting also rebuilds both
        /// frequency lists and resets their selections, so start/stop choices made earlier are
        /// lost.
        /// </summary>
        public void Updated(SettingID setting, int selectedIndex)
        {
            switch (setting)
            {
                case SettingID.QuickSetting:
                    QuickSetting.currentSelection = selectedIndex;
                    UpdateSettingsDataForQuicksetting(selectedIndex);
                    break;
                case SettingID.StartFrequencySetting:
                    StartFrequencySetting.currentSelection = selectedIndex;
                    break;
                case SettingID.StopFrequencySetting:
                    StopFrequencySetting.currentSelection = selectedIndex;
                    break;
                case SettingID.ResolutionSetting:
                    // Rebuilds the lists from the currently selected start frequency before the
                    // resolution index is stored.
                    UpdateSettingData();
                    ResolutionSetting.currentSelection = selectedIndex;
                    break;
                case SettingID.AveragingSetting:
                    AveragingSetting.currentSelection = selectedIndex;
                    break;
            }
        }

        /// <summary>
        /// The new list begins at the previously selected start frequency and runs toward the
        /// default stop frequency in steps of the default resolution, so earlier start frequencies
        /// drop out of the pickers. Both selections are reset to cover the full list.
        /// </summary>
        void UpdateSettingData()
        {
            // Read before Clear, which empties frequencyOptions.
            var currentStartFrequency = frequencyOptions[StartFrequencySetting.currentSelection];
            var currentStopFrequency = frequencyOptions[StopFrequencySetting.currentSelection];
            frequencyOptions.Clear();

            var startStopSettings = new List<string>();

            for (var f = currentStartFrequency; f < Dalvotra.Models.Scan.ScanController.DefaultScanConfiguration.stopFrequency; f += Dalvotra.Models.Scan.ScanController.DefaultScanConfiguration.scanResolution)
            {
                frequencyOptions.Add(f);
                // Integer division truncates to whole MHz, e.g. 174500000 gives "174 MHz".
                startStopSettings.Add((f / 1000000).ToString() + " MHz");
            }

            StartFrequencySetting.options = startStopSettings;
            StartFrequencySetting.currentSelection = 0;

            StopFrequencySetting.options = startStopSettings;
            StopFrequencySetting.currentSelection = startStopSettings.Count - 1;

            OnSettingsOptionsUpdated?.Invoke();
        }

        /// <summary>
        /// Picks a preset ScanConfiguration by comparing the index with QuickSettingOption values.
        /// An index matching none of them keeps DefaultScanConfiguration.
        /// </summary>
        void UpdateSettingsDataForQuicksetting(int option)
        {
            var scanConfig = DefaultScanConfiguration;

            switch (option)
            {
                case (int)QuickSettingOption.Default:
                    scanConfig = DefaultScanConfiguration;
                    break;
                case (int)QuickSettingOption.LowVHF:
                    scanConfig = LowVHF;
                    break;
                case (int)QuickSettingOption.HighVHF:
                    scanConfig = HighVHF;
                    break;
                case (int)QuickSettingOption.UHF:
                    scanConfig = UHF;
                    break;
            }

            frequencyOptions.Clear();

            var startStopSettings = new List<string>();

            // The stop frequency itself is excluded: start 100000000, stop 106000000 and step
            // 2000000 give 100, 102 and 104 MHz.
            for (var f = scanConfig.startFrequency; f < scanConfig.stopFrequency; f += scanConfig.scanResolution)
            {
                frequencyOptions.Add(f);
                startStopSettings.Add((f / 1000000).ToString() + " MHz");
            }


            StartFrequencySetting.options = startStopSettings;
            StartFrequencySetting.currentSelection = 0;

            StopFrequencySetting.options = startStopSettings;
            // Start and stop share one list object. Start selects the first entry and stop the
            // last, covering the whole range.
            StopFrequencySetting.currentSelection = startStopSettings.Count - 1;

            OnSettingsOptionsUpdated?.Invoke();
        }

        void InitOptions()
        {
            var startStopSettings = new List<string>();

            for (var f = Dalvotra.Models.Scan.ScanController.DefaultScanConfiguration.startFrequency; f < Dalvotra.Models.Scan.ScanController.DefaultScanConfiguration.stopFrequency; f += Dalvotra.Models.Scan.ScanController.DefaultScanConfiguration.scanResolution)
            {
                frequencyOptions.Add(f);
                startStopSettings.Add((f / 1000000).ToString() + " MHz");
            }

            StartFrequencySetting.options = startStopSettings;
            StartFrequencySetting.currentSelection = 0;

            StopFrequencySetting.options = startStopSettings;
            StopFrequencySetting.currentSelection = startStopSettings.Count - 1;

            OnSettingsOptionsUpdated?.Invoke();
        }


        /// <summary>
        /// Feeds ChartData with random powers every 50 ms without the device. The frequency climbs
        /// by 2 from 122, and once it passes 822 the chart is cleared and restarts at 122, so it
        /// holds at most 351 points (122 to 822 inclusive).
        /// </summary>
        async Task ModifyData()
        {
            while (true)
            {
                await Task.Delay(50);
                var randomPower = new Random().Next(1, 50);
                if (CurrentFrequency > 822)
                {
                    CurrentFrequency = 122;

                    ChartData.Clear();

                    ChartData.Add(new SpectrumDataPoint
                    {
                        Frequency = CurrentFrequency,
                        Power = randomPower
                    });
                    Console.WriteLine($"Cleared Data{ChartData.Count.ToString()}");
                }
                else
                {
                    ChartData.Add(new SpectrumDataPoint
                    {
                        Frequency = CurrentFrequency,
                        Power = randomPower
                    });
                }

                CurrentFrequency += 2;


            }
        }



        void SetupHandlers()
        {
            Console.WriteLine("Setup Handlers");
            // The event is static, so each call adds another subscription.
            // UpdateScanScanConfigurationAsync detaches the handler before calling this again.
            SLMPro.OnUpdatedSpectralData += SLMPro_OnUpdatedSpectralData;
        }
        /// <summary>
        /// Each batch contributes only its first and last point. A batch ending above
        /// currentMaxFrequency extends the current sweep. Otherwise the sweep has wrapped: if the
        /// chart does not reach down to the configured start it is rebuilt from this batch, and if
        /// it does, the pair at index is overwritten so the trace refreshes in place.
        /// </summary>
        void SLMPro_OnUpdatedSpectralData(List<SpectrumScanDataPoint> newSpectralData)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Fewer than two points cannot give a distinct first/last pair.
                if (newSpectralData.Count < 2)
                {
                    return;
                }
                Console.WriteLine($"One {newSpectralData.Last().frequency}");

                Console.WriteLine("New Spectral Data  " + newSpectralData.Last().frequency.ToString());
                // Example: with the chart spanning 100 to 130 MHz, a batch ending at 136 MHz is
                // appended; a later batch ending at 106 MHz means the device started over.
                if (newSpectralData.Last().frequency / 1000000 > currentMaxFrequency)
                {

                    ChartData.Add(new SpectrumDataPoint
                    {
                        Frequency = 
                        newSpectralData.First().frequency / 1000000,
                        Power = newSpectralData.First().power
                    });

                    ChartData.Add(new SpectrumDataPoint
                    {
                        Frequency = newSpectralData.Last().frequency / 1000000,
                        Power = newSpectralData.Last().power
                    });
                }
                else
                {
                    Console.WriteLine("Two");
                    // The chart's lowest point lies above the configured start, e.g. because the
                    // first batch arrived mid-sweep. The partial trace is dropped and a new one
                    // begins.
                    if (currnetMinFrequency > currentConfig.startFrequency / 1000000)
                    {

                        index = 0;
                        ChartData.Clear();

                        ChartData.Add(new SpectrumDataPoint
                        {
                            Frequency = 
                            newSpectralData.First().frequency / 1000000,
                            Power = newSpectralData.First().power
                        });

                        ChartData.Add(new SpectrumDataPoint
                        {
                            Frequency = newSpectralData.Last().frequency / 1000000,
                            Power = newSpectralData.Last().power
                        });

                    }
                    else if (currnetMinFrequency == currentConfig.startFrequency / 1000000)
                    {
                        // Points are added here only in pairs, so index stays even and each
                        // overwrite replaces a first/last pair from the previous sweep. The modulo
                        // wraps index back to 0 after the final pair.
                        ChartData.RemoveAt(index);
                        ChartData.Insert(index, new SpectrumDataPoint
                        {
                            Frequency = 
                            newSpectralData.First().frequency / 1000000,
                            Power = newSpectralData.First().power
                        });

                        ChartData.RemoveAt(index + 1);
                        ChartData.Insert(index + 1, new SpectrumDataPoint
                        {
                            Frequency = newSpectralData.Last().frequency / 1000000,
                            Power = newSpectralData.Last().power
                        });
                        index = (index + 2) % ChartData.Count;
                    }
                }

                        // Recomputes the extents used by the next batch from whatever the chart
                        // now holds.
                        var intChanges = new List<int>();
                        if (ChartData.Count > 0)
                        {
                            foreach (var data in ChartData)
                            {
                                intChanges.Add((int)data.Frequency);
                            }
                        }
                        if (intChanges.Count > 0)
                        {
                            currentMaxFrequency = intChanges.Max();
                            currnetMinFrequency = intChanges.Min();
                        }

                    }); // END BEGIN INVOKE ON MAIN THREAD
        }

        public void NewData(List<SpectrumScanDataPoint> data)
        {

        }

        /// <summary>
        /// Sends the default configuration. The chart then fills through the handler attached in
        /// SetupHandlers.
        /// </summary>
        public void StartUpdates()
        {
            currentConfig = Dalvotra.Models.Scan.ScanController.DefaultScanConfiguration;
            slmPro.SetNewScanConfiguration(Dalvotra.Models.Scan.ScanController.DefaultScanConfiguration);
        }

        /// <summary>
        /// Applies the picker selections. Scanning is stopped and the handler detached first, so no
        /// batch from the old configuration lands in the cleared chart; after 500 ms the handler is
        /// reattached.
        /// </summary>
        public async void UpdateScanScanConfigurationAsync()
        {
            slmPro.SetScanMode(ScanMode.Disabled);

            SLMPro.OnUpdatedSpectralData -= SLMPro_OnUpdatedSpectralData;
            Console.WriteLine("Disable Spectral Data");

            ChartData.Clear();
            index = 0;


            // AveragingSetting index 0 (label "1") gives one scan per frequency and index 4 gives
            // five. Start and stop are looked up in frequencyOptions, so both selections must be
            // valid indices into it.
            var config = new ScanConfiguration
            {
                startFrequency = frequencyOptions[StartFrequencySetting.currentSelection],
                stopFrequency = frequencyOptions[StopFrequencySetting.currentSelection],
                scanResolution = 6000000,
                scansPerFrequency = AveragingSetting.currentSelection + 1
            };

            currentConfig = config;
            // Zero sends the first batch down the append branch, since any frequency exceeds it.
            currentMaxFrequency = 0;
            currnetMinFrequency = config.startFrequency;
            lastFrequency = 0;
            slmPro.SetNewScanConfiguration(config);

            await Task.Delay(500);

            SetupHandlers();
        }
    }

    /// <summary>
    /// One chart point. The spectral data handler stores the frequency in MHz.
    /// </summary>
    public class SpectrumDataPoint
    {
        public double Frequency { get; set; }
        public double Power { get; set; }
    }
}
