/*
 * Reports network connectivity from Xamarin.Essentials, mapped through a ConnectionState
 * extension, both as a current snapshot and as a stream of changes.
 */
using System;
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Model;
using Xamarin.Essentials;

namespace Caltevia.Manager.Mobile.Services
{
    public class PhoneConnectivity : IPhoneConnectivity
    {
        public ConnectionState State => Xamarin.Essentials.Connectivity.NetworkAccess.ConnectionState();

        public IObservable<ConnectionState> ConnectionStatusChange()
        {
            // Each subscription attaches its own handler and removes it on dispose; no initial
            // value is pushed, so read State for the current one.
            return (Observable.FromEventPattern<ConnectivityChangedEventArgs>(h => Xamarin.Essentials.Connectivity.ConnectivityChanged += h,
                                                                              h => Xamarin.Essentials.Connectivity.ConnectivityChanged -= h))
                                                                              .Select(h => h.EventArgs.NetworkAccess.ConnectionState());
        }
    }
}
