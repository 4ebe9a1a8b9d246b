// Stand-in for the Plugin.Connectivity package (not served): only the members Dalvotra calls.
// While ConnectivityChanged has subscribers, the machine's real network state (the up
// non-loopback interfaces and their addresses) is read every two seconds; each change raises
// the event, on the subscriber's SynchronizationContext when it had one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// Empty in this stub, while the plugin's event args tell whether the device is connected
    /// (IsConnected).
    /// </summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public interface IConnectivity
    {
        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new NetworkConnectivity();
    }

    internal sealed class NetworkConnectivity : IConnectivity
    {
        /// <summary>
        /// Changes are found by polling here, so the event can come up to two seconds late; the
        /// plugin is told of changes by the platform.
        /// </summary>
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);

        private readonly object gate = new object();
        private readonly List<KeyValuePair<ConnectivityChangedEventHandler, SynchronizationContext>> subscribers =
            new List<KeyValuePair<ConnectivityChangedEventHandler, SynchronizationContext>>();
        private Timer timer;
        private string lastState;

        public event ConnectivityChangedEventHandler ConnectivityChanged
        {
            add
            {
                if (value == null) return;
                lock (gate)
                {
                    subscribers.Add(new KeyValuePair<ConnectivityChangedEventHandler, SynchronizationContext>(value, SynchronizationContext.Current));
                    if (timer == null)
                    {
                        lastState = ReadState();
                        timer = new Timer(_ => Poll(), null, PollInterval, PollInterval);
                    }
                }
            }
            remove
            {
                lock (gate)
                {
                    int i = subscribers.FindLastIndex(s => s.Key == value);
                    if (i >= 0) subscribers.RemoveAt(i);
                    if (subscribers.Count == 0 && timer != null)
                    {
                        timer.Dispose();
                        timer = null;
                    }
                }
            }
        }

        private void Poll()
        {
            KeyValuePair<ConnectivityChangedEventHandler, SynchronizationContext>[] targets;
            lock (gate)
            {
                string state = ReadState();
                if (timer == null || state == lastState) return;
                lastState = state;
                targets = subscribers.ToArray();
            }
            var args = new ConnectivityChangedEventArgs();
            foreach (var target in targets)
            {
                var handler = target.Key;
                if (target.Value != null)
                    target.Value.Post(_ => handler(this, args), null);
                else
                    handler(this, args);
            }
        }

        // "connected" = some non-loopback interface is up; the text also names the interfaces and
        // their addresses, so a switch to another network counts as a change too.
        private static string ReadState()
        {
            try
            {
                var up = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => n.Name + "=" + string.Join(",", n.GetIPProperties().UnicastAddresses.Select(a => a.Address.ToString()).OrderBy(a => a)))
                    .OrderBy(s => s)
                    .ToList();
                return up.Count == 0 ? "none" : string.Join(";", up);
            }
            catch (NetworkInformationException)
            {
                return "none";
            }
        }
    }
}
