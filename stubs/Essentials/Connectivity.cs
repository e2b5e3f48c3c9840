// Stand-in for Xamarin.Essentials' Connectivity (a device): the network access comes from the host
// setting CALTEVIA_NETWORK_ACCESS (a NetworkAccess name, default Internet) and changes through
// SetNetworkAccess, which raises ConnectivityChanged.
using System;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        static NetworkAccess access =
            Enum.TryParse(Environment.GetEnvironmentVariable("CALTEVIA_NETWORK_ACCESS"), true, out NetworkAccess a) ? a : NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess => access;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>For the host and the tests: the network comes or goes.</summary>
        public static void SetNetworkAccess(NetworkAccess networkAccess)
        {
            if (access == networkAccess)
                return;
            access = networkAccess;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(networkAccess));
        }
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
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }
}
