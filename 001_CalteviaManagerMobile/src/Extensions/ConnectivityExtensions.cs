/*
 * Maps a Xamarin.Essentials NetworkAccess value to a yes/no connectivity flag or to the app's
 * ConnectionState. Only full Internet access counts as connected, and the two methods must be kept
 * in step so both views agree.
 */
using Caltevia.Manager.Mobile.Model;
using Xamarin.Essentials;

namespace Caltevia.Manager.Mobile.Extensions
{
    public static class ConnectivityExtensions
    {
        public static bool IsConnected(this NetworkAccess networkAccess)
        {
            switch (networkAccess)
            {
                // Local-only and constrained access are treated like no network, so only
                // NetworkAccess.Internet returns true; enum values not listed fall to the default
                // and also count as offline.
                case NetworkAccess.None:
                case NetworkAccess.Unknown:
                case NetworkAccess.Local:
                case NetworkAccess.ConstrainedInternet:
                    return false;
                case NetworkAccess.Internet:
                    return true;
                default:
                    return false;
            }
        }

        public static ConnectionState ConnectionState(this NetworkAccess networkAccess)
        {
            switch (networkAccess)
            {
                case NetworkAccess.None:
                case NetworkAccess.Unknown:
                case NetworkAccess.Local:
                case NetworkAccess.ConstrainedInternet:
                    return Model.ConnectionState.Offline;
                case NetworkAccess.Internet:
                    return Model.ConnectionState.Online;
                default:
                    return Model.ConnectionState.Offline;
            }
        }
    }
}
