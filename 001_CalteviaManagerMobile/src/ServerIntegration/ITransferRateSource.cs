/*
 * Observable streams of transfer rate values and of connection-lost signals.
 */
using System;
using System.Reactive;


namespace Caltevia.Manager.Mobile.ServerIntegration
{
    public interface ITransferRateSource
    {
        IObservable<long> TransferRateUpdated();

        IObservable<Unit> ConnectionLost();
    }
}
