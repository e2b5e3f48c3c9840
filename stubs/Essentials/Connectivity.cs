// Stand-in for Xamarin.Essentials' Connectivity (a device): the network access comes from the host
// setting CALTEVIA_NETWORK_ACCESS (a NetworkAccess name, default Internet) and stays as it is, so the
// change event is never raised and keeps no handler.
using System;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; } =
            Enum.TryParse(Environment.GetEnvironmentVariable("CALTEVIA_NETWORK_ACCESS"), true, out NetworkAccess a) ? a : NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    // Values as the package's, since the app is compiled against it.
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public NetworkAccess NetworkAccess { get; }
    }
}
