/*
 * Repeats a callback at a fixed interval through Device.StartTimer until it is stopped, with the
 * first call one interval after Start. Each Start captures the cancellation source in place at
 * that moment. Stop swaps in a fresh source and cancels the old one, so timers started earlier end
 * on their next tick, while a later Start runs again.
 */
using System;
using System.Threading;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;

namespace Dalvotra
{
    /// <summary>
    /// Just a Xamarin timer that is stoppable.
    /// </summary>
    public class StoppableDeviceTimer
    {
        private readonly TimeSpan timespan;
        private readonly Action callback;

        private ISimpleAudioPlayer audioPlayer;

        private CancellationTokenSource cancellation;

        public StoppableDeviceTimer(TimeSpan timespan, Action callback)
        {
            this.timespan = timespan;
            this.callback = callback;
            cancellation = new CancellationTokenSource();


        }

        public void Start()
        {
            // Capturing the source here ties this timer loop to the current source and not to any
            // later replacement.
            var cts = cancellation;
            Device.StartTimer(timespan, () =>
            {
                if (cts.IsCancellationRequested)
                    return false;

                callback.Invoke();

                return true;
            });
        }

        public void Stop()
        {
            Interlocked.Exchange(ref cancellation, new CancellationTokenSource()).Cancel();
        }

        public void Dispose()
        {
        }
    }
}
