/*
 * Tracks one RF channel on the selected SmartWave and reports a smoothed power reading for it. The
 * constructor parses the tower's rfchannel into an integer, puts it in a one-entry channel map and
 * switches the device to single-channel scanning. Setup and restart send that map again, and Setup
 * also subscribes to the static single-channel data event. Each update goes into a queue of at
 * most five readings, and the queue's mean, cut to an int, goes out through
 * OnUpdatedChannelSignal. Teardown disables scanning and unsubscribes, so updates stop until Setup
 * runs again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dalvotra.Models;
using Dalvotra.Models.Scan;
using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Dalvotra.Models.Dalvotra.Enums;
using Dalvotra.Models.TowerData;
using static Dalvotra.Models.Scan.ScanController;
using Dalvotra.ViewModels;

namespace Dalvotra.SmartWaveViewModels
{
    public class SWSingleChannelPageViewModel
    {

        SmartWave smartWave;
        /// <summary>
        /// Rolling window of recent power readings; the handler never lets it grow past five.
        /// </summary>
        Queue<int> signalQueue = new Queue<int>();
        /// <summary>
        /// Map handed to SetChannelsToDetect; here it only ever holds trackedChannel with the value
        /// 1.
        /// </summary>
        Dictionary<int, int> channel;
        int trackedChannel;

        public event UpdatedChannelSignal OnUpdatedChannelSignal;

        public bool boostEnabled = false;

        public SWSingleChannelPageViewModel(Tower tower)
        {
            // Fields stay unset unless the selected device is a SmartWave, so every other method
            // assumes that device type was selected.
            if (App.deviceManager.selectedDalvotraDevice.Type == DalvotraDevice.SmartWave)
            {
                smartWave = (SmartWave)App.deviceManager.selectedDalvotraDevice;
                channel = new Dictionary<int, int>();
                // The text is parsed as a double with the invariant culture and then truncated, so
                // "5.0" and "5.7" both track channel 5; text that is not a number throws here.
                trackedChannel = (int)double.Parse(tower.rfchannel, CultureInfo.InvariantCulture);
                channel[trackedChannel] = 1;
                smartWave.SetScanMode(ScanController.ScanMode.SingleChannel);
                Console.WriteLine("Set channel " + tower.channel);
                smartWave.SetChannelsToDetect(channel);
            }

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
        /// Reads the device's own flag, not this class's boostEnabled field.
        /// </summary>
        public bool getBoostStatus()
        {
            return smartWave.boostEnabled;
        }

        public void Setup()
        {
            smartWave.SetScanMode(ScanController.ScanMode.SingleChannel);
            channel[trackedChannel] = 1;
            smartWave.SetChannelsToDetect(channel);
            // The event is static, so call Teardown between two Setup calls, or the handler is
            // attached twice and runs twice per update.
            SetupHandlers();
        }

        public void restart()
        {
            smartWave.SetScanMode(ScanController.ScanMode.SingleChannel);
            channel[trackedChannel] = 1;
            smartWave.SetChannelsToDetect(channel);
        }

        public void Teardown()
        {
            // Teardown clears the channel map; a later restart or Setup refills it with the
            // tracked channel before sending.
            channel.Clear();
            smartWave.SetScanMode(ScanController.ScanMode.Disabled);
            // Removing the static handler here keeps updates from reaching this instance after the
            // page is torn down.
            SmartWave.OnUpdatedSingelChannelData -= SmartWave_OnUpdatedSingelChannelData;
        }

        void SetupHandlers()
        {
            SmartWave.OnUpdatedSingelChannelData += SmartWave_OnUpdatedSingelChannelData;
        }

        void SmartWave_OnUpdatedSingelChannelData(ChannelDataEntry singleChannelUpdate)
        {
            Console.WriteLine($"Updated Channel Data: Channel == {singleChannelUpdate.channel} Power == {singleChannelUpdate.power}");

            // When five readings are held, the oldest is dropped before the new one is added, so
            // the count stays between one and five and the division below never divides by zero.
            if(signalQueue.Count == 5)
            {
                signalQueue.Dequeue();
                signalQueue.Enqueue(singleChannelUpdate.power);
            }
            else
            {
                signalQueue.Enqueue(singleChannelUpdate.power);
            }
            double total = 0;
            foreach(int power in signalQueue)
            {
                total = total + power;
            }

            // Example: a queue of -60 and -63 gives total -123 and average -61.5; the int cast
            // truncates toward zero, so -61 is reported.
            var avgpower = total / signalQueue.Count;
            Console.WriteLine($"New Average Power = {avgpower} {total}");
            OnUpdatedChannelSignal?.Invoke((int)avgpower);
        }
    }
}
