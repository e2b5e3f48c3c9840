/*
 * Exposes the connection state, a disposable change subscription, and resume and sleep hooks.
 */
using System;

using Caltevia.Manager.Mobile.Model;


namespace Caltevia.Manager.Mobile.Services
{
    public interface IConnectionStatusProvider
    {
        ConnectionState ConnectionState { get; }
        IDisposable OnConnectionStatusChanges(Action<ConnectionStatus> onConnectionChanged);
        void AppResumed();
        void AppSleep();
    }
}
