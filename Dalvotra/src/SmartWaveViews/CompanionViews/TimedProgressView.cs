/*
 * Circular progress bar that fills from 0 to 100 in steps of incrimentSize, one step per timer
 * tick, then wraps to 0 and repeats until stopped. The constructor divides cycleTime into equal
 * step intervals and takes the first step itself. That step creates and starts a
 * StoppableDeviceTimer that calls Incriment on each tick. Stop and Start only pause and resume
 * that timer, and the current progress is kept.
 */
using System;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;

namespace Dalvotra.SmartWaveViews.CompanionViews
{
    public class TimedProgressView : ContentView
    {
        private StoppableDeviceTimer stoppableDeviceTimer;
        private SfCircularProgressBar circularProgressBar;
        private double currentProgress;
        private double incrimentCycleTime;
        private double incrimentSize = 1;


        public TimedProgressView(double cycleTime)
        {
            circularProgressBar = new SfCircularProgressBar
            {
                IsIndeterminate = false,
                ShowProgressValue = false,
                AnimationDuration = 0,
                Minimum = 0,
                Maximum = 100,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            // With incrimentSize 1 there are 100 steps, so a cycleTime of 5 gives 0.05 per step;
            // the unit is seconds, because the value is passed to TimeSpan.FromSeconds.
            var numberOfIncrimentsNeeded = 100 / incrimentSize;
            incrimentCycleTime = cycleTime / numberOfIncrimentsNeeded;

            circularProgressBar.Progress = 0;

            // Runs while no timer exists, so it sets progress to 1 and creates the timer; Stop and
            // Start depend on that timer being present.
            Incriment();

            Content = circularProgressBar;
        }

        public void Stop()
        {
            stoppableDeviceTimer.Stop();
        }

        public void Start()
        {
            stoppableDeviceTimer.Start();
        }

        /// <summary>
        /// Stops the timer before changing the progress and starts it again afterwards, so the next
        /// step follows one interval after this one.
        /// </summary>
        private void Incriment()
        {
            if (stoppableDeviceTimer != null)
            {
                stoppableDeviceTimer.Stop();
            }

            currentProgress += incrimentSize;
            // After 100 steps the value reaches 101, so progress resets to 0 and the next tick
            // shows 1; one full cycle takes 101 ticks, one more than the step count used for the
            // interval.
            if (currentProgress > 100)
            {
                currentProgress = 0;
                circularProgressBar.Progress = 0;
                // The timer exists here, because the first call sets progress to 1 and so never
                // reaches this branch.
                stoppableDeviceTimer.Start();
            }
            else
            {
                circularProgressBar.Progress = currentProgress;

                if (stoppableDeviceTimer != null)
                {
                    stoppableDeviceTimer.Start();
                }
                else
                {
                    stoppableDeviceTimer = new StoppableDeviceTimer(TimeSpan.FromSeconds(incrimentCycleTime), Incriment);
                    stoppableDeviceTimer.Start();
                }
            }
        }
    }
}
