// Stand-in for the Xam.Plugin.Connectivity package: the device's network state. Connected unless
// a run or a test sets IsConnected to false; each change raises ConnectivityChanged.
using System;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossConnectivity
    {
        static IConnectivity current = new DeviceConnectivity();

        public static IConnectivity Current => current;

        /// <summary>
        /// Back to connected with no handlers, as a fresh start would (for a new run in the same
        /// process).
        /// </summary>
        public static void Reset()
        {
            current = new DeviceConnectivity();
        }

        sealed class DeviceConnectivity : IConnectivity
        {
            bool isConnected = true;

            public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

            public bool IsConnected
            {
                get => isConnected;
                set
                {
                    if (isConnected == value)
                    {
                        return;
                    }

                    isConnected = value;
                    ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(value));
                }
            }
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// The device's network state; setting IsConnected stands for the network coming or going.
    /// </summary>
    public interface IConnectivity
    {
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        bool IsConnected { get; set; }
    }

    /// <summary>
    /// Tells whether the device is connected after a change.
    /// </summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; }
    }
}
