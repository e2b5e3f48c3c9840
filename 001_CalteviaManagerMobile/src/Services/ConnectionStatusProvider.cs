/*
 * Keeps the app's current connection state by feeding two event sources into one state object:
 * phone connectivity changes, and bad transfer-rate or connection-lost signals. Every event goes
 * through ChangeConnectionState. It uses a single-permit semaphore so that the state object's
 * asynchronous ChangeState calls never overlap. The state object is given this instance, and
 * NotifyConnectionChange passes a new state to the ping client and to subscribers. AppSleep drops
 * the event subscriptions and AppResumed re-creates whichever ones are missing.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.Services
{
    public class ConnectionStatusProvider : IConnectionStatusProvider, INotifyConnectionStatusChange, IDisposable
    {
        public const int POLLRATEINSECONDS = 10;
        /// <summary>
        /// Number of transfer-rate samples in a row that must all be bad before a BadConnection
        /// transition is requested.
        /// </summary>
        public const int BADTRANSFERRATE_COUNT_THRESHOLD = 3;
        /// <summary>
        /// Rates at or below this bytes-per-second value count as bad: 512 is bad, 513 is not.
        /// </summary>
        const int BADTRANSFERRATE_BYTESPERSECOND_THRESHOLD = 512;

        private readonly IGMPingClient pingClient;
        private readonly ITransferRateSource connectionTrasferRateSource;
        private readonly IPhoneConnectivity phoneConnectivity;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly IDebugLogger debugLogger;
        private IConnectionState connectionState;
        /// <summary>
        /// One permit, so only one state transition can run at a time, even when events arrive
        /// concurrently.
        /// </summary>
        private readonly SemaphoreSlim stateChangeLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// A BehaviorSubject replays the latest status to each new subscriber. It is seeded with
        /// the phone's state at construction.
        /// </summary>
        private readonly BehaviorSubject<ConnectionStatus> connectionStatusSubject;

        private IDisposable unSubscribeTrasferRateSource;
        private IDisposable unSubscribePhoneStatusChange;
        private IDisposable unSubscribeConnectionLost;

        public ConnectionStatusProvider(IGMPingClient apiClient,
                                        ITransferRateSource connectionTrasferRateSource,
                                        IPhoneConnectivity phoneConnectivity,
                                        ISchedulerProvider schedulerProvider,
                                        IDebugLogger debugLogger,
                                        IConnectionStatusChecker connectionStatusChecker)
        {
            this.pingClient = apiClient;
            this.connectionTrasferRateSource = connectionTrasferRateSource;
            this.phoneConnectivity = phoneConnectivity;
            this.schedulerProvider = schedulerProvider;
            this.debugLogger = debugLogger;

            connectionStatusSubject = new BehaviorSubject<ConnectionStatus>(
                   new ConnectionStatus { State = phoneConnectivity.State });

            // The starting state object is built from the phone's current state. It gets this
            // instance as its notifier, along with the status checker.
            connectionState = new InitialState(schedulerProvider.Scheduler,
                                               phoneConnectivity.State,
                                               this,
                                               connectionStatusChecker);

            // Start with right initial connection
            pingClient.SetConnectivity(connectionState.State);

            // Subscriptions start only after the state object and subject exist, because their
            // handlers use both.
            SubsribeToConnectionTransferRateChange(schedulerProvider.Scheduler);
            SubscribeToConnectionStatusChange();
        }

        public ConnectionState ConnectionState => connectionState.State;

        /// <summary>
        /// The caller receives the current status at once, then each later change, until it
        /// disposes the returned handle.
        /// </summary>
        public IDisposable OnConnectionStatusChanges(Action<ConnectionStatus> onConnectionChanged)
        {
            return connectionStatusSubject.Subscribe(onConnectionChanged);
        }

        /// <summary>
        /// Re-subscribes only the handles that AppSleep cleared. The transfer-rate call also
        /// restores the connection-lost subscription, because it sets both fields.
        /// </summary>
        public void AppResumed()
        {
            if (unSubscribePhoneStatusChange == null)
            {
                SubscribeToConnectionStatusChange();
            }

            if (unSubscribeTrasferRateSource == null)
            {
                SubsribeToConnectionTransferRateChange(schedulerProvider.Scheduler);
            }

        }

        /// <summary>
        /// Clears each field after disposing it, so that AppResumed can tell by null that it must
        /// subscribe again.
        /// </summary>
        public void AppSleep()
        {
            if (unSubscribePhoneStatusChange != null)
            {
                unSubscribePhoneStatusChange.Dispose();
                unSubscribePhoneStatusChange = null;
            }

            if (unSubscribeTrasferRateSource != null)
            {
                unSubscribeTrasferRateSource.Dispose();
                unSubscribeTrasferRateSource = null;
            }

            if (unSubscribeConnectionLost != null)
            {
                unSubscribeConnectionLost.Dispose();
                unSubscribeConnectionLost = null;
            }
        }

        /// <summary>
        /// Updates the ping client before telling subscribers, so they see a client already set to
        /// the new state.
        /// </summary>
        public void NotifyConnectionChange(ConnectionState newState)
        {
            pingClient.SetConnectivity(newState);
            connectionStatusSubject.OnNext(new ConnectionStatus { State = newState });
        }

        private void SubsribeToConnectionTransferRateChange(IScheduler scheduler)
        {
            var badTransferRateTransitions = BadConnectionOfflineTransitions(connectionTrasferRateSource.TransferRateUpdated());

            // Both transfer-rate signals only ever push the state toward BadConnection. Recovery
            // comes from phone connectivity events or from the state object itself.
            unSubscribeTrasferRateSource = badTransferRateTransitions.Subscribe(async _ =>
            {
                await ChangeConnectionState(ConnectionState.BadConnection);
                debugLogger.Log("Bad connection event (TransferRate)");
            });

            unSubscribeConnectionLost = connectionTrasferRateSource.ConnectionLost().Subscribe(async _ =>
            {
                await ChangeConnectionState(ConnectionState.BadConnection);
                debugLogger.Log("Bad connection event (ConnectionLost)");
            });
        }

        private void SubscribeToConnectionStatusChange()
        {
            unSubscribePhoneStatusChange = phoneConnectivity.ConnectionStatusChange().Subscribe(connected =>
            {
                HandlePhoneConnectionStatus(connected);
            });
        }

        /// <summary>
        /// A transition is emitted only when every rate in a buffer of
        /// BADTRANSFERRATE_COUNT_THRESHOLD samples is bad. For example, 100, 300, 512 emits, while
        /// 100, 600, 200 does not.
        /// </summary>
        private IObservable<Unit> BadConnectionOfflineTransitions(IObservable<long> transferRateUpdates)
            => transferRateUpdates
                .RollingBuffer(BADTRANSFERRATE_COUNT_THRESHOLD)
                .Where(rates => rates.All(rate => IsBadTransferRate(rate)))
                .Select(status => Unit.Default);

        private bool IsBadTransferRate(long rate) => rate <= BADTRANSFERRATE_BYTESPERSECOND_THRESHOLD;

        private async Task HandlePhoneConnectionStatus(ConnectionState state)
        {
            await ChangeConnectionState(state);
            debugLogger.Log($"Connection State change event ({state})");
        }

        private async Task ChangeConnectionState(ConnectionState state)
        {
            await stateChangeLock.WaitAsync();
            try
            {
                // ChangeState returns the state object to use next, and that object replaces the
                // current one while the lock is held.
                connectionState = await connectionState.ChangeState(state);
            }
            finally
            {
                // Releasing in finally means a failed transition cannot block every later one.
                stateChangeLock.Release();
            }
        }


        #region IDisposable Support
        private bool disposedValue = false; 

        /// <summary>
        /// On finalization (disposing false) only the flag is set, and the managed subscriptions
        /// and subject are left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    unSubscribeTrasferRateSource?.Dispose();
                    unSubscribeTrasferRateSource = null;

                    unSubscribePhoneStatusChange?.Dispose();
                    unSubscribePhoneStatusChange = null;

                    connectionStatusSubject?.Dispose();

                    unSubscribeConnectionLost?.Dispose();
                    unSubscribeConnectionLost = null;
                }
                disposedValue = true;
            }
        }

        ~ConnectionStatusProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released everything, so the finalizer does not need to
            // run.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
