/*
 * Repeats a bundled sound at an adjustable interval while the static enabled flag is set. Enable
 * sets the flag and calls Beep, which plays once and arms a StoppableDeviceTimer for rateInterval
 * seconds. That timer's tick calls Beep again, so each beep schedules the next. Disable stops the
 * current timer and clears the flag. UpdateRate runs Disable, stores the new interval, then runs
 * Enable.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Reflection;
using System.Threading;
using System.Runtime.CompilerServices;
using Plugin.SimpleAudioPlayer;
using System.IO;

namespace Dalvotra.Models.Audio
{
    public class VariableRateAudioToneManager
    {
        private static VariableRateAudioToneManager instance;

        /// <summary>
        /// Static, so it is shared by all instances; Beep reads it on each tick to decide whether
        /// to go on.
        /// </summary>
        public static bool enabled;

        private ISimpleAudioPlayer audioPlayer;

        Stream audioStream;

        StoppableDeviceTimer stoppableDeviceTimer;

        public static VariableRateAudioToneManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new Models.Audio.VariableRateAudioToneManager();

                return instance;
            }
        }

        /// <summary>
        /// Seconds between beeps; UpdateRate keeps it at 0.15 or more.
        /// </summary>
        double rateInterval = 0.75;
        public VariableRateAudioToneManager()
        {
            // The clip is loaded once from a resource embedded in the assembly holding App, and
            // each Play replays it.
            audioPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();

            var assembly = typeof(App).GetTypeInfo().Assembly;

            audioStream = assembly.GetManifestResourceStream("Dalvotra.Models.Audio.Robot_blip-Jane_Sample-120342607.mp3");

            audioPlayer.Load(audioStream);
        }

        private void Beep()
        {
            if (enabled == true)
            {
                // Cancelling the old timer makes its next tick return false, so only one beep
                // chain runs.
                if (stoppableDeviceTimer != null)
                {
                    // Dispose/Stop if there is already a timer
                    stoppableDeviceTimer.Stop();
                }

                audioPlayer.Play();

                // Setup/Reset timer
                stoppableDeviceTimer = new StoppableDeviceTimer(
                 TimeSpan.FromSeconds(rateInterval),
                 () => {
                     Beep();
                 });

                // Each tick calls Beep, which stops this timer and makes a new one, so a timer
                // fires about once before being replaced.
                stoppableDeviceTimer.Start();
            }
            else
            {
                stoppableDeviceTimer.Stop();
            }

        }

        public void Enable()
        {
            // Dispose any current audio timer
            if (enabled)
                Instance.Disable();

            //  Toggle Flag
            enabled = true;

            // Start audioBEep
            Beep();
        }

        public void Disable()
        {

            // Dispose/Stop if there is already a timer
            if (stoppableDeviceTimer != null)
            {
                stoppableDeviceTimer.Stop();
            }

            // Toggle flag
            enabled = false;
        }

        public void UpdateRate(double newRate)
        {
            // Doesnt matter if not enabled
            if (!enabled)
                return;

            // reset/re-enable
            Disable();

            // Set new rate
            if (newRate < 0.15)
            {
                // Example: UpdateRate(0.1) stores 0.15, while UpdateRate(0.5) stores 0.5.
                rateInterval = 0.15;
            }
            else
            {
                rateInterval = newRate;
            }

            // Renable
            Enable();
        }



    }

    public class StoppableDeviceTimer
    {
        /// <summary>
        /// how long between calling the callback
        /// </summary>
        private readonly TimeSpan timespan;

        /// <summary>
        /// the callback to call
        /// </summary>
        private readonly Action callback;

        /// <summary>
        /// audio player
        /// </summary>
        private ISimpleAudioPlayer audioPlayer;

        /// <summary>
        /// cancellation token
        /// </summary>
        private CancellationTokenSource cancellation;

        /// <summary>
        /// Construct an iterative device timer.
        /// </summary>
        public StoppableDeviceTimer(TimeSpan timespan, Action callback)
        {
            this.timespan = timespan;
            this.callback = callback;
            this.cancellation = new CancellationTokenSource();
        }

        /// <summary>
        /// Start the timer
        /// </summary>
        public void Start()
        {
            CancellationTokenSource cts = this.cancellation;

            // Device.StartTimer repeats while the callback returns true; the local cts is checked,
            // not the field, so a later Stop that swaps the field still ends this run.
            Device.StartTimer(timespan, () =>
            {
                if (cts.IsCancellationRequested)
                    return false;
                this.callback();
                return true;
            });
        }

        /// <summary>
        /// Stop the timer
        /// </summary>
        public void Stop()
        {
            // Swaps in a fresh source and cancels the old one, so runs started earlier end while a
            // later Start gets a live token.
            Interlocked.Exchange(ref this.cancellation, new CancellationTokenSource()).Cancel();
        }

        /// <summary>
        /// un-implemented dispose
        /// </summary>
        public void Dispose()
        {

        }
    }
}
