/*
 * Current phone connection state plus an observable stream of its changes.
 */
using System;
using System.Reactive;

using Caltevia.Manager.Mobile.Model;


namespace Caltevia.Manager.Mobile.Services
{
    public interface IPhoneConnectivity
    {
        ConnectionState State { get; }

        IObservable<ConnectionState> ConnectionStatusChange();
    }
}
